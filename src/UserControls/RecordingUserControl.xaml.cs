/*
 * Turns the file-browse, single-shot and finish button clicks into public events, so the host owns
 * the recording steps. Each handler passes sender and args straight through. The event names add a
 * Recording prefix to the handler names, and subscribers must use the prefixed names.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarmeLix.UserControls
{
    /// <summary>
    /// Interaction logic for RecordingUserControl.xaml
    /// </summary>
    public partial class RecordingUserControl : UserControl
    {
        public event RoutedEventHandler RecordingFileBrowseButtonClick;
        public event RoutedEventHandler RecordingSingleShotButtonClick;
        public event RoutedEventHandler RecordingFinishButtonClick;
        public RecordingUserControl()
        {
            InitializeComponent();
        }
        private void FileBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            RecordingFileBrowseButtonClick?.Invoke(sender, e);
        }
        private void SingleShotButton_Click(object sender, RoutedEventArgs e)
        {
            RecordingSingleShotButtonClick?.Invoke(sender, e);
        }
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            RecordingFinishButtonClick?.Invoke(sender, e);
        }
    }
}
