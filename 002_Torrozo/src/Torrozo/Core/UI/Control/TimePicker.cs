using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torrozo.Core.UI.Control
{
    /// <summary>
    /// A time of day typed as HH:mm:ss. Value keeps its date and takes the typed time when the
    /// text is confirmed (Enter or leaving the box); text that is not a time is put back.
    /// ValueChanged is raised on every change of Value, set in code or typed.
    /// </summary>
    public class TimePicker : TextBox
    {
        private const string Format = "HH:mm:ss";

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(TimePicker));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Confirm();
            base.OnKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            Confirm();
            base.OnLostKeyboardFocus(e);
        }

        private void Confirm()
        {
            DateTime time;
            if (DateTime.TryParseExact(Text.Trim(), new[] { "H:m:s", "H:m" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                Value = (Value ?? DateTime.Today).Date + time.TimeOfDay;
            ShowValue();
        }

        private void ShowValue()
        {
            Text = Value.HasValue ? Value.Value.ToString(Format, CultureInfo.InvariantCulture) : "";
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker picker = (TimePicker)d;
            picker.ShowValue();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}
