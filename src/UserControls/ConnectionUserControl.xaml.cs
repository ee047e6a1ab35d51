/*
 * Forwards clicks on the device, main and abort buttons to three public events, passing sender and
 * args through unchanged. No logic runs here, so the host decides what each button does, and an
 * event with no subscriber does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarmeLix.UserControls
{
    /// <summary>
    /// Interaction logic for ConnectionUserControl.xaml
    /// </summary>
    public partial class ConnectionUserControl : UserControl
    {
        public event RoutedEventHandler DeviceButtonClick;
        public event RoutedEventHandler MainButtonClick;
        public event RoutedEventHandler AbortButtonClick;
        public ConnectionUserControl()
        {
            InitializeComponent();
        }
        private void DeviceButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceButtonClick?.Invoke(sender, e);
        }
        private async void MainButton_Click(object sender, RoutedEventArgs e)
        {
            MainButtonClick?.Invoke(sender, e);
        }
        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            AbortButtonClick?.Invoke(sender, e);
        }
    }
}
