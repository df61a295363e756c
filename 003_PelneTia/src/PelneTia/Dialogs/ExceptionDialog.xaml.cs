/*
 * Dialog that shows an exception and its chain of inner exceptions as plain text, lets the user
 * copy that text to the clipboard, and closes with a true result on OK.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace PelneTia.Dialogs {
    /// <summary>
    /// Interaktionslogik für ExceptionDialog.xaml
    /// </summary>
    public partial class ExceptionDialog : Window {
        public ExceptionDialog(Exception exception) {
            InitializeComponent();
            StringBuilder stringBuilder = new StringBuilder();
            Exception current = exception;
            int counter = 0;

            // Each exception in the chain adds its type name, message and stack trace, outermost
            // first, with a dashed separator between entries.
            while (current != null) {
                if (counter > 0)
                    stringBuilder.AppendLine("-----------------------------------------------------------------------------------------------");

                stringBuilder.AppendLine(String.Format("{0}: {1}", current.GetType().Name, current.Message));
                stringBuilder.AppendLine(current.StackTrace);
                current = current.InnerException;
                counter++;
            }

            this.exceptionTextBlock.Text = stringBuilder.ToString();
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e) {
            Clipboard.SetText(this.exceptionTextBlock.Text);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }
    }
}
