/*
 * Shows the About window with the running assembly's version number and closes it when OK is
 * clicked.
 */
using System.Windows;

namespace zipVerifier
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            txtVersion.Text = "Version " + new AssemblyInfo().AssemblyVersion;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
