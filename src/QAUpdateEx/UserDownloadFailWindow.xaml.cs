using System.Windows;

namespace QAUpdateEx
{
    /// <summary>
    /// Says that the download failed; OK closes it
    /// </summary>
    public partial class UserDownloadFailWindow : Window
    {
        public UserDownloadFailWindow()
        {
            // the MUI strings that the main window loaded
            this.Owner = Application.Current.MainWindow;
            this.Resources = this.Owner.Resources;
            InitializeComponent();
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
