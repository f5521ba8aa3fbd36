using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Interactivity;
using GalaSoft.MvvmLight.Messaging;
using EvsaVia.Model;
using EvsaVia.Converters;
using NExtensions;
using NExtensions.ComponentModel;
using Microsoft.Phone.Shell;

namespace EvsaVia.Interactivity
{
    /// <summary>
    /// Loads an Image's stored source only when it is visible and lies within the ancestor's
    /// bounds, at most once per load of the target.
    /// </summary>
    public class LoadImageAttachmentWhenVisibleBehavior : TargetedTriggerAction<Image>
    {
        BindingListener bindingListenerSource;
        bool isImageLoaded;
        Binding sourceBinding;
        
        public LoadImageAttachmentWhenVisibleBehavior()
        {
            bindingListenerSource = new BindingListener();
            bindingListenerSource.ValueChanged += bindingListenerSource_ValueChanged;
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached("Source", typeof(object), typeof(LoadImageAttachmentWhenVisibleBehavior), new PropertyMetadata(SourceChangedCallback));

        /// <summary>
        /// Set from the sender of a NotificationMessage; it is the element used to test visibility,
        /// and falls back to the root visual.
        /// </summary>
        public object Ancestor { get; set; }

        public Binding SourceBinding
        {
            get { return sourceBinding; }
            set
            {
                sourceBinding = value;
                if (value == null)
                    bindingListenerSource.ClearValue(BindingListener.ValueProperty);
                else
                    bindingListenerSource.SetBinding(BindingListener.ValueProperty, value);

                // The listener uses the target as its binding source, so a binding that depends on
                // context resolves against the image.
                bindingListenerSource.EnsureBindingSource(Target);
            }
        }

        public static object GetSource(DependencyObject obj)
        {
            return obj.GetValue(SourceProperty);
        }

        public static void SetSource(DependencyObject obj, object value)
        {
            obj.SetValue(SourceProperty, value);
        }

        // exécution du behavior selon la fenêtre actuelle
        protected override void Invoke(object parameter)
        {
            // Messages let the sender (e.g. a scrolling list) set the viewport that later checks
            // use.
            var notificationMsg = parameter as NotificationMessage;
            if (notificationMsg != null)
                Ancestor = notificationMsg.Sender;

            // si l'image ne se trouve pas dans le scroll et qu'elle n'a pas encore été load
            if (Target.Visibility == Visibility.Visible &&
                !isImageLoaded &&
                CheckInView()
                )
            {
                // on charge l'image, le flag permet d'éviter les exécutions supplémentaires du behavior selon les événements
                isImageLoaded = true;
                // The path comes from the attached Source property, converted with no Item, so
                // only full store paths or "#default" are resolved here.
                Target.Source = new LocalImageConverter().Convert(GetSource(Target), typeof(ImageSource), null, null) as ImageSource;
            }
        }

        // invoqué quand le behavior est attaché à la cible
        protected override void OnAttached()
        {
            base.OnAttached();

            // abonnement aux events loaded et unloaded
            Target.Loaded += Target_Loaded;
            Target.Unloaded += Target_Unloaded;
        }

        protected override void OnDetaching()
        {
            Target.Loaded -= Target_Loaded;
            Target.Unloaded -= Target_Unloaded;
            base.OnDetaching();
        }

        protected override void OnTargetChanged(Image oldTarget, Image newTarget)
        {
            base.OnTargetChanged(oldTarget, newTarget);
            bindingListenerSource.EnsureBindingSource(newTarget);
        }

        // invoqué quand la source change
        private static void SourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void bindingListenerSource_ValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // on vide l'image, et la nouvelle source sera chargée au prochain invoke
            Target.Source = null;
            isImageLoaded = false;
        }

        // Checking if the current configured fixture is in view
        private bool CheckInView()
        {
            // détermination du control parent du conteneur de liste
            var window = Ancestor as FrameworkElement ?? Application.Current.RootVisual as FrameworkElement;
            try
            {
                // la target doit avoir la window dans ses ancestors
                if (!Target.Ancestors().Contains(window))
                    return false;

                var transform = Target.TransformToVisual(window);

                // convertit la target et vérifie la largeur et la hauteur minimum
                var rect =
                    transform.TransformBounds(
                        new Rect(0, 0, Math.Max(1, Target.ActualWidth), Math.Max(1, Target.ActualHeight)));

                // rectangle qui prend toute la fenêtre
                var transformRect = new Rect(0, 0, window.ActualWidth, window.ActualHeight);

                // intersect window with target
                transformRect.Intersect(rect);

                // si le rect n'est pas vide alors il y a un recoupement donc la target est visible
                return !transformRect.IsEmpty;
            }
            catch
            {
                // A failed transform, e.g. during layout, counts as not visible.
                return false;
            }
        }

        // invoqué quand la cible est attachée visuellement à l'ui
        private void Target_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloading resets the flag and clears the image so that recycled containers load
            // again on the next invoke.
            Target.Source = null;
            isImageLoaded = false;
        }

        // invoqué quand la cible est dettaché visuellement de l'ui
        private void Target_Unloaded(object sender, RoutedEventArgs e)
        {
            isImageLoaded = false;
        }
    }
}
