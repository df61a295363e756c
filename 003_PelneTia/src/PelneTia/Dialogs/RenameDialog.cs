/*
 * Modal WPF window for entering a new picture name. SetName does all the validation and is called
 * from the TextBoxText setter, the constructor and the Save button. It rejects blank names and
 * names matched by PictureFrame.InvalidFileRegex, showing a warning box for each. Save closes the
 * dialog with true only when the stored name passes. Cancel closes it with false. The constructor
 * must call InitializeComponent before SetName, because the blank-name branch writes to textBox.
 */
namespace PelneTia.Dialogs
{
    using System;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Text.RegularExpressions;
    using System.IO;
    using TELREVIO.Core;
    using Models;

    /// <summary>
    /// Interaction logic for RenameDialog.xaml
    /// </summary>
    public partial class RenameDialog : Window
    {
        public string Message { get; set; }
        /// <summary>
        /// Holds the last name passed to SetName, whether valid or not.
        /// </summary>
        private string textBoxText;
        public string TextBoxText
        {
            get
            {
                return textBoxText;
            }
            set
            {
                SetName(value);
            }
        }

        /// <summary>
        /// Returns true only when the name is not blank and has no InvalidFileRegex match. For a
        /// blank name, it restores the previous stored text in the box and reselects it. In every
        /// case the given name is stored afterwards.
        /// </summary>
        private bool SetName(string name)
        {
            bool ret = false;
            if (name != null && name.Trim() == "")
            {
                MessageBox.Show(Strings.errEmptyName, Strings.msgRenamePicture, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                textBox.Text = textBoxText;
                InitTextBox();
            }
            else if (PictureFrame.InvalidFileRegex.Match(name).Success)
            {
                MessageBox.Show(Strings.errInvalidCharacter, Strings.msgRenamePictureRegex, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                ret = true;
            }
            //Докидываем всё в переменную класса.
            textBoxText = name;
            return ret;
        }


        public RenameDialog(string title, string message, string name)
        {
            Title = title;
            Message = message;
            InitializeComponent();
            // Characters matched by InvalidFileRegex are removed first, so the starting name does
            // not fail the invalid-character check. The text box exists by now, which a blank
            // name needs.
            SetName(PictureFrame.InvalidFileRegex.Replace(name, String.Empty));
            DataContext = this;
            // Repeats the focus and selection after loading so that the whole name is selected
            // once the window is shown.
            Loaded += (c, d) =>
            {
                textBox.Focus();
                textBox.SelectAll();
            };
            InitTextBox();
        }
        public RenameDialog(string title, string message, string name, MessageBoxButton messageBoxButton) : this(title, message, name)
        {
            // Only OK changes the layout, by hiding noButton. Other values keep the default
            // buttons.
            switch (messageBoxButton)
            {
                case MessageBoxButton.OK:
                    noButton.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }
        }
        private void InitTextBox()
        {
            textBox.Focus();
            textBox.SelectAll();
        }
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Validates the stored text again, so a rejected name keeps the dialog open.
            if (SetName(TextBoxText))
            {
                DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        public string GetInvalitCharacter()
        {
            StringBuilder stringBuilder = new StringBuilder();
            char[] invalidFileChars = Path.GetInvalidFileNameChars();
            // Puts each character on its own line followed by a space. For example, '<' gives "< "
            // and a line break.
            Array.ForEach<char>(invalidFileChars, s => stringBuilder.AppendLine(s + " "));
            return stringBuilder.ToString();
        }
        public void enableCancelButton(bool state)
        {
            noButton.IsEnabled = state;
        }
    }
}
