/*
 * Only loads its markup in the constructor; it has no events, fields or code-behind logic for the
 * plot.
 */
using LiveChartsCore;
using LiveChartsCore.Measure;
using GarmeLix.Utils;
using System.Windows;
using System.Windows.Controls;

namespace GarmeLix.UserControls
{
    /// <summary>
    /// Interaction logic for LivePlotUserControl.xaml
    /// </summary>
    public partial class LivePlotUserControl : UserControl
    {
        public LivePlotUserControl()
        {
            InitializeComponent();
        }
    }
}
