using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace PelneTia
{
    /// <summary>
    /// The message line of the main window's status bar (bound to Message). SetMessage may be
    /// called from any thread; the text is set on the UI thread.
    /// </summary>
    public class MessageManager : INotifyPropertyChanged
    {
        private static readonly MessageManager instance = new MessageManager();

        private string message = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public static MessageManager Instance
        {
            get { return instance; }
        }

        public string Message
        {
            get { return message; }
            private set
            {
                message = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("Message"));
            }
        }

        private MessageManager()
        {
        }

        public void SetMessage(string message)
        {
            Dispatcher dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action<string>(SetMessage), message);
                return;
            }
            Message = message;
        }
    }
}
