/*
 * Scales a target element's height by a factor, so that animating the HeightPercentage double can
 * grow or shrink any element. Assigning Target records that element's current rendered size. Each
 * later change of HeightPercentage sets Target.Height to the recorded height times the new value.
 * Target therefore has to be assigned before HeightPercentage changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvsaVia.Controls
{
    public class AnimationHelper : FrameworkElement
    {
        public static readonly DependencyProperty HeightPercentageProperty =
              DependencyProperty.Register("HeightPercentage", typeof(double), typeof(AnimationHelper), new PropertyMetadata(
                  (d, e) =>
                  {
                      AnimationHelper helper = (AnimationHelper)d;
                      helper.OnHeightPercentageChanged((double)e.OldValue, (double)e.NewValue);
                  }));

        public double HeightPercentage
        {
            get { return (double)GetValue(HeightPercentageProperty); }
            set { SetValue(HeightPercentageProperty, value); }
        }

        public static readonly DependencyProperty TargetProperty =
              DependencyProperty.Register("Target", typeof(FrameworkElement), typeof(AnimationHelper), new PropertyMetadata(
                  (d, e) =>
                  {
                      AnimationHelper helper = (AnimationHelper)d;
                      helper.OnTargetChanged((FrameworkElement)e.OldValue, (FrameworkElement)e.NewValue);
                  }));

        /// <summary>
        /// Size of Target at the moment it was assigned, and the base that HeightPercentage
        /// multiplies.
        /// </summary>
        private Size initialSize;

        public FrameworkElement Target
        {
            get { return (FrameworkElement)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        private void OnHeightPercentageChanged(double oldValue, double newValue)
        {
            if (this.Target != null)
            {
                // With a recorded height of 200, a value of 0.5 gives a height of 100, and 1.0
                // restores 200.
                this.Target.Height = this.initialSize.Height * newValue;
            }
        }

        private void OnTargetChanged(FrameworkElement oldValue, FrameworkElement newValue)
        {
            this.initialSize = new Size(newValue.ActualWidth, newValue.ActualHeight);
        }
    }
}
