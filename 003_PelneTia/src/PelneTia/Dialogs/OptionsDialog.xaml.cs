/*
 * Lets the user pick the application culture from three fixed cultures, with the saved setting as
 * the starting choice. The constructor fills the combo box and selects the stored culture. OK
 * saves the chosen LCID to user settings, applies it to the current thread's culture and UI
 * culture, and closes the dialog. Close discards the choice.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;

namespace PelneTia.Dialogs {
    /// <summary>
    /// Lógica de interacción para OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog : Window {
        private static readonly List<CultureInfo> cultures = new List<CultureInfo>() {
            new CultureInfo(1033),
            new CultureInfo(1031),
            new CultureInfo(1036)
        };

        public OptionsDialog() {
            InitializeComponent();
            foreach(var c in cultures) {
                LanguagesComboBox.Items.Add(c);
            }
            // Converting the setting to text lets TryParse handle it whatever its stored form. A
            // value that does not parse, or is not in the list, falls back to 1033, so the
            // selection always matches a listed culture.
            string culture = (Properties.Settings.Default.Culture + "");
            int cultureSettings;
            if(!int.TryParse(culture, out cultureSettings)) {
                cultureSettings = 1033;
            }
            if(cultureSettings != 1033 && cultureSettings != 1031 && cultureSettings != 1036) {
                cultureSettings = 1033;
            }
            LanguagesComboBox.SelectedValue = cultures.Where(n => n.LCID == cultureSettings).FirstOrDefault();
        }

        public void okButton_Click(object sender, RoutedEventArgs e) {
            Properties.Settings.Default.Culture = (LanguagesComboBox.SelectedValue as CultureInfo).LCID;
            Properties.Settings.Default.Save();
            // Only the calling thread's cultures change here. Saving to settings first means the
            // choice is kept for later runs.
            Thread.CurrentThread.CurrentCulture = (LanguagesComboBox.SelectedValue as CultureInfo);
            Thread.CurrentThread.CurrentUICulture = (LanguagesComboBox.SelectedValue as CultureInfo);
            Close();
        }

        public void closeButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
