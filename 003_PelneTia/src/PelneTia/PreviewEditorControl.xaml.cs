/*
 * Shows a project by making it the data context of the control whenever Project is assigned.
 */
using PelneTia.Controls.ControlProperty;
using PelneTia.Models;
using System.Windows;
using System.Windows.Controls;

namespace PelneTia
{
    /// <summary>
    /// Interakční logika pre PreviewEditorControl.xaml
    /// </summary>
    public partial class PreviewEditorControl : UserControl
    {
        Project project;
        public Project Project
        {
            get { return project; }
            set
            {
                // Each assignment, null included, replaces the data context.
                project = value;
                LoadProject();
            }
        }

        ObservableCollectionExt<PictureFrame> frames;

        public PreviewEditorControl()
        {
            InitializeComponent();
        }

        private void LoadProject()
        {
            this.DataContext = Project;
        }
    }
}
