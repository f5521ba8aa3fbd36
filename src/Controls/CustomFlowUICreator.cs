/*
 * Lays out flow-document content as absolutely positioned XAML elements, extending FlowUICreator
 * with picto-decorated text and template-based images. Text is split into words that are added one
 * at a time to a TextBlock, which is re-measured after each word; when the row width is exceeded,
 * a new row element is started. Images, when ImagePictoDataTemplate is set, are built from that
 * template, resized and then moved down until they fit between the left and right float
 * rectangles. Layout state (top, left cursor, rowHeight and the float rectangle lists) is passed
 * by ref so the caller can thread it through successive calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvsaVia.Controls.FlowDocument;
using NExtensions.Controls.FlowDocument;
using TextElement = NExtensions.Controls.FlowDocument.TextElement;
using DocumentImage = NExtensions.Controls.FlowDocument.Image;
using Image = System.Windows.Controls.Image;

namespace EvsaVia.Controls {
	public class CustomFlowUICreator : FlowUICreator {
		public static readonly DependencyProperty ImagePictoDataTemplateProperty =
			DependencyProperty.Register("ImagePictoDataTemplate", typeof(DataTemplate), typeof(CustomFlowUICreator), null);
		/// <summary>
		/// Depth-first search of the visual tree: the recursive call sits in the loop's increment
		/// clause, and the loop stops as soon as a child returns a non-null match.
		/// </summary>
		static public object FirstChildOfType<T>(FrameworkElement fe) {
			if (fe is T) return fe;
			object found = null;
			for (int all = VisualTreeHelper.GetChildrenCount(fe), i = 0; i < all && found == null; found = FirstChildOfType<T>(VisualTreeHelper.GetChild(fe, i) as FrameworkElement), i++)
				;
			return found;
		}

		/// <summary>
		/// Shared by text and images: text rows get a picto in front, and AppendImage uses the
		/// template for every image, falling back to the base layout when this is null.
		/// </summary>
		public DataTemplate ImagePictoDataTemplate {
			get { return (DataTemplate)GetValue(ImagePictoDataTemplateProperty); }
			set { SetValue(ImagePictoDataTemplateProperty, value); }
		}

		/// <summary>
		/// The first row's element is a horizontal StackPanel holding the optional picto and a
		/// TextBlock, and each wrapped row is a Border holding only a TextBlock. On return, bottom
		/// and startRowLeft describe the end of the last row so the next run can continue from
		/// there.
		/// </summary>
		public virtual void AppendUITextBlockWithPicto(UIElementCollection children, TextElement element,
			ref Size maximumSize, ref double startRowLeft, ref double top, ref double bottom, ref double rowHeight, string text, TextDecorationCollection decoration=null) {
			var sp = new StackPanel {Orientation = Orientation.Horizontal, Background = new SolidColorBrush(Colors.Transparent)};
			UIElement e = sp;
			TextBlock tb = new TextBlock();
			tb.VerticalAlignment = VerticalAlignment.Bottom;
			SetTextElement(e, element);
			SetTextElement(tb, element);
			if (ImagePictoDataTemplate != null) {
				var img = ImagePictoDataTemplate.LoadContent() as FrameworkElement;
				img.DataContext = element;
				SetTextElement(img, element);
				sp.Children.Add(img);
			}
			sp.Children.Add(tb);
			tb.TextDecorations = decoration;
			children.Add(e);
			// Runs of whitespace, including non-breaking spaces, are dropped, and each word is
			// re-added with a single trailing space. Empty text skips the loop, but the picto
			// element is still added and positioned by its initial measure.
			var split = text.Split(new[] {' ', '\t', '\r', '\n', '\u00A0'}, System.StringSplitOptions.RemoveEmptyEntries);
			var oldLength = 0;
			var pos = new Rect {X = startRowLeft, Y = top};
			e.Measure(infiniteSize);
			pos.Width = e.DesiredSize.Width;
			pos.Height = e.DesiredSize.Height;
			double newStartRowLeft = startRowLeft;

			foreach (var word in split) {
				pos.Y = top;
				pos.Width = e.DesiredSize.Width;
				pos.Height = e.DesiredSize.Height;
				rowHeight = Math.Max(rowHeight, e.DesiredSize.Height);
				// The previous length is remembered so that a word that overflows can be cut back
				// off the finished row.
				oldLength = tb.Text.Length;
				tb.Text = tb.Text + word + " ";
				e.Measure(infiniteSize);

				// Example: with maximumSize.Width 300 and the row starting at 250, a word that
				// brings the element to 80 wide gives 330 > 300, so the word moves to a new row at
				// x = 0. A single word wider than the limit still gets a row of its own.
				if (e.DesiredSize.Width + newStartRowLeft > maximumSize.Width) {
					tb.Text = tb.Text.Substring(0, oldLength);
					SetPosition(e, pos);
					newStartRowLeft = 0;
					var border = new Border {BorderThickness = new Thickness(),
						Background = new SolidColorBrush(Colors.Transparent)};
					e = border;
					tb = new TextBlock();
					tb.TextDecorations = decoration;
					SetTextElement(e, element);
					SetTextElement(tb, element);
					border.Child = tb;
					tb.Text = tb.Text + word + " ";
					children.Add(e);
					e.Measure(infiniteSize);
					startRowLeft = e.DesiredSize.Width;
					pos.X = 0;
					pos.Width = e.DesiredSize.Width;
					pos.Height = e.DesiredSize.Height;
					// The completed row's tallest height moves top down before the new row is
					// positioned.
					top += rowHeight;
					pos.Y = top;
					SetPosition(e, pos);
					rowHeight = e.DesiredSize.Height;
				}
				else {
					startRowLeft = e.DesiredSize.Width;
					pos.Width = e.DesiredSize.Width;
					pos.Height = e.DesiredSize.Height;
					rowHeight = Math.Max(rowHeight, e.DesiredSize.Height);
					SetPosition(e, pos);
				}
			}

			bottom = pos.Bottom;
			startRowLeft = pos.Right;
		}

		/// <summary>
		/// Lower bound in pixels for an image side when ImageRatio would shrink the image too far.
		/// </summary>
		int minImageSide=20;
		/// <summary>
		/// Places one image and updates the shared cursor, rowHeight and float lists.
		/// </summary>
		protected override void AppendImage(UIElementCollection children, DocumentImage img, ref double top, ref double left,
			ref List<Rect> leftRects, ref List<Rect> rightRects, Size maximumSize, ref double rowHeight) {
			if (ImagePictoDataTemplate != null) {
				var image = ImagePictoDataTemplate.LoadContent() as FrameworkElement;
				// Non-CustomImage sources are wrapped so the template always binds to the same
				// type.
				var fe = img as CustomImage ?? new CustomImage { Source = img.Source, IsVideoThumb = false };
				image.DataContext = fe;
				image.HorizontalAlignment = img.HorizontalAlignment;
				// Captured before leftOffset is subtracted, so the right edge uses the full width
				// while size clamping uses the reduced width.
				var maxImageDim = maximumSize.Width;
				if(leftOffset>0)
					maximumSize.Width-=leftOffset;
				var im = FirstChildOfType<Image>(image)  as Image;
				// With no explicit width, the bitmap's pixel size is written back onto the
				// document image.
				if (double.IsNaN(img.Width)&&im!=null) {
					
					var bitmap = im.Source as BitmapImage;
					if (bitmap != null) {
						img.Width = bitmap.PixelWidth;
						img.Height = bitmap.PixelHeight;
					}
				}
				if (img.Width != 0 && !double.IsNaN(img.Width)) {
					image.Width = img.Width;
					if(img.Height!=0 && !double.IsNaN(img.Height))
						image.Height = img.Height;
					else if (im != null) {
						var bitmap=im.Source as BitmapImage;
						if (bitmap != null) {
							// Example: a 400x200 bitmap with width 100 gets height 200 * 100 / 400
							// = 50.
							image.Height = bitmap.PixelHeight * image.Width/bitmap.PixelWidth;
						}

					}
					if (image.HorizontalAlignment == HorizontalAlignment.Left || image.HorizontalAlignment==HorizontalAlignment.Center ||image.HorizontalAlignment==HorizontalAlignment.Right) {
						// Stretch skips this scaling. Example: 60x30 with ImageRatio 0.25 would
						// give 15x7.5, which is under 20, so the longer side becomes 20 and the
						// height becomes 30 * 20 / 60 = 10.
						if (image.Width * ImageRatio >= minImageSide && image.Height * ImageRatio >= minImageSide ) {
							image.Width *= ImageRatio;
							image.Height *= ImageRatio;
						}
						else if (image.Width > minImageSide || image.Height>minImageSide) {
							if (image.Width > image.Height) {
								image.Height *= minImageSide / image.Width;
								image.Width = minImageSide;
							}
							else {
								image.Width *= minImageSide/image.Height;
								image.Height = minImageSide;
							}
						}
					}

					// Width is clamped to the available width while keeping the aspect ratio: a
					// width of 500 with a limit of 300 scales the height by 0.6.
					if(image.Width>maximumSize.Width) {
						image.Height *=maximumSize.Width/image.Width;
						image.Width=maximumSize.Width;
					}
				}
				SetTextElement(image, img);
				children.Add(image);
				// The clamp is repeated outside the sized branch; a NaN width compares false and
				// is left to Measure.
				if(image.Width>maximumSize.Width) {
					image.Height *=maximumSize.Width/image.Width;
					image.Width=maximumSize.Width;
				}
				image.Measure(maximumSize);
				var newImageRect = new Rect();
				newImageRect.Width = image.DesiredSize.Width;
				newImageRect.Height = image.DesiredSize.Height;
				double maximumLeft;
				// Inline with text, the text cursor is the left bound; otherwise the left floats
				// set it.
				if (appendingText) {
					maximumLeft = left;
				}
				else {
					maximumLeft = GetLeft(top, leftRects);
				}
				var maximumRight = GetRight(top, rightRects, maxImageDim);
				var tempTop = top;
				// The search limit is 100 plus the tallest existing float. Once tempTop passes top
				// plus this limit, the image is placed even if it overflows.
				var defImageTop = 100.0;
				if (leftRects.Concat(rightRects).Any()) {
					defImageTop += leftRects.Concat(rightRects).Max(d => d.Height);
				}

				var maximumTop = top;
				// Steps down until the image fits. With text, each step is a line break; otherwise
				// it jumps just below the earliest float covering tempTop, or breaks the line if
				// there is none.
				while (maximumLeft + newImageRect.Width > maximumRight) {
					if (appendingText) {
						AppendUILineBreak(children, ref tempTop, ref left, ref leftRects, ref rowHeight);
					}
					else {
						var bottoms = rightRects.Concat(leftRects).Where(r => r.Top <= tempTop && r.Bottom >= tempTop).OrderBy(r => r.Bottom).Select(r=>r.Bottom);
						if (bottoms.Any()) {
							tempTop = bottoms.Min() + 1;
						}
						else {
							AppendUILineBreak(children, ref tempTop, ref left, ref leftRects, ref rowHeight);
						}
					}
					maximumLeft = GetLeft(tempTop, leftRects);
					maximumRight = GetRight(tempTop, rightRects, maxImageDim);
					if(tempTop>maximumTop+defImageTop)
						break;

				}
				top = tempTop;
				newImageRect.Y = tempTop;

				// An inline image sits at the cursor, and adding it to leftRects makes later
				// GetLeft calls account for it.
				if (appendingText && image.HorizontalAlignment != HorizontalAlignment.Left && image.HorizontalAlignment!=HorizontalAlignment.Right) {
					top = tempTop;
					newImageRect.X = maximumLeft;
					left += newImageRect.Width;
					leftRects.Add(newImageRect);
					rowHeight = Math.Max(rowHeight, newImageRect.Height);
				}
				else {
					// A floated or centered image starts a fresh row context.
					rowHeight = 0;
					switch (image.HorizontalAlignment) {
						case HorizontalAlignment.Left:
							// If the left edge changed while moving down and text is on the line,
							// the line is broken first so the float starts clean.
							if (maximumLeft != GetLeft(tempTop, leftRects) && appendingText) {
								AppendUILineBreak(children, ref top, ref left, ref leftRects, ref rowHeight);
								maximumLeft = GetLeft(top, leftRects);
							}
							newImageRect.X = maximumLeft;
							leftRects.Add(newImageRect);
							left = GetLeft(top, leftRects);
							break;
						case HorizontalAlignment.Right:
							newImageRect.X = maximumRight - newImageRect.Width;
							rightRects.Add(newImageRect);
							break;
						case HorizontalAlignment.Center:
						case HorizontalAlignment.Stretch:
							// A centered image is not added to either float list; instead, top
							// moves 10 below it and left resets, so the following content starts
							// underneath.
							newImageRect.X = (maximumLeft + maximumRight - newImageRect.Width) / 2;
							top = newImageRect.Bottom + 10;
							left = 0;
							break;
					}
				}
				SetPosition(image, newImageRect);
			}
			else {
				base.AppendImage(children, img, ref top, ref left, ref leftRects, ref rightRects, maximumSize, ref rowHeight);
			}
		}
	}
}
