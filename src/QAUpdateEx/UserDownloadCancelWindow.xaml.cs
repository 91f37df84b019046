using System.Windows;

namespace QAUpdateEx
{
    /// <summary>
    /// Asks whether to cancel the download: Yes sets DialogResult true, No false
    /// </summary>
    public partial class UserDownloadCancelWindow : Window
    {
        public UserDownloadCancelWindow()
        {
            // the MUI strings that the main window loaded
            this.Owner = Application.Current.MainWindow;
            this.Resources = this.Owner.Resources;
            InitializeComponent();
        }

        private void OnYesButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void OnNoButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
