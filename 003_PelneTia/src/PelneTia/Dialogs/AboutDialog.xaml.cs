/*
 * Fills the window's texts from the localized strings and the assembly when it is made; the OK
 * button only closes it.
 */
using System.Reflection;
using System.Windows;
using TELREVIO.Core;

namespace PelneTia.Dialogs
{
    /// <summary>
    /// Shows the program's name and the version of its assembly.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            Title = Strings.menuHelpAbout;
            programNameText.Text = App.APP_NAME;
            // The version is read from the assembly that holds this dialog and written after the
            // localized label, with one blank between them.
            versionText.Text = Strings.appVersion + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            okButton.Content = Strings.btnOK;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
