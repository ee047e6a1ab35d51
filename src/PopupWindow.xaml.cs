/*
 * Shows a window whose title and MessageText come from the constructor arguments and closes it
 * when its button is clicked.
 */
using System.Windows;

namespace GarmeLix
{
    /// <summary>
    /// Logique d'interaction pour PopupWindow.xaml
    /// </summary>
    public partial class PopupWindow : Window
    {
        public PopupWindow(string title, string text)
        {
            InitializeComponent();
            Title = title;
            MessageText.Text = text;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
