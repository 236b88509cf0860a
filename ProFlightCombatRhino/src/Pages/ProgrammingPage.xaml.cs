/*
 * Page that first shows a device picker. Choosing the stick or the throttle sets the matching Guid
 * as the current seed and replaces the picker with a hosted Windows Forms area. Loading the page
 * and calling Back both restore the picker view and hide the host. StickBalias and ThrottleBalias
 * should be assigned before a selection is made, since each handler passes its property straight
 * to Seeds.Instance.SetSeed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Zalvazo.DeviceSeeds;

namespace ProFlightCombat.Rhino.Pages
{
    /// <summary>
    /// Interaction logic for ProgrammingPage.xaml
    /// </summary>
    public partial class ProgrammingPage : UserControl
    {
        public ProgrammingPage()
        {
            InitializeComponent();
        }

        public Guid StickBalias
        {
            get;set;
        }

        public Guid ThrottleBalias
        {
            get;set;
        }

        public void Initialize()
        {
        }

        public void Uninitialize()
        {
        }
        public void ApplyLocalizationStrings()
        {
            // The title is the localized prompt in upper case with a trailing separator.
            w_selectDevice.Title = Pr0fileEditorForms.Localize.SelectDeviceToProgram.ToUpper() + " //";
            
        }
        public void Back()
        {
            w_selectDevice.Visibility = Visibility.Visible;
            w_windowsFormsHost.Visibility = Visibility.Collapsed;
            w_windowsFormsHost.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Gives callers the host so they can place Windows Forms content into it.
        /// </summary>
        public System.Windows.Forms.Integration.WindowsFormsHost GetHost()
        {
            return w_windowsFormsHost;
        }

        void Event_Stick_Selected(object sender, RoutedEventArgs e)
        {
            Seeds.Instance.SetSeed(StickBalias);
            w_selectDevice.Visibility = Visibility.Collapsed;
            w_windowsFormsHost.Visibility = Visibility.Visible;
        }

        void Event_Throttle_Selected(object sender, RoutedEventArgs e)
        {
            Seeds.Instance.SetSeed(ThrottleBalias);
            w_selectDevice.Visibility = Visibility.Collapsed;
            w_windowsFormsHost.Visibility = Visibility.Visible;
        }

        void Event_ProgrammingPage_Loaded(object sender, RoutedEventArgs e)
        {
            w_selectDevice.Visibility = Visibility.Visible;
            w_windowsFormsHost.Visibility = Visibility.Collapsed;
        }
    }
}
