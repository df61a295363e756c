/*
 * Toolbar that sends its button clicks to the application's MainWindow for file and view commands
 * and to the assigned Project for playlist hardware transfer and preview toggling. The window is
 * captured and set as DataContext in the constructor. The playlist and preview handlers need
 * Project to be assigned first.
 */
using PelneTia.Models;
using System.Windows;
using System.Windows.Controls;

namespace PelneTia
{
    /// <summary>
    /// Interaction logic for MainToolBarControl.xaml
    /// </summary>
    public partial class MainToolBarControl : UserControl
    {
        private Project project;
        public Project Project
        {
            get { return project; }
            set { 
                project = value;
                this.LoadProject();
            }
        }
          
        private MainWindow window;

        public string CurrentWindow { get; set; }

        public MainToolBarControl()
        {
            InitializeComponent();

            // Assumes the application's main window already exists and is a MainWindow; otherwise
            // the cast throws while the toolbar is being built.
            window = (MainWindow)Application.Current.MainWindow;
            this.DataContext = window;
        }

        void showPlaylistEditorButton_Click(object sender, RoutedEventArgs e)
        {
            window.ShowPlaylistEditor();
        }
        void showImageEditorButton_Click(object sender, RoutedEventArgs e)
        {
            window.ShowImageEditor();
        }

        private void LoadProject()
        {
        }
 

   

        private void newFileButton_Click(object sender, RoutedEventArgs e)
        {
            window.NewFile();
        }

        private void openFileButton_Click(object sender, RoutedEventArgs e)
        {
            window.OpenFile();
        }

        private void saveProjectButton_Click(object sender, RoutedEventArgs e)
        {
            window.SaveFile();
        }

        private void ReadPlaylistFromHardware(object sender, RoutedEventArgs e)
        {
            this.Project.PlaylistEditor.ReadPlaylist();
        }

        private void WritePlaylistToHardware(object sender, RoutedEventArgs e)
        {
            this.Project.PlaylistEditor.WritePlaylist();
        }

        private void GeneratePreview(object sender, RoutedEventArgs e)
        {
            // Each click inverts the flag, so two clicks bring it back to its earlier value.
            this.Project.GeneratePreview = !this.Project.GeneratePreview;
        }


    }
}
