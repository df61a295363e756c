/*
 * Lets the user pick which drawing tool the project editor's canvas uses, and is hidden rather
 * than destroyed so the same instance can be shown again. Each shape button's Tag names a ToolType
 * member; clicking it arms that tool on the canvas and hides the window. Cancelling hides the
 * window and puts the canvas back to the pointer tool. Project must be set before any button is
 * clicked.
 */
using System;
using PelneTia.Models;
using System.Windows;
using System.Windows.Controls;
using DrawToolsLib;
using System.ComponentModel;

namespace PelneTia.Controls.Editor
{
    /// <summary>
    /// Interaction logic for VectorShapeSelectorWindow.xaml
    /// </summary>
    public partial class VectorShapeSelectorWindow : Window
    {
        private Project project;

        public Project Project
        {
            get { return project; }
            set { project = value; }
        }





        public VectorShapeSelectorWindow()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            // Resetting to Pointer after hiding means cancelling leaves no drawing tool armed.
            project.Editor.DrawingCanvas.Tool=ToolType.Pointer;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling the close and only hiding keeps this instance and its Project alive for
            // the next time it is shown.
            e.Cancel = true;
            this.Visibility=Visibility.Hidden;
        }

        

        internal void SetLocation(Window window)
        {
            // Offsets are from the given window's top-left corner: a window at Left 100, Top 50
            // places this one at Left 140, Top 250.
            double xOffset = 40;
            double yOffset = 200;
            this.Left=window.Left+ xOffset;
            this.Top=window.Top+ yOffset;
        }

        private void DrawShape_Click(object sender, RoutedEventArgs e)
        {
            // The Tag text must match a ToolType member name exactly, or Enum.Parse throws.
            this.Project.Editor.DrawingCanvas.Tool = (ToolType) Enum.Parse(typeof(ToolType), ((Button) sender).Tag.ToString());
            Hide();
        }
    }
}
