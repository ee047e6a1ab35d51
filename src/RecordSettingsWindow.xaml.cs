/*
 * Lets the user pick a sample averaging option and exposes the choice as SampleAvgNumber once the
 * button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GarmeLix
{
    /// <summary>
    /// Logique d'interaction pour RecordSettingsWindow.xaml
    /// </summary>
    public partial class RecordSettingsWindow : Window
    {
        public int SampleAvgNumber { get; private set; }

        public RecordSettingsWindow()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Ms500 gives 5, S1 gives 10 and anything else 0; setting DialogResult then closes the
            // window when it was opened with ShowDialog.
            if (Ms500.IsChecked == true)
                this.SampleAvgNumber = 5;
            else if (S1.IsChecked == true)
                this.SampleAvgNumber = 10;
            else
                this.SampleAvgNumber = 0;

            DialogResult = true;
        }
    }
}
