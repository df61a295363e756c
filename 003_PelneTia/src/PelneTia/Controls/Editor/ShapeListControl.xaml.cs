using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using DrawToolsLib;
using PelneTia.Models;

namespace PelneTia.Controls.Editor
{
    /// <summary>
    /// Lists the shapes of the frame being edited. Choosing one selects it on the canvas and shows
    /// it in the property grid.
    /// </summary>
    public partial class ShapeListControl : UserControl
    {
        private Project project;
        private PelneTia.Models.Editor editor;
        private FrameCanvas frameCanvas;

        /// <summary>
        /// Setting the project shows the shapes of its active frame and follows its frame changes.
        /// </summary>
        public Project Project
        {
            get { return project; }
            set
            {
                project = value;
                LoadProject();
            }
        }

        public ShapeListControl()
        {
            InitializeComponent();
        }

        private void LoadProject()
        {
            if (editor != null)
                editor.FrameChange -= Editor_FrameChange;
            editor = Project != null ? Project.Editor : null;
            if (editor != null)
                editor.FrameChange += Editor_FrameChange;
            ShowShapesOfActualFrame();
        }

        private void Editor_FrameChange(object sender, EventArgs e)
        {
            ShowShapesOfActualFrame();
        }

        /// <summary>
        /// Follows the canvas of the active frame, which tells when shapes are added or removed.
        /// </summary>
        private void ShowShapesOfActualFrame()
        {
            if (frameCanvas != null)
                frameCanvas.PropertyChanged -= FrameCanvas_PropertyChanged;
            frameCanvas = editor != null && editor.ActualFrame != null ? editor.ActualFrame.Canvas : null;
            if (frameCanvas != null)
                frameCanvas.PropertyChanged += FrameCanvas_PropertyChanged;
            RefreshShapeList();
        }

        private void FrameCanvas_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GraphicsList")
                RefreshShapeList();
        }

        /// <summary>
        /// The items are taken anew each time, as the shape list itself tells no changes.
        /// </summary>
        private void RefreshShapeList()
        {
            shapeListBox.ItemsSource = frameCanvas != null && frameCanvas.GraphicsList != null
                ? frameCanvas.GraphicsList.Cast<GraphicsBase>().ToList()
                : null;
        }

        private void ShapeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GraphicsBase shape = shapeListBox.SelectedItem as GraphicsBase;
            if (shape == null || editor == null || editor.DrawingCanvas == null)
                return;

            editor.DrawingCanvas.UnselectAll();
            shape.IsSelected = true;
            editor.SetEditingObject(shape);
        }
    }
}
