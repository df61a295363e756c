/*
 * Sets up the application at startup: it installs a handler that reports otherwise unhandled
 * UI-thread exceptions in a message box, applies the culture stored in settings, limits the color
 * picker to eight colors, unpacks the stored threshold color into three byte fields and starts an
 * update check.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Threading;
using System.ComponentModel;
using System.Security.Permissions;
using TELREVIO.Core;
using TELREVIO.Core.Utils;
using DrawToolsLib.ColorManager;
using System.Runtime.ExceptionServices;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PelneTia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public const String APP_NAME = "TelvaLia Designer";

        public const String CURRENT_VERSION = "1.0";

        /// <summary>
        /// Filled once in OnStartup from the packed ThresholdRender3BitColor setting.
        /// </summary>
        public byte ThresholdRender3BitColorR;
        public byte ThresholdRender3BitColorG;
        public byte ThresholdRender3BitColorB;


        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
        protected override void OnStartup(StartupEventArgs e)
        {
            this.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

            Int32 cultureId;

            // Concatenating with an empty string turns a null setting into an empty string, so
            // TryParse fails and the default is used.
            String culture = "" + PelneTia.Properties.Settings.Default.Culture;
            if (!Int32.TryParse(culture, out cultureId))
                cultureId = 1033;
            // Only these three culture identifiers are accepted; any other parsed number falls
            // back to 1033.
            if (cultureId != 1033 && cultureId != 1031 && cultureId != 1036)
                cultureId = 1033;

            CultureInfo cultureInfo = new CultureInfo(cultureId);

            // Applies only to the startup thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
  		  
            // 16 colors is too much
            ColorPickerAvaiableColors.SetEightColors(true);

			// The setting holds red, green and blue in successive bytes; the cast keeps the low 8
			// bits, so 0x123456 gives R 0x12, G 0x34 and B 0x56.
			ThresholdRender3BitColorR = (byte) (PelneTia.Properties.Settings.Default.ThresholdRender3BitColor >> 16);
            ThresholdRender3BitColorG = (byte)(PelneTia.Properties.Settings.Default.ThresholdRender3BitColor >> 8);
            ThresholdRender3BitColorB = (byte)PelneTia.Properties.Settings.Default.ThresholdRender3BitColor;

            // The address is assigned before the update check is started.
            UpdateChecker.UpdateAddress = PelneTia.Properties.Settings.Default.UpdateAddress;
            UpdateChecker.CheckForUpdateAsync();
        }

        public static void SetControlEnabled(Control control, bool enabled)
        {
            control.IsEnabled = enabled;
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception != null)
            {
                MessageBox.Show(e.Exception.Message, Strings.error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Marking the exception handled keeps the application running after the message.
            e.Handled = true;
        }
    }
}
