/*
 * Modal window that picks a device part number and a rotation for a project, used both when
 * creating a project and when editing its properties. The constructor fills the combo box from the
 * catalog, preselects the project's current part number and rotation, and then sets itself as
 * DataContext so the XAML binds to Rotation and PartNumber. Changing the selection copies the
 * chosen device's part number into PartNumber. OK writes both values back into the project's
 * settings, and the hardware button selects the device found on the serial link.
 */
using TELREVIO.Core;
using TELREVIO.Manager.Structure;
using System;
using System.Windows;

namespace PelneTia.Dialogs
{
    public partial class ProjectSettingsDialog : Window
    {
        /// <summary>
        /// Only BladeSizeType_SelectionChanged sets this, so it stays null until a Device item is
        /// selected; OK copies it into the settings as it is.
        /// </summary>
        public string PartNumber
        {
            get
            {
                return partNumber;
            }
            private set
            {
                partNumber = value;
            }
        }

        private PelneTia.Models.Project project;
        private string partNumber;
        private float rotation;
        /// <summary>
        /// The constructor fills this before DataContext is assigned, so bindings read the
        /// project's rotation when they first attach.
        /// </summary>
        public float Rotation
        {
            get
            {
                return rotation;
            }
            set
            {
                rotation = value;
                
            }
        }
        public ProjectSettingsDialog()
        {
        }
        /// <summary>
        /// project may be null for a new project: Rotation is then 0 and no item is preselected.
        /// </summary>
        public ProjectSettingsDialog(Models.Project project)
        {
            InitializeComponent();

            comboBoxBladeSize.ItemsSource = TELREVIO.Manager.Entities.Catalog.Instance.Devices;

            if (project != null)
            {
                TELREVIO.Manager.Entities.Catalog.GetDevice(project.Settings.PartNumber);
            }
            else
            {
                Rotation = 0;
            }

            if (project != null)
            {
                comboBoxBladeSize.SelectedValue = project.Settings.PartNumber;
                // This selects the index of the last item whose PartNumber matches, e.g. matches
                // at positions 1 and 4 give index 4; setting it fires
                // BladeSizeType_SelectionChanged, which fills PartNumber.
                int i = 0;
                foreach (TELREVIO.Manager.Entities.Device device in comboBoxBladeSize.Items)
                {
                    if (device.PartNumber == project.Settings.PartNumber)
                    {
                        comboBoxBladeSize.SelectedIndex = i;
                    }
                    i++;
                }
                // The int cast drops any fraction, so 12.7 becomes 12.
                Rotation = (int)project.Settings.Rotation;
            }

            DataContext = this;
            this.project = project;
        }
        /// <summary>
        /// Sets the title and OK caption for the mode, then shows the dialog modally; the result is
        /// true only after OK.
        /// </summary>
        public bool? ShowDialog(bool isNewProject)
        {
            Title = isNewProject ? TELREVIO.Core.Strings.newProject : TELREVIO.Core.Strings.projectProperties;
            buttonOk.Content = isNewProject ? TELREVIO.Core.Strings.create : TELREVIO.Core.Strings.OK;
            return base.ShowDialog();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // With no project nothing is written, and the caller reads PartNumber and Rotation
            // from the dialog.
            if (project != null && project.Settings != null)
            {
                project.Settings.Rotation = Rotation;
                project.Settings.PartNumber = PartNumber;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void GetFromHardware_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The using block disposes the device after the query, even when GetInfo throws.
                using (RS232Device device = new RS232Device(2000000u))
                {
                    DeviceInfo info = device.GetInfo();
                    // The catalog entry is found from the platform id reported by the device; any
                    // failure while opening, querying or looking up lands in the catch and leaves
                    // the selection as it was.
                    TELREVIO.Manager.Entities.Device connectedDevice = TELREVIO.Manager.Entities.Catalog.GetDevice(info.HWPlatformID);
                    
                    comboBoxBladeSize.SelectedValue = connectedDevice;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(TELREVIO.Core.Strings.errCommunication +
                    "\n------------------------------------------------------------------------\n" +
                    ex.Message +
                    "\n------------------------------------------------------------------------\n",
                    TELREVIO.Core.Strings.error,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void BladeSizeType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A cleared selection or a non-Device item leaves PartNumber at its previous value.
            System.Windows.Controls.ComboBox comboBox = sender as System.Windows.Controls.ComboBox;
            if (comboBox != null)
            {
                TELREVIO.Manager.Entities.Device device = comboBox.SelectedItem as TELREVIO.Manager.Entities.Device;
                if (device != null)
                    PartNumber = device.PartNumber;
            }
        }
    }
}
