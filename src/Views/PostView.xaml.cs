/*
 * User control for one post row, whose visual state is driven through a bindable StateName
 * property. Inside a design tool the constructor supplies a sample PostRow with a date and a long
 * summary as DataContext, so the layout shows content. At run time DataContext is left for the
 * host to set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using EvsaVia.Model;

namespace EvsaVia.Views
{
    public partial class PostView : UserControl
    {
        public PostView()
        {
            InitializeComponent();

            if (DesignerProperties.IsInDesignTool)
            {
                this.DataContext = new PostRow()
                {
                    Item1 = new ItemSummary()
                    {
                        PubDate = DateTime.Now,
                        Summary = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum."
                    }
                };
            }
        }

        /// <summary>
        /// A dependency property, so the visual state can be set through data binding or styles
        /// rather than only from code.
        /// </summary>
        public static readonly DependencyProperty StateNameProperty =
            DependencyProperty.Register("StateName", typeof(string), typeof(PostView), new PropertyMetadata(
                (d, e) =>
                {
                    PostView view = (PostView)d;
                    view.OnStateNameChanged((string)e.OldValue, (string)e.NewValue);
                }));

        public string StateName
        {
            get { return (string)GetValue(StateNameProperty); }
            set { SetValue(StateNameProperty, value); }
        }

        /// <summary>
        /// Switches to the named visual state at once, without transitions. A null name leaves the
        /// current state unchanged. For a name the control does not define, GoToState returns
        /// false, and that result is ignored.
        /// </summary>
        private void OnStateNameChanged(string oldValue, string newValue)
        {
            if (newValue != null)
            {
                VisualStateManager.GoToState(this, newValue, false);
            }
        }
    }
}
