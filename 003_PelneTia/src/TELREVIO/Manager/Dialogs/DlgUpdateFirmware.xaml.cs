/*
 * Runs a firmware or logo update over a serial port. The dialog's choices are kept in Context,
 * with the port list bound through DataContext. Start_Click checks those choices, then starts a
 * worker thread. The thread connects to the bootloader, erases, writes the image and copies it to
 * backup. It reports every step to the window through Dispatcher.BeginInvoke, because only the UI
 * thread may touch the controls. The Worker field is shared with Cancel_Click, OnClose and
 * Dispose, which abort the thread if it exists.
 */
namespace TELREVIO.Manager.Dialogs
{
    using PelneTia.Controls.ControlProperty;
    using Microsoft.Win32;
    using TELREVIO.Manager.DataModel;
    using TELREVIO.Manager.Dialogs.UpdateFirmware;
    using TELREVIO.Manager.Entities;
    using System;
    using System.Collections.Specialized;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class DlgUpdateFirmware : Window, IDisposable
    {
        public UpdateFirmwareContext Context { get; set; }
        public Thread Worker;
        public ObservableCollectionExt<string> ListPorts
        {
            get;
            set;
        }

        public
        DlgUpdateFirmware()
        {
            Worker = null;
            this.DataContext = this;
            // The defaults are a system update using the platform's default image, with no custom
            // path.
            Context = new UpdateFirmwareContext();
            Context.UpdateType = UpdateType.System;
            Context.FirmwareType = FirmwareType.Default;
            Context.CustomFirmwarePath = string.Empty;
            // Ports are listed once, when the dialog is constructed, before the port list binds
            // to them.
            this.ListPorts = new ObservableCollectionExt<string>(System.IO.Ports.SerialPort.GetPortNames());
            this.InitializeComponent();
            // The button panel is shown and the progress panel is hidden and disabled until Start
            // is pressed.
            this.pnlDlgButtons.Visibility = Visibility.Visible;
            this.pnlProgress.Visibility = Visibility.Collapsed;
            this.pnlProgress.IsEnabled = false;
            byte lPlatformID = Serial.Instance.ReadPlatformID(10);
            // The platform is looked up from the ID the device reports. The else branch is reached
            // only when that ID is 0, so both branches look up the same ID. The lookup may yield
            // null, which Start_Click checks for.
            if (lPlatformID != 0)
            {
                Context.Platform = DatabaseOperation.GetInstance().GetPlatform(lPlatformID);
            }
            else
            {
                Context.Platform = DatabaseOperation.GetInstance().GetPlatform(0x00);
            }
        }

        /// <summary>
        /// Worker is cleared after Abort, so a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            // Dispose is called by the main window after ShowDialog returns, so a thread that is
            // still running is stopped when the dialog goes away.
            if (Worker != null)
            {
                Worker.Abort();
                Worker = null;
            }
        }

        private void OnClose(object pSender, EventArgs e)
        {
            if (Worker != null)
            {
                Worker.Abort();
                Serial.Instance.Close();
            }
        }

        private void OnComboUpdatePending(object sender, NotifyCollectionChangedEventArgs e)
        {
            // When the port list changes, its last entry is selected; with two ports listed, the
            // second is chosen.
            if (this.cmbPorts.Items.Count > 0)
            {
                this.cmbPorts.SelectedIndex = this.cmbPorts.Items.Count - 1;
            }
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            if (Context.Platform == null)
            {
                MessageBox.Show(TELREVIO.Core.Strings.msgErrReadingSystem, TELREVIO.Core.Strings.error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Backup selects both parts, so the flags are 0x01 for System, 0x02 for Logo and 0x03
            // for Backup. The same bits later decide which backup copies are made.
            bool sendfirmwareUpdate = (Context.UpdateType == UpdateType.System || Context.UpdateType == UpdateType.Backup);
            bool sendlogoUpdate = (Context.UpdateType == UpdateType.Logo || Context.UpdateType == UpdateType.Backup);
            byte flags = 0;

            if (sendfirmwareUpdate)
            {
                flags |= 0x01;
            }
            if (sendlogoUpdate)
            {
                flags |= 0x02;
            }

            // FirmwarePath is either the platform's image or the browsed file, depending on
            // FirmwareType; it can be empty when no platform path or custom file is set.
            string fileName = Context.FirmwarePath;
            if (string.IsNullOrWhiteSpace(fileName))
            {
                MessageBox.Show(TELREVIO.Core.Strings.msgErrMissingSystemImage, TELREVIO.Core.Strings.error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The port name is read here on the UI thread and captured by the worker, because the
            // thread may not read the combo box itself.
            string sPort = this.cmbPorts.SelectedItem.ToString();
            this.pnlDlgButtons.Visibility = Visibility.Collapsed;
            this.pnlProgress.Visibility = Visibility.Visible;
            this.pnlProgress.IsEnabled = true;
            Worker = new Thread(new ThreadStart(delegate()
            {
                try
                {
                    if (Serial.Instance.ConnectBootloader(sPort))
                    {
                        // Messages are queued with BeginInvoke, so the worker does not wait for
                        // the UI; queued updates run in the order they were sent.
                        Dispatcher.BeginInvoke((Action)delegate()
                        {
                        this.UpdatingMessage.Text = TELREVIO.Core.Strings.msgErasingFirmware;
                        }, null);
                        Serial.Instance.Erase(flags);
                        Dispatcher.BeginInvoke((Action)delegate()
                        {
                        this.UpdatingMessage.Text = TELREVIO.Core.Strings.msgUpdatingFirmware;
                        }, null);

                        // The progress callback is called with the bytes written so far and the
                        // total; a result of 0 or less counts as a failed write and clears the
                        // message.
                        int bytesWritten = Serial.Instance.UpdateSystem(fileName, this._systemUpdateProgress, Context.UpdateType);

                        if (bytesWritten > 0)
                        {
                            Dispatcher.BeginInvoke((Action)delegate()
                            {
                            this.UpdatingMessage.Text = string.Format(TELREVIO.Core.Strings.msgfirmwareUpdateCompleted, bytesWritten);
                            this.ProgressBar.Value = 100;
                            // A wait cursor is set for the backup copies that follow; the finally
                            // block resets it.
                            Mouse.OverrideCursor = Cursors.Wait;
                            }, null);

                            // Each part selected by the flags is copied to backup separately, the
                            // system image and then the logo.
                            if (sendfirmwareUpdate)
                            {
                                Serial.Instance.CopySystemAndLogoToBackup(0, 500, 0x01);
                            }
                            if (sendlogoUpdate)
                            {
                                Serial.Instance.CopySystemAndLogoToBackup(0, 500, 0x02);
                            }
                        }
                        else
                        {
                            Dispatcher.BeginInvoke((Action)delegate()
                            {
                            this.UpdatingMessage.Text = string.Empty;
                            }, null);
                        }
                    }
                    else
                    {
                        Dispatcher.BeginInvoke((Action)delegate()
                        {
                        this.UpdatingMessage.Text = string.Format(TELREVIO.Core.Strings.errCannotConnectToBootloader, sPort);
                        }, null);
                    }
                }
                catch (TELREVIO.Entities.FirmwareException ex)
                {
                    Dispatcher.BeginInvoke((Action)delegate()
                    {
                    Mouse.OverrideCursor = null;
                   this.UpdatingMessage.Text = ex.Message;
                    }, null);
                }
                catch (Exception ex)
                {
                    Dispatcher.BeginInvoke((Action)delegate()
                    {
                    Mouse.OverrideCursor = null;
                    this.UpdatingMessage.Text = ex.Message;
                    }, null);
                }
                finally
                {
                    // Whatever the outcome, the start button is shown again and the cursor
                    // override is removed.
                    Dispatcher.BeginInvoke((Action)delegate()
                    {
                    this.btnStart.Visibility = Visibility.Visible;
                    Mouse.OverrideCursor = null;
                    }, null);
                }
            }));
            Worker.Start();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // A running update is stopped and the serial port closed before the window closes.
            if (Worker != null)
            {
                Worker.Abort();
                Serial.Instance.Close();
            }
            this.Close();
        }


        private void updateProgress(long partial, long total, string customProgessMessage)
        {
            Dispatcher.BeginInvoke((Action)delegate()
            {
                    // partial is used directly as the bar value, capped at 100, so 140 shows as
                    // 100; total is not used.
                    this.ProgressBar.Value = partial < 100 ? partial : 100;
                    this.UpdatingMessage.Text = customProgessMessage;
            }, null);
        }

        private void BrowseFirmware_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Multiselect = false;
                openFile.Filter = TELREVIO.Core.Strings.msgSystemImageFilter;
                openFile.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // Value is read from the dialog's nullable result and is true only when a file was
                // chosen.
                if (openFile.ShowDialog().Value)
                {
                    // The path is stored in Context and also copied into the text box, so the two
                    // show the same value.
                    Context.CustomFirmwarePath = openFile.FileName;
                    this.txtCustomFirmwarePath.Text = Context.CustomFirmwarePath;
                }
            }
            catch
            {
                MessageBox.Show(TELREVIO.Core.Strings.msgErrorInRenderingFrames, TELREVIO.Core.Strings.error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region ProgressUpdate
        private void _systemUpdateProgress(long partial, long total)
        {
            string msg = String.Empty;

            // The message shown with each progress step depends on the chosen update type; any
            // other type leaves it empty.
            if (Context.UpdateType == UpdateType.System)
            {
                msg = TELREVIO.Core.Strings.msgUpdatingFirmware;
            }
            else if (Context.UpdateType == UpdateType.Logo)
            {
                msg = TELREVIO.Core.Strings.msgUpdatingLogo;
            }
            else if (Context.UpdateType == UpdateType.Backup)
            {
                msg = TELREVIO.Core.Strings.msgUpdatingAll;
            }
            
            updateProgress(partial, total, msg);
        }

        #endregion
    }
}
