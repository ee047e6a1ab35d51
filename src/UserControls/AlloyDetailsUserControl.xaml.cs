/*
 * Exposes eight public events, one for each private handler, so the hosting view can react to
 * material, thickness, probe, edit-close and calibration actions without reaching into the
 * control. Each handler raises its event again with the original sender and args. The
 * null-conditional raise means an event with no subscriber does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarmeLix.UserControls
{
    /// <summary>
    /// Interaction logic for AlloyDetailsUserControl.xaml
    /// </summary>
    public partial class AlloyDetailsUserControl : UserControl
    {
        public event RoutedEventHandler MaterialNameButtonClick;
        public event RoutedEventHandler MaterialDeleteButtonClick;
        /// <summary>
        /// Unlike the other events, this one carries TextChangedEventArgs and fires on each change
        /// to the thickness text rather than on a click.
        /// </summary>
        public event TextChangedEventHandler ThicknessTextBoxTextChanged;
        public event RoutedEventHandler ProbeThicknessButtonClick;
        public event RoutedEventHandler ProbeDeleteButtonClick;
        public event RoutedEventHandler EditCloseButtonClick;
        public event RoutedEventHandler CalibrationStartButtonClick;
        public event RoutedEventHandler ProbeButtonClick;
        public AlloyDetailsUserControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Passing the incoming sender through means subscribers see the element that raised the
        /// event, not this user control.
        /// </summary>
        private void MaterialNameButton_Click(object sender, RoutedEventArgs e)
        {
            MaterialNameButtonClick?.Invoke(sender, e);
        }
        private void MaterialDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            MaterialDeleteButtonClick?.Invoke(sender, e);
        }
        private void ThicknessTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ThicknessTextBoxTextChanged?.Invoke(sender, e);
        }
        private void ProbeThicknessButton_Click(object sender, RoutedEventArgs e)
        {
            ProbeThicknessButtonClick?.Invoke(sender, e);
        }
        private void ProbeDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            ProbeDeleteButtonClick?.Invoke(sender, e);
        }
        private void EditCloseButton_Click(object sender, RoutedEventArgs e)
        {
            EditCloseButtonClick?.Invoke(sender, e);
        }
        private void CalibrationStartButton_Click(object sender, RoutedEventArgs e)
        {
            CalibrationStartButtonClick?.Invoke(sender, e);
        }
        private void ProbeButton_Click(object sender, RoutedEventArgs e)
        {
            ProbeButtonClick?.Invoke(sender, e);
        }
    }
}
