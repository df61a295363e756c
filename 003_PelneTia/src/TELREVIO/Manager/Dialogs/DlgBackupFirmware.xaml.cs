namespace TELREVIO.Manager.Dialogs
{
    using System;
    using System.Threading;
    using System.Windows;
    using TELREVIO.Manager.Entities;

    /// <summary>
    /// Copies the firmware and the logo the blade runs into its backup area, through the
    /// bootloader on the chosen COM port. The copy runs on a worker thread, which reports its
    /// state through the window's dispatcher; closing the dialog stops it.
    /// </summary>
    public partial class DlgBackupFirmware : Window, IDisposable
    {
        private Thread worker;

        public DlgBackupFirmware()
        {
            this.InitializeComponent();
            this.cmbPorts.ItemsSource = System.IO.Ports.SerialPort.GetPortNames();
        }

        private void Backup_Click(object sender, RoutedEventArgs e)
        {
            string port = this.cmbPorts.SelectedItem.ToString();
            this.btnBackup.Visibility = Visibility.Collapsed;
            this.cmbPorts.IsEnabled = false;
            this.worker = new Thread(new ThreadStart(delegate()
            {
                try
                {
                    this.ShowState(TELREVIO.Core.Strings.stateEnteringBackup);
                    if (!Serial.Instance.ConnectBootloader(port))
                    {
                        this.ShowState(string.Format(TELREVIO.Core.Strings.errCannotConnectToBootloader, port));
                        return;
                    }
                    this.ShowState(TELREVIO.Core.Strings.stateBackingUp);
                    // The firmware (0x01) and the logo (0x02) are copied one after the other, as
                    // after a firmware update.
                    Serial.Instance.CopySystemAndLogoToBackup(0, 500, 0x01);
                    Serial.Instance.CopySystemAndLogoToBackup(0, 500, 0x02);
                    this.ShowState(TELREVIO.Core.Strings.stateFinished);
                }
                catch (Exception ex)
                {
                    this.ShowState(ex.Message);
                }
                finally
                {
                    Serial.Instance.Close();
                    Dispatcher.BeginInvoke((Action)delegate()
                    {
                        this.btnBackup.Visibility = Visibility.Visible;
                        this.cmbPorts.IsEnabled = true;
                    }, null);
                }
            }));
            this.worker.Start();
        }

        private void ShowState(string state)
        {
            Dispatcher.BeginInvoke((Action)delegate()
            {
                this.txtState.Text = state;
            }, null);
        }

        /// <summary>
        /// Stops a backup still running and closes the port.
        /// </summary>
        public void Dispose()
        {
            if (this.worker != null)
            {
                this.worker.Abort();
                this.worker = null;
                Serial.Instance.Close();
            }
        }
    }
}
