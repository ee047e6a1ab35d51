/*
 * Passes import and export button clicks to the public ImportButtonClick and ExportButtonClick
 * events, which leaves the actual import and export work to subscribers. The constructor only
 * loads the markup.
 */
using CsvHelper;
using CsvHelper.Configuration;
using GarmeLix.Utils;
using System.Windows;
using System.Windows.Controls;

namespace GarmeLix.UserControls
{
    /// <summary>
    /// Interaction logic for ShareUserControl.xaml
    /// </summary>
    public partial class ShareUserControl : UserControl
    {
        public event RoutedEventHandler ImportButtonClick;
        public event RoutedEventHandler ExportButtonClick;
        public ShareUserControl()
        {
            InitializeComponent();
        }
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            ImportButtonClick?.Invoke(sender, e);
        }
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            ExportButtonClick?.Invoke(sender, e);
        }
    }
}
