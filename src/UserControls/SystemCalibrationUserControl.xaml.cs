/*
 * Relays clicks on the action and abort buttons of the system calibration panel to two public
 * events, with sender and args unchanged. Each raise is null-conditional, so with no subscriber
 * attached a click has no effect.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarmeLix.UserControls
{
    /// <summary>
    /// Interaction logic for SystemCalibrationUserControl.xaml
    /// </summary>
    public partial class SystemCalibrationUserControl : UserControl
    {
        public event RoutedEventHandler SystemCalibrationActionButtonClick;
        public event RoutedEventHandler SystemCalibrationAbortButtonClick;
        public SystemCalibrationUserControl()
        {
            InitializeComponent();
        }
        private void SystemCalibrationActionButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCalibrationActionButtonClick?.Invoke(sender, e);
        }
        private void SystemCalibrationAbortButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCalibrationAbortButtonClick?.Invoke(sender, e);
        }
    }
}
