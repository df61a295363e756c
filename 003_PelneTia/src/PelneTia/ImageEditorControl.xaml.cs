/*
 * Hosts the image editor's docking layout and connects one Project to the editor's child panels.
 * Assigning Project calls LoadProject, which makes the editor visible, sets the data contexts and
 * hands the project to every toolbar and panel. It also registers delegates on Project.Editor, so
 * the editor model can refresh the property grid and ask this control to save or restore the dock
 * layout. That layout is kept in Project.EditorLayoutFileName. It is reloaded when the docking
 * manager finishes loading and whenever the editor calls the restore delegate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

using PelneTia.Models;
using Microsoft.Win32;
using System.ComponentModel;
using System.IO;
using DrawToolsLib;
using AvalonDock;
using Xceed.Wpf.Toolkit.PropertyGrid;
using System.Drawing;
using System.Windows.Threading;
using System.Windows.Interop;

namespace PelneTia
{
    /// <summary>
    /// Interaction logic for ImageEditorControl.xaml
    /// </summary>
    public partial class ImageEditorControl : UserControl
    {
        private Project project;
        public Project Project
        {
            get { return project; }
            set
            {
                project = value;
                // Every assignment rewires the whole editor, so the value must be non-null and
                // have an Editor, or LoadProject fails on its first use of them.
                LoadProject();
            }
        }

        public ImageEditorControl()
        {
            InitializeComponent();
            // While a saved layout is being restored, this handler gives the docking manager a new
            // placeholder DockableContent for each content the callback asks for.
            this.dockManager.DeserializationCallback += new DockingManager.DeserializationCallbackHandler((object s, DeserializationCallbackEventArgs e) =>
            {
                DockableContent newContent = new DockableContent
                {
                    Name = "mynewContent",
                    Title = "New Dock Content!"
                };

                e.Content = newContent;
            });

        }
        private void DockingManager_Loaded(object sender, RoutedEventArgs e)
        {     
            // Uses Project, so a project must be assigned before the docking manager raises
            // Loaded.
            RestoreLayout();
        }

        private void LoadProject()
        {
            showEditor();
            this.busyIndicator.DataContext = this.Project;
            this.propertyGrid.DataContext = this.Project.Editor;
            this.ShapesDockableContent.DataContext = this.Project.Editor;

            this.MainToolBarControl.Project = project;
            this.ImageToolBarControl.Project = project;
            this.ImageDisplayControl.Project = project;
            this.ImageListControl.Project = project;
            this.PreviewEditorControl.Project = project;
            this.ShapesEditorControl.Project = project;
   
            // The editor model calls these three delegates back into this control; each new
            // assignment replaces the previous project's hooks.
            this.Project.Editor.PropertyChangeHandlerDelegate = new DrawingCanvas.PropertyChangeHandler(RefreshPropertyGridView);
            this.Project.Editor.SaveLayoutDelegate = new Models.Editor.SaveEditorLayout(SaveLayout);
            this.Project.Editor.LoadLayoutDelegate = new Models.Editor.LoadEditorLayout(RestoreLayout);

        }

        private void showEditor()
        {
            this.ImageEditorDockPanel.Visibility = Visibility.Visible; 
        }

        public void RefreshPropertyGridView()
        {
            this.propertyGrid.Update();
            this.ShapesEditorControl.UpdateLayout();
        }


        private void RestoreLayout()
        {

            // With no saved layout file, the current docking arrangement is left as it is.
            if (File.Exists(Project.EditorLayoutFileName))
            {
                dockManager.RestoreLayout(Project.EditorLayoutFileName);
                return;
            }
        }
        public void SaveLayout()
        {
            dockManager.SaveLayout(Project.EditorLayoutFileName);
        }

        private void propertyGrid_PreparePropertyItem(object sender, PropertyItemEventArgs e)
        {

            // Only while the rectangle tool is active, the "Outline line color" row is collapsed
            // to zero height; all other rows, and all rows under other tools, are left unchanged.
            if (Project.Editor.DrawingCanvas.Tool == ToolType.Rectangle)
            {
                if (e.PropertyItem.DisplayName == "Outline line color")
                {
                    if (e.Item is PropertyItem)
                    {
                        PropertyItem item = e.Item as PropertyItem;

                        item.Height = 0;
                        return;
                    }
                }
            }
        }

        private void DockableContent_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Moves keyboard focus to the property grid as soon as the pointer enters the docked
            // panel.
            propertyGrid.Focus();
        }

        private void EscapeClick_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Escape stops the bitmap operation in progress and clears the status message.
            this.Project.Editor.CancelBitmapOperation();
            PelneTia.MessageManager.Instance.SetMessage("");
        }

    }
}
