/*
 * Shows the app's current and peak memory use as an on-screen overlay. Init builds a translucent
 * grid holding a row of white text blocks, and a DispatcherTimer rewrites two of those blocks once
 * a second from DeviceExtendedProperties. Tapping the grid forces a garbage collection, so the
 * next tick shows the memory left afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Info;
using System;

namespace EvsaVia
{
	public class MemoryCounter : Canvas
	{
		public MemoryCounter()
		{
			Init();
		}

		void counter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Forces a collection so that the next one-second tick reports current usage after it.
			GC.Collect();
		}

		void Init()
		{
			Grid grid = new Grid 
			{ 
				Background = new SolidColorBrush(new Color { A = 33 })
			};

			grid.ColumnDefinitions.Add(new ColumnDefinition());
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			// Z-index 1 keeps the grid above Canvas children left at the default z-index of 0.
			grid.SetValue(Canvas.ZIndexProperty, 1);
			grid.MouseLeftButtonDown += counter_MouseLeftButtonDown;

			StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(12) };
			grid.Children.Add(panel);

			panel.Children.Add(new TextBlock
			{
				Foreground = new SolidColorBrush(Colors.White),
				Text = "Current : "
			});

			TextBlock currentText = new TextBlock { Foreground = new SolidColorBrush(Colors.White) };
			panel.Children.Add(currentText);

			panel.Children.Add(new TextBlock
			{
				Foreground = new SolidColorBrush(Colors.White),
				Text = " | Peak : "
			});

			TextBlock peakText = new TextBlock { Foreground = new SolidColorBrush(Colors.White) };
			panel.Children.Add(peakText);

			Children.Add(grid);

			DispatcherTimer timer = new DispatcherTimer
			{
				Interval = TimeSpan.FromSeconds(1)
			};

			timer.Tick += (s, e) =>
			{
				currentText.Text = DeviceExtendedProperties.GetValue("ApplicationCurrentMemoryUsage").ToString();
				peakText.Text = DeviceExtendedProperties.GetValue("ApplicationPeakMemoryUsage").ToString();
			};

			timer.Start();
		}
	}
}
