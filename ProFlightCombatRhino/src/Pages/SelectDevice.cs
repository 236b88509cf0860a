/*
 * A user control whose stick and throttle buttons raise the bubbling routed events StickSelected
 * and ThrottleSelected, so that parent elements can react to the choice. IsStickEnabled and
 * IsThrottleEnabled are dependency properties whose change callbacks enable or disable the
 * matching button. Title reads and writes the content of the title label.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFlightCombat.Rhino.Pages
{
    /// <summary>
    /// Interaction logic for SelectDevice.xaml
    /// </summary>
    public partial class SelectDevice : UserControl
    {
        
        /// <summary>
        /// Registered with the Bubble strategy, so the event travels upward from this control
        /// through its ancestors in the element tree. ThrottleSelectedEvent works the same way.
        /// </summary>
        public static readonly RoutedEvent StickSelectedEvent = EventManager.RegisterRoutedEvent(
        "StickSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectDevice));
        public event RoutedEventHandler StickSelected
        {
            add { AddHandler(StickSelectedEvent, value); }
            remove { RemoveHandler(StickSelectedEvent, value); }
        }

        public static readonly RoutedEvent ThrottleSelectedEvent = EventManager.RegisterRoutedEvent(
        "ThrottleSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectDevice));
        public event RoutedEventHandler ThrottleSelected
        {
            add { AddHandler(ThrottleSelectedEvent, value); }
            remove { RemoveHandler(ThrottleSelectedEvent, value); }
        }

        /// <summary>
        /// The metadata gives no default, so the value starts as false and the callback runs only
        /// when the value changes. Until then the button keeps its own initial IsEnabled.
        /// </summary>
        public static readonly DependencyProperty IsStickEnabledProperty = DependencyProperty.Register("IsStickEnabled", typeof(bool), typeof(SelectDevice), new PropertyMetadata(Event_IsStickEnabledProperty_Changed));
        [System.ComponentModel.Category("Select Device")]
        public bool IsStickEnabled
        {
            get { return (bool)GetValue(IsStickEnabledProperty); }
            set { SetValue(IsStickEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsThrottleEnabledProperty = DependencyProperty.Register("IsThrottleEnabled", typeof(bool), typeof(SelectDevice), new PropertyMetadata(Event_IsThrottleEnabledProperty_Changed));
        [System.ComponentModel.Category("Select Device")]
        public bool IsThrottleEnabled
        {
            get { return (bool)GetValue(IsThrottleEnabledProperty); }
            set { SetValue(IsThrottleEnabledProperty, value); }
        }
        [System.ComponentModel.Category("Select Device")]
        public string Title
        {
            // Returns null when the label holds non-string content.
            get { return w_title.Content as string; }
            set { w_title.Content = value; }
        }

        /// <summary>
        /// This static callback recovers the owning control from d and copies the new value onto
        /// its stick button.
        /// </summary>
        private static void Event_IsStickEnabledProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectDevice select = d as SelectDevice;
            select.w_stickButton.IsEnabled = (bool)e.NewValue;
        }

        private static void Event_IsThrottleEnabledProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectDevice select = d as SelectDevice;
            select.w_throttleButton.IsEnabled = (bool)e.NewValue;
        }

        public SelectDevice()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised by this control rather than by the button, so the event's Source is the
        /// SelectDevice.
        /// </summary>
        private void Event_Stick_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(StickSelectedEvent);
            this.RaiseEvent(args);
        }

        private void Event_Throttle_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(ThrottleSelectedEvent);
            this.RaiseEvent(args);
        }
    }
}
