/*
 * Defines an attached "Message" property that turns scrolling on a ScrollViewer or ScrollBar into
 * ScrollNotification messages on the MVVM Light default Messenger, tagged with that string. A
 * burst of changes sends one message with true when it begins and one with false once no change
 * has arrived for 200 ms. The change callback keeps the live subscription in a private attached
 * property, so re-setting or clearing Message disposes the previous one first. Elements of any
 * other type are ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Controls.Primitives;
using NExtensions.Reactive;
using Microsoft.Phone.Reactive;
using NExtensions.ViewModel;

namespace EvsaVia.Messaging
{
    public class ScrollNotify
    {
        /// <summary>
        /// Registered with MessageChangedCallback, which does all the wiring whenever the value
        /// changes, including back to null.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.RegisterAttached("Message", typeof(string), typeof(ScrollNotify), new PropertyMetadata(MessageChangedCallback));
        public static string GetMessage(DependencyObject obj)
        {
            return (string)obj.GetValue(MessageProperty);
        }

        /// <summary>
        /// Private per-element slot for the current subscription's IDisposable; it is null while no
        /// Message is set.
        /// </summary>
        static readonly DependencyProperty SubscriptionProperty =
            DependencyProperty.RegisterAttached("Subscription", typeof(IDisposable), typeof(ScrollNotify), null);

        public static void SetMessage(DependencyObject obj, string value)
        {
            obj.SetValue(MessageProperty, value);
        }
        static void MessageChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ScrollViewer)
            {
                var sv = (ScrollViewer)d;
                // Disposing the old subscription before making a new one stops a replaced message
                // from still firing alongside the new one.
                var idispose = (IDisposable) (sv).GetValue(SubscriptionProperty);
                if (idispose != null)
                    idispose.Dispose();

                if (e.NewValue != null)
                {
                    // This flag is shared by the Do and Subscribe closures. Do sends the start
                    // message only for the first change of a burst, and Subscribe re-arms it after
                    // the throttle fires.
                    var first = true;
                    // Merging both offsets means a horizontal or a vertical scroll counts as
                    // activity. For example, changes at 0, 100 and 250 ms give one start message
                    // at 0 and, after the 200 ms throttle, one end message at about 450 ms.
                    var disp = sv.GetDependecyPropertyObservable(_ => _.HorizontalOffset)
                        .Merge(sv.GetDependecyPropertyObservable(_ => _.VerticalOffset))
                        .Do(_ =>
                            {
                                if (first)
                                {
                                    Messenger.Default.Send(new ScrollNotification(sv, (string) e.NewValue,true));
                                    first = false;
                                }
                            })
                        .Throttle(TimeSpan.FromMilliseconds(200))
                        .ObserveOnDispatcher()
                        .Subscribe(_ =>
                                       {
                                           // ObserveOnDispatcher makes this run on the UI thread.
                                           // Resetting first here lets the next burst send a fresh
                                           // start message.
                                           first = true;
                                           // e.NewValue is captured when the subscription is
                                           // built; because any change to Message rebuilds the
                                           // subscription, the tag stays current.
                                           Messenger.Default.Send(new ScrollNotification(sv, (string) e.NewValue,false));
                                       });
                    sv.SetValue(SubscriptionProperty,disp);
                } else
                    sv.SetValue(SubscriptionProperty, null);
            } else
                if (d is ScrollBar)
                {
                    var sv = (ScrollBar)d;
                    var idispose = (IDisposable)d.GetValue(SubscriptionProperty);
                    if (idispose != null)
                        idispose.Dispose();

                    if (e.NewValue != null)
                    {
                        var first = true;
                        // Keeping the delegate in a variable lets the remove lambda detach exactly
                        // the handler that was attached.
                        RoutedPropertyChangedEventHandler<double> handler = null;
                        var disp = Observable.FromEvent<EventArgs>(_ =>
                        {
                            // Adapts the ValueChanged event to EventArgs.Empty; the old and new
                            // values are discarded, since only the fact of a change matters.
                            handler = (snd, args) => _(snd, EventArgs.Empty);
                            sv.ValueChanged += handler;
                        }, a => sv.ValueChanged -= handler)
                            .Do(_ =>
                                    {
                                        if (first)
                                        {
                                            Messenger.Default.Send(new ScrollNotification(sv, (string) e.NewValue, true));
                                            first = false;
                                        }
                                    })
                            .Throttle(TimeSpan.FromMilliseconds(200))
                            .ObserveOnDispatcher()
                            .Subscribe(_ =>
                                           {
                                               first = true;
                                               Messenger.Default.Send(new ScrollNotification(sv, (string)e.NewValue, false));
                                           });
                        // Stored so the next change of Message can dispose it, as in the
                        // ScrollViewer branch.
                        sv.SetValue(SubscriptionProperty, disp);
                    }
                    else
                        sv.SetValue(SubscriptionProperty, null);
                }
        }
    }
}
