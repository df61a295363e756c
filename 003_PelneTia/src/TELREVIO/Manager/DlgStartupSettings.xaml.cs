namespace TELREVIO.Manager
{
    using System;
    using System.Windows;
    using TELREVIO.Core;
    using TELREVIO.Manager.Structure;
    using TELREVIO.Manager.Utils;

    /// <summary>
    /// The startup settings of the blade (its 256-byte configuration block): read from the blade
    /// when the dialog opens, chosen from the DropDownItem lists, written back with Write. The
    /// dialog keeps the link to the blade open until it is disposed.
    /// </summary>
    public partial class DlgStartupSettings : Window, IDisposable
    {
        /// <summary>
        /// The configuration block takes the configuration bytes 0 to 255.
        /// </summary>
        const int CONFIG_SIZE = 256;

        private RS232Device device;
        private DeviceConfig config;

        public DlgStartupSettings()
        {
            this.InitializeComponent();
            this.cmbMinRPMForStartDisplay.ItemsSource = DropDownItem.GetMinRPMForStartDisplay();
            this.cmbLowBatteryVoltage.ItemsSource = DropDownItem.GetLowBatteryVoltage();
            this.cmbValTXPower.ItemsSource = DropDownItem.GetValTXPower();
            this.cmbIdleTimeOut.ItemsSource = DropDownItem.GetIdleTimeOut();
        }

        /// <summary>
        /// Reads the configuration from the blade. Without a blade the dialog tells so and closes.
        /// A block whose CRC does not match reads as the defaults (DeviceConfig.Decode).
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.device = new RS232Device(2000000u);
                byte[] data = new byte[CONFIG_SIZE];
                for (uint i = 0; i < CONFIG_SIZE; i++)
                {
                    data[i] = this.device.ReadConfigurationByte(i);
                }
                this.config = DeviceConfig.Decode(data);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Strings.errCommunication + "\n" + ex.Message, Strings.error, MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
                return;
            }

            // The lists hold uint values; a value of the blade that no list offers leaves its box
            // empty and is written back unchanged.
            this.cmbMinRPMForStartDisplay.SelectedValue = (uint)this.config.MinRPMForStartDisplay;
            this.cmbLowBatteryVoltage.SelectedValue = (uint)this.config.LowBatteryVoltage;
            this.cmbValTXPower.SelectedValue = (uint)this.config.ValTXPower;
            this.cmbIdleTimeOut.SelectedValue = (uint)this.config.IdleTimeOut;
            this.chkNonSyncDisableBattStatus.IsChecked = this.config.NonSyncDisableBattStatus;
            this.chkNonSyncEnableSilentMode.IsChecked = this.config.NonSyncEnableSilentMode;
            this.chkRestartPlaylistAtNewSync.IsChecked = this.config.RestartPlaylistAtNewSync;
            this.btnWrite.IsEnabled = true;
        }

        /// <summary>
        /// Writes the chosen values into the configuration block (DeviceConfig.Encode, with its
        /// CRC16), byte by byte, and closes the dialog.
        /// </summary>
        private void Write_Click(object sender, RoutedEventArgs e)
        {
            if (this.cmbMinRPMForStartDisplay.SelectedValue != null)
            {
                this.config.MinRPMForStartDisplay = (ushort)(uint)this.cmbMinRPMForStartDisplay.SelectedValue;
            }
            if (this.cmbLowBatteryVoltage.SelectedValue != null)
            {
                this.config.LowBatteryVoltage = (byte)(uint)this.cmbLowBatteryVoltage.SelectedValue;
            }
            if (this.cmbValTXPower.SelectedValue != null)
            {
                this.config.ValTXPower = (byte)(uint)this.cmbValTXPower.SelectedValue;
            }
            if (this.cmbIdleTimeOut.SelectedValue != null)
            {
                this.config.IdleTimeOut = (byte)(uint)this.cmbIdleTimeOut.SelectedValue;
            }
            this.config.NonSyncDisableBattStatus = this.chkNonSyncDisableBattStatus.IsChecked == true;
            this.config.NonSyncEnableSilentMode = this.chkNonSyncEnableSilentMode.IsChecked == true;
            this.config.RestartPlaylistAtNewSync = this.chkRestartPlaylistAtNewSync.IsChecked == true;

            try
            {
                byte[] data = DeviceConfig.Encode(this.config);
                for (uint i = 0; i < CONFIG_SIZE; i++)
                {
                    this.device.WriteConfigurationByte(i, data[i]);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Strings.errCommunication + "\n" + ex.Message, Strings.error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            this.Close();
        }

        /// <summary>
        /// Closes the link to the blade.
        /// </summary>
        public void Dispose()
        {
            if (this.device != null)
            {
                this.device.Dispose();
                this.device = null;
            }
        }
    }
}
