// Stand-in for the Extended WPF Toolkit's IntegerUpDown and DoubleUpDown (Xceed.Wpf.Toolkit; outside
// code that no package registry here serves), written from the program's callers: a text box with
// up/down buttons editing a nullable Value, raising ValueChanged (old and new value as object)
// whenever Value changes.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// The shared part of the numeric up/down controls. Typed text is taken on Enter or when the
    /// box loses focus; text that is no number puts the current value back, empty text clears it.
    /// The buttons step by 1 (from 0 when there is no value).
    /// </summary>
    public abstract class UpDownBase<T> : Control where T : struct, IFormattable
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private TextBox textBox;

        protected UpDownBase()
        {
            FrameworkElementFactory dock = new FrameworkElementFactory(typeof(DockPanel));
            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.RowsProperty, 2);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            // Each click steps by exactly 1, with no bounds, in this stub; the toolkit's up/down
            // controls step by their Increment property and keep Value within Minimum and Maximum.
            buttons.AppendChild(StepButton("PART_Up", "\u25B2"));
            buttons.AppendChild(StepButton("PART_Down", "\u25BC"));
            dock.AppendChild(buttons);
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBox), "PART_Text");
            text.SetValue(MinWidthProperty, 40.0);
            dock.AppendChild(text);
            Template = new ControlTemplate(GetType()) { VisualTree = dock };
        }

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// value + steps.
        /// </summary>
        protected abstract T Add(T value, int steps);

        protected abstract bool TryParse(string text, out T value);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ((ButtonBase)GetTemplateChild("PART_Up")).Click += (s, e) => Value = Add(Value ?? default(T), 1);
            ((ButtonBase)GetTemplateChild("PART_Down")).Click += (s, e) => Value = Add(Value ?? default(T), -1);
            textBox = (TextBox)GetTemplateChild("PART_Text");
            textBox.LostFocus += (s, e) => Commit();
            // Only Enter is handled here, so the Up and Down arrow keys and the mouse wheel do not
            // change Value, unlike in the toolkit's controls.
            textBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    Commit();
                }
            };
            ShowValue();
        }

        private void Commit()
        {
            T value;
            if (textBox.Text.Trim() == "")
            {
                Value = null;
            }
            else if (TryParse(textBox.Text, out value))
            {
                Value = value;
            }
            ShowValue();
        }

        private void ShowValue()
        {
            if (textBox != null)
            {
                // Value is shown with the default format of the current culture; this stub has no
                // FormatString or CultureInfo property of the kind the toolkit's controls offer.
                textBox.Text = Value.HasValue ? Value.Value.ToString(null, CultureInfo.CurrentCulture) : "";
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> upDown = (UpDownBase<T>)d;
            upDown.ShowValue();
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private static FrameworkElementFactory StepButton(string name, string glyph)
        {
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(RepeatButton), name);
            button.SetValue(ContentControl.ContentProperty, glyph);
            button.SetValue(FontSizeProperty, 7.0);
            button.SetValue(PaddingProperty, new Thickness(3, 0, 3, 0));
            button.SetValue(FocusableProperty, false);
            return button;
        }
    }

    public class IntegerUpDown : UpDownBase<int>
    {
        protected override int Add(int value, int steps)
        {
            return value + steps;
        }

        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        protected override double Add(double value, int steps)
        {
            return value + steps;
        }

        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value);
        }
    }
}
