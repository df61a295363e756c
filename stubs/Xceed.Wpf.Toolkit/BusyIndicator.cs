// Stand-in for the Extended WPF Toolkit's BusyIndicator (Xceed.Wpf.Toolkit; outside code that no
// package registry here serves), written from the program's callers (each one empty, laid over the
// window): while IsBusy it shows a "Please wait..." overlay that keeps the mouse off what lies below.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// The template has no ContentPresenter, so this stub never shows the control's Content; the
    /// toolkit's BusyIndicator draws its Content beneath the overlay.
    /// </summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));

        public BusyIndicator()
        {
            Focusable = false;

            FrameworkElementFactory root = new FrameworkElementFactory(typeof(Grid));

            FrameworkElementFactory overlay = new FrameworkElementFactory(typeof(Grid), "PART_Overlay");
            overlay.SetValue(VisibilityProperty, Visibility.Collapsed);
            overlay.SetValue(Panel.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF)));
            FrameworkElementFactory box = new FrameworkElementFactory(typeof(Border));
            box.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            box.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            box.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            box.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            box.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            box.SetValue(Border.PaddingProperty, new Thickness(12));
            FrameworkElementFactory stack = new FrameworkElementFactory(typeof(StackPanel));
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetValue(TextBlock.TextProperty, "Please wait...");
            stack.AppendChild(text);
            FrameworkElementFactory progress = new FrameworkElementFactory(typeof(ProgressBar));
            progress.SetValue(ProgressBar.IsIndeterminateProperty, true);
            progress.SetValue(WidthProperty, 120.0);
            progress.SetValue(HeightProperty, 12.0);
            progress.SetValue(MarginProperty, new Thickness(0, 6, 0, 0));
            stack.AppendChild(progress);
            box.AppendChild(stack);
            overlay.AppendChild(box);
            root.AppendChild(overlay);

            ControlTemplate template = new ControlTemplate(typeof(BusyIndicator)) { VisualTree = root };
            // The overlay appears as soon as IsBusy turns true; the toolkit first waits its
            // DisplayAfter delay and takes the message from BusyContent rather than a fixed text.
            Trigger busy = new Trigger { Property = IsBusyProperty, Value = true };
            busy.Setters.Add(new Setter(VisibilityProperty, Visibility.Visible, "PART_Overlay"));
            template.Triggers.Add(busy);
            Template = template;
        }

        /// <summary>
        /// While true the overlay is shown.
        /// </summary>
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }
}
