/*
 * Shows the file names held in MyGlobals.missingFiles as a list and closes when Close is clicked.
 */
using System.Windows;

namespace zipVerifier
{
    /// <summary>
    /// Interaction logic for Results.xaml
    /// </summary>
    public partial class Results : Window
    {
        public Results()
        {
            InitializeComponent();
            lstMissing.ItemsSource = MyGlobals.missingFiles;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
