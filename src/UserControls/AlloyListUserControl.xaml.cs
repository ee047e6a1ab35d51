/*
 * Raises clicks on a material entry and on the add button again as public events, with the
 * original sender and args, so the host handles selection and creation. Events with no subscriber
 * are ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarmeLix.UserControls
{
    /// <summary>
    /// Interaction logic for AlloyListUserControl.xaml
    /// </summary>
    public partial class AlloyListUserControl : UserControl
    {
        public event RoutedEventHandler MaterialButtonClick;
        public event RoutedEventHandler MaterialAddButtonClick;

        public AlloyListUserControl()
        {
            InitializeComponent();
        }
        private void MaterialButton_Click(object sender, RoutedEventArgs e)
        {
            MaterialButtonClick?.Invoke(sender, e);
        }
        private void MaterialAddButton_Click(object sender, RoutedEventArgs e)
        {
            MaterialAddButtonClick?.Invoke(sender, e);
        }
    }
}
