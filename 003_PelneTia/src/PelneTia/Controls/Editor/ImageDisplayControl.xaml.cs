using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DrawToolsLib;
using PelneTia.Models;
using Point = System.Windows.Point;
using Image = System.Windows.Controls.Image;
using System.Windows.Automation;
using System.Windows.Automation.Provider;

namespace PelneTia.Controls.Editor
{
    /// <summary>
    /// Interaction logic for ImageDisplayControl.xaml
    /// </summary>
    public partial class ImageDisplayControl
    {
        /// <summary>
        /// Última posición del centro del scroll de la vista
        /// </summary>
        private Point? lastCenterPositionOnTarget;

        /// <summary>
        /// Última posición del ratón en la vista
        /// </summary>
        private Point? lastMousePositionOnTarget;

        /// <summary>
        /// Último punto de arrastre
        /// </summary>
        private Point? lastDragPoint; 
        private Point startPoint;
        private Rectangle rect;

        private PropertyChangedEventHandler handler;

        private Project project;
        private Point pointClicked;
        private Point prevPosition;
        private Point currentPoint;

        /// <summary>
        /// Proyecto asociado al control, el setter cambia el proyecto mostrado en el control
        /// </summary>
        public Project Project
        {
            get { return project; }
            set
            {
                project = value;
                // Setting the project immediately subscribes to its editor events and binds the
                // canvas; the value must not be null.
                LoadProject();
            }
        }

        /// <summary>
        /// Constructor del control
        /// </summary>
        public ImageDisplayControl()
        {
            InitializeComponent();

            // Suscribe eventos para el scroll ViewBox
            canvasScrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
            // Any left-button release inside the scroll viewer resets the cursor, releases mouse
            // capture and clears the drag point.
            canvasScrollViewer.PreviewMouseLeftButtonUp += OnScrollViewerMouseLeftButtonUp;
            canvasScrollViewer.PreviewMouseWheel += OnPreviewMouseWheel;

            // Asigna los eventos de pintura para la forma transparente que queda por encima
            ImagesUp.MouseUp += canvas.DrawingCanvas_MouseUp;
            ImagesUp.MouseMove += canvas.DrawingCanvas_MouseMove;
            ImagesUp.MouseDown += canvas.DrawingCanvas_MouseDown;

        }

        /// <summary>
        /// Carga el proyecto en el control
        /// </summary>
        private void LoadProject()
        {
            // Asigna el contexto
            DataContext = Project;

            // Se suscribe al evento de cambio de imagen en el frame actual
            handler = ActualFrame_PropertyChanged;

            // Asigna el canvas al editor del proyecto. El proyecto acutal pasa a ser este
            Project.Editor.ImageDisplayCanvas = canvas;
            // Se suscribe a los dos eventos del editor para asignar y desvincular el canvas en los frames
            Project.Editor.BeforeFrameChange += BeforeFrameChange;
            // These subscriptions are never removed here, so assigning a new Project leaves the
            // handlers on the previous editor as well.
            Project.Editor.FrameChange += FrameCanvasChange;
            // Suscribe al evento de cambio de imagen.
            Project.Editor.ActualFrame.PropertyChanged += handler;
            // The shapes take the zoom of the editor, now and whenever it changes.
            canvas.ActualScale = Project.Editor.ZoomIndex;
            Project.Editor.PropertyChanged += Editor_PropertyChanged;

            // This immediately loads the shapes of the frame that is current at load time.
            FrameCanvasChange();
        }

        /// <summary>
        /// Recibe un evento de cambio del frame actual
        /// Si el canvas transparente estaba activo desactiva las pinturas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActualFrame_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Switching between the bit layer and the vector layer clears the vector selection so
            // that no shape stays selected while painting.
            if (e.PropertyName == "IsActiveBitLayer") canvas.UnselectAll();
        }

        /// <summary>
        /// Zoom del editor: el canvas escala sus formas con él
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Editor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ZoomIndex") canvas.ActualScale = Project.Editor.ZoomIndex;
        }

        /// <summary>
        /// Añade o elimina el cambio de propiedad del frame
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrameCanvasChange(object sender, EventArgs e)
        {
            // The frames shown before stop reporting to this control.
            foreach (PictureFrame frame in Project.Editor.Frames)
                frame.PropertyChanged -= handler;
            if (Project.Editor.ActualFrame != null)
            {
                // Salta un cambio de frame, eliminamos y creamos el evento para no duplicarlo al poner solo add
                Project.Editor.ActualFrame.PropertyChanged -= handler;
                Project.Editor.ActualFrame.PropertyChanged += handler;
            }

            FrameCanvasChange();
        }

        /// <summary>
        /// Evento de antes del cambio de frame, desvincula los objetos del canvas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BeforeFrameChange(object sender, EventArgs e)
        {
            BeforeFrameChange();
        }

        /// <summary>
        /// Ejecuta la copia de objetos seleccionados del canvas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CopyShape_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.canvas.CopySelectedShapes();
        }

        /// <summary>
        /// Ejecuta la pega de objetos en el canvas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PasteShape_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.canvas.PasteShapes();
        }

        /// <summary>
        /// Ejecuta la eliminación de los objetos seleccionados en el canvas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteShape_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.canvas.DeleteSelectedShapes();
        }

        /// <summary>
        /// Deshace el último cambio en el canvas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The Can* checks make these commands no-ops when the history is empty.
            if (canvas.CanUndo)
            {
                canvas.Undo();
            }
        }

        /// <summary>
        /// Rehace el último cambio en el canvas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (canvas.CanRedo)
            {
                canvas.Redo();
            }
        }

        /// <summary>
        /// Desvincula el canvas de los objetos dibujados    
        /// </summary>
        private void BeforeFrameChange()
        {
            canvas.BeforeFrameChange();
        }

        /// <summary>
        /// Cambia los objetos del frame
        /// O asigna los objetos actuales si es el primero
        /// </summary>
        private void FrameCanvasChange()
        {
            // With no current frame, the editor's DrawingCanvas is reset to null, and Draw later
            // dereferences it.
            if (Project.Editor.ActualFrame == null)
            {
                Project.Editor.DrawingCanvas = null;
                return;
            }

            // The frame's graphics list is created lazily against this canvas the first time the
            // frame is shown.
            if (Project.Editor.ActualFrame.Canvas.GraphicsList == null)
                Project.Editor.ActualFrame.Canvas.SetGraphicsList(this.canvas);

            if (Project.Editor.DrawingCanvas == null)
                Project.Editor.DrawingCanvas = this.canvas;

            var c = Project.Editor.ActualFrame.BitLayer;
            // The frame's id and graphics counter are passed along with its shapes so the canvas
            // continues numbering from that frame's count.
            this.canvas.ChangeShapes(project.Editor.ActualFrame.Canvas.GraphicsList, project.Editor.ActualFrame.Id, project.Editor.ActualFrame.GraphicsCounter);
        }     

        /// <summary>
        /// [UNUSED] captura la posición del ratón
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(canvas);
            rect = new Rectangle
            {
                Stroke = Brushes.Blue,
                StrokeThickness = 3
            };
            Canvas.SetLeft(rect, startPoint.X);
            Canvas.SetTop(rect, startPoint.Y);
            canvas.Children.Add(rect);
        }

        /// <summary>
        /// [UNUSED] Redibuja el rectangulo según el movimiento del ratón
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            if (rect == null) return;

            var pos = e.GetPosition(canvas);

            var x = Math.Min(pos.X, startPoint.X);
            var y = Math.Min(pos.Y, startPoint.Y);

            var w = Math.Max(pos.X, startPoint.X) - x;
            var h = Math.Max(pos.Y, startPoint.Y) - y;

            rect.Width = w;
            rect.Height = h;

            Canvas.SetLeft(rect, x);
            Canvas.SetTop(rect, y);
        }

        /// <summary>
        /// [UNUSED] Reestablece el rectangulo
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            rect = null;

            DisplayUpdate();
        }

        /// <summary>
        /// Redibuja el canvas cuando este pierde el foco
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canvas_LostFocus(object sender, RoutedEventArgs e)
        {
            canvas.RefreshCanvas();
        }

        /// <summary>
        /// Reconstruye la miniatura del frame de manera asincrona
        /// </summary>
        private void DisplayUpdate()
        {
            // This checks only Project and assumes that ActualFrame is not null.
            if (Project != null) Project.Editor.ActualFrame.RefreshThumbnail();
        }

        /// <summary>
        /// Click en el botón +
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Editor != null)
            {
                Project.Editor.ZoomIn();
                ZoomChanged();
            }
        }

        /// <summary>
        /// Click en el botón -
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Editor != null)
            {
                Project.Editor.ZoomOut();
                ZoomChanged();
            }
        }

        /// <summary>
        /// Zoom aplicado del canvas
        /// </summary>
        private void ZoomChanged()
        {
            // The viewport centre is saved after asking the editor to zoom, but before the layout
            // updates, so the scroll handler can still compare it with the centre once the new
            // extent applies.
            var centerOfViewport = new Point(canvasScrollViewer.ViewportWidth / 2, canvasScrollViewer.ViewportHeight / 2);
            lastCenterPositionOnTarget = canvasScrollViewer.TranslatePoint(centerOfViewport, background);
        }

        /// <summary>
        /// Control del zoom con la rueda del ratón
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The position is captured in canvas coordinates before zooming so that
            // OnScrollViewerScrollChanged can bring this same point back under the cursor once the
            // extent changes.
            lastMousePositionOnTarget = Mouse.GetPosition(background);

            // A delta of zero causes no zoom.
            if (e.Delta > 0) Project.Editor.ZoomIn();
            if (e.Delta < 0) Project.Editor.ZoomOut();

            // Marking the event handled keeps the ScrollViewer from also scrolling on the wheel.
            e.Handled = true;
        }

        /// <summary>
        /// Detecta que se a soltado el botón izquierdo del ratón en el scrollViewer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnScrollViewerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            canvasScrollViewer.Cursor = Cursors.Arrow;
            canvasScrollViewer.ReleaseMouseCapture();
            lastDragPoint = null;
        }

        /// <summary>
        /// Cambio del scroll de la vista del canvas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only a change of extent, meaning a zoom that has already been applied to the layout,
            // re-anchors the view; plain scrolling leaves the offsets untouched.
            if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
            {
                Point? targetBefore = null;
                Point? targetNow = null;

                // The mouse anchor from a wheel zoom takes priority over the viewport centre saved
                // by the buttons. It is consumed once and then cleared, so a later extent change
                // without a new wheel event falls back to the centre.
                if (!lastMousePositionOnTarget.HasValue)
                {
                    if (lastCenterPositionOnTarget.HasValue)
                    {
                        var centerOfViewport = new Point(canvasScrollViewer.ViewportWidth / 2, canvasScrollViewer.ViewportHeight / 2);
                        Point centerOfTargetNow =
                              canvasScrollViewer.TranslatePoint(centerOfViewport, background);

                        targetBefore = lastCenterPositionOnTarget;
                        targetNow = centerOfTargetNow;
                    }
                }
                else
                {
                    targetBefore = lastMousePositionOnTarget;
                    targetNow = Mouse.GetPosition(background);

                    lastMousePositionOnTarget = null;
                }

                if (targetBefore.HasValue)
                {
                    // Extent is measured in scaled pixels while the offsets from TranslatePoint
                    // are in canvas units, so the shift is scaled by extent/size. Example: extent
                    // 1600 over a width of 800 gives 2, so a 10-unit drift moves the scroll by 20.
                    var multiplicatorW = e.ExtentWidth / background.Width;
                    var multiplicatorH = e.ExtentHeight / background.Height;

                    // The difference between the same logical point before and after the zoom is
                    // how far the content has drifted under the anchor; subtracting it from the
                    // offset keeps that point fixed on screen.
                    var x = targetNow.Value.X - targetBefore.Value.X;
                    var y = targetNow.Value.Y - targetBefore.Value.Y;

                    var left = canvasScrollViewer.HorizontalOffset - x * multiplicatorW;
                    var top = canvasScrollViewer.VerticalOffset - y * multiplicatorH;

                    // If the background has no explicit Width or Height, the ratio is NaN and no
                    // scroll is applied.
                    if (double.IsNaN(left) || double.IsNaN(top))
                        return;

                    canvasScrollViewer.ScrollToHorizontalOffset(left);
                    canvasScrollViewer.ScrollToVerticalOffset(top);
                }
            }
        }

        /// <summary>
        /// Dibuja en el canvas al mover el ratón
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bitImage_MouseMove(object sender, MouseEventArgs e)
        {
            Draw(e);
        }

        /// <summary>
        /// Dibuja un punto en el canvas al hacer clic
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BitImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Draw(e);
        }

        /// <summary>
        /// Entra en el canvas transparente
        /// Copia el estilo del cursor del magic shape para que quede fluido
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImagesUp_MouseEnter(object sender, MouseEventArgs e)
        {
            // The canvas cursor is copied on enter so that the pointer does not change when it
            // crosses onto the transparent layer.
            ImagesUp.Cursor = canvas.Cursor;
        }

        /// <summary>
        /// Dependiendo de la herramienta seleccionada lanza un tipo de dibujado u otro
        /// </summary>
        /// <param name="e"></param>
        private void Draw(MouseEventArgs e)
        {
            // Painting happens only while the left button is held and the bit layer is active;
            // vector tools are handled by the DrawingCanvas itself.
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed && Project.Editor.ActualFrame.IsActiveBitLayer)
            {
                // Coordinates come from BitImage even when the event arrives from BitImageUp; this
                // assumes both images share the same placement.
                var positionMouse = e.GetPosition(BitImage);
                switch (project.Editor.DrawingCanvas.Tool)
                {
                    case ToolType.Pencil:
                        BitImage.Cursor = Cursors.Cross;
                        // The pencil draws only while the pointer is directly over one of the
                        // bitmaps, whereas the eraser and circle tools draw wherever the event
                        // arrives.
                        if ((BitImage.IsMouseDirectlyOver || BitImageUp.IsMouseDirectlyOver))
                        {
                            var prop = project.Editor.DrawingCanvas.PencilProperties;
                            Project.Editor.ActualFrame.DrawPoint(positionMouse,
                                Convert.ToInt32(prop.LineWidth),
                                prop.ObjectColor);                  
                        }
                        break;

                    case ToolType.Eraser:
                        BitImage.Cursor = Cursors.Cross;
                        Project.Editor.ActualFrame.ErasePoint(positionMouse,
                            Convert.ToInt32(project.Editor.DrawingCanvas.EraseProperties.LineWidth));
                        break;

                    case ToolType.CenterCircle:
                        BitImage.Cursor = Cursors.Cross;
                        var circulo = project.Editor.DrawingCanvas.CenterCircleProperties;
                        Project.Editor.ActualFrame.DrawCenterCircle(positionMouse,
                            (int) circulo.LineWidth, circulo.ObjectColor);                        
                        break;
                    case ToolType.LineCircle:
                        BitImage.Cursor = Cursors.Cross;
                        var linea = project.Editor.DrawingCanvas.LineCircleProperties;
                        Project.Editor.ActualFrame.DrawLineCircle(positionMouse,
                            (int)linea.LineWidth, linea.ObjectColor);
                        break;
                }
            }
        }
    }
}
