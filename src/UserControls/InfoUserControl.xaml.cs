using CsvHelper;
using CsvHelper.Configuration;
using Metalscope_Device_Lib.Device;
using Metalscope_Device_Lib.Json_IO;
using GarmeLix.Utils;
using GarmeLix.Views;
using System.Windows;
using System.Windows.Controls;

namespace GarmeLix.UserControls
{
    /// <summary>
    /// Interaction logic for InfoUserControl.xaml
    /// </summary>
    public partial class InfoUserControl : UserControl
    {
        /// <summary>
        /// All content and behavior of this control come from its XAML.
        /// </summary>
        public InfoUserControl()
        {
            InitializeComponent();
        }
    }
}
