/*
 * Only loads its markup in the constructor; it declares no events, fields or handlers of its own.
 */
using CsvHelper;
using CsvHelper.Configuration;
using GarmeLix.Utils;
using System.Windows;
using System.Windows.Controls;

namespace GarmeLix.UserControls
{
    /// <summary>
    /// Interaction logic for InfoUserControl.xaml
    /// </summary>
    public partial class InfoUserControl : UserControl
    {
        public InfoUserControl()
        {
            InitializeComponent();
        }
    }
}
