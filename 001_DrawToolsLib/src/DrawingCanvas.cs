using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DrawToolsLib.ImageManagment;
using PelneTia.Models;

namespace DrawToolsLib
{
    /// <summary>
    /// The drawing surface of the image editor. Its shapes (GraphicsList) are DrawingVisuals drawn
    /// above the canvas's own Children; the list belongs to the frame shown (ChangeShapes). The
    /// active tool gets the mouse events, and every change that can be undone goes through the
    /// history of this canvas.
    /// </summary>
    public class DrawingCanvas : Canvas
    {
        #region Delegates

        /// <summary>
        /// The content of the canvas changed (e.g. to refresh the frame's thumbnail).
        /// </summary>
        public delegate void CanvasChangenHandler();

        /// <summary>
        /// Puts a command into the history of the canvas.
        /// </summary>
        public delegate void AddToHistory(CommandBase command);

        /// <summary>
        /// The property grid must show the new values of the object it edits.
        /// </summary>
        public delegate void PropertyChangeHandler();

        /// <summary>
        /// Renders the selected shape.
        /// </summary>
        public delegate void RenderSelectedShape();

        /// <summary>
        /// Shapes were added to or removed from the list of shapes.
        /// </summary>
        public delegate void GraphicsListChange();

        /// <summary>
        /// The object the property grid must edit: a shape, a bit-tool property holder, or null.
        /// </summary>
        public delegate void EditObject(object editingObject);

        #endregion

        #region Variables

        private VisualCollection graphicsList;

        // One tool object for each tool type; none on a thumbnail canvas.
        private Dictionary<ToolType, Tool> tools;
        private ToolType tool;
        private Tool activeTool;

        private Color defaultColor;
        private double actualScale;

        // Undo history: commands up to nextUndo can be undone, the ones after it redone.
        private List<CommandBase> historyList;
        private int nextUndo;

        // Shapes kept by CopySelectedShapes for PasteShapes.
        private List<PropertiesGraphicsBase> copiedShapes;

        // Id of the frame whose shapes are shown.
        private long frameId;

        #endregion

        #region Constructors

        /// <summary>
        /// The canvas of the image editor.
        /// </summary>
        public DrawingCanvas()
            : this(false)
        {
        }

        /// <summary>
        /// With isThumbnail the canvas only holds shapes to be rendered off screen: it gets no
        /// tools, no property holders and no mouse handling.
        /// </summary>
        public DrawingCanvas(bool isThumbnail)
        {
            graphicsList = new VisualCollection(this);
            historyList = new List<CommandBase>();
            nextUndo = -1;
            actualScale = 1.0;
            defaultColor = Colors.White;
            FillColor = Colors.Transparent;
            ShapeCounter = new GraphicsCounter();

            if (isThumbnail)
            {
                return;
            }

            // The width of each holder starts at 1, the default line width of the shapes.
            PencilProperties = new GraphicsPencil();
            PencilProperties.ObjectColor = defaultColor;
            PencilProperties.LineWidth = 1;
            EraseProperties = new GraphicsErase();
            EraseProperties.LineWidth = 1;
            LineCircleProperties = new GraphicsLineCircle();
            LineCircleProperties.ObjectColor = defaultColor;
            LineCircleProperties.LineWidth = 1;
            CenterCircleProperties = new GraphicsCenterCircle();
            CenterCircleProperties.ObjectColor = defaultColor;
            CenterCircleProperties.LineWidth = 1;

            tools = new Dictionary<ToolType, Tool>();
            tools.Add(ToolType.Pointer, new ToolPointer());
            tools.Add(ToolType.Rectangle, new ToolRectangle());
            tools.Add(ToolType.Ellipse, new ToolEllipse());
            tools.Add(ToolType.Star, new ToolStar());
            tools.Add(ToolType.FreeForm, new ToolFreeForm());
            tools.Add(ToolType.Line, new ToolLine());
            tools.Add(ToolType.PolyLine, new ToolPolyLine());
            tools.Add(ToolType.Text, new ToolText());
            tools.Add(ToolType.Picture, new ToolPicture());
            tools.Add(ToolType.Pencil, new ToolPencil());
            tools.Add(ToolType.Erase, new ToolErase());
            tools.Add(ToolType.LineCircle, new ToolLineCircle());
            // The two circle bit tools are painted by the program; on the canvas they act alike.
            tools.Add(ToolType.CenterCircle, new ToolLineCircle());
            Tool = ToolType.Pointer;

            // Keyboard commands (copy, paste, delete, undo) reach the editor through the focused
            // canvas.
            Focusable = true;

            // While a tool holds the mouse capture, the events come to the canvas itself;
            // otherwise the editor hands them over from the layer above it.
            MouseDown += DrawingCanvas_MouseDown;
            MouseMove += DrawingCanvas_MouseMove;
            MouseUp += DrawingCanvas_MouseUp;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The shapes on the canvas. Setting it shows the given shapes instead of the former ones.
        /// </summary>
        public VisualCollection GraphicsList
        {
            get { return graphicsList; }
            set
            {
                UnlinkShapes(graphicsList);
                graphicsList = value;
                LinkShapes(graphicsList);
            }
        }

        /// <summary>
        /// Number of shapes.
        /// </summary>
        public int Count
        {
            get { return graphicsList.Count; }
        }

        /// <summary>
        /// The shape at the given index of GraphicsList.
        /// </summary>
        public GraphicsBase this[int index]
        {
            get { return (GraphicsBase)graphicsList[index]; }
        }

        /// <summary>
        /// The selected shapes, in the order of GraphicsList.
        /// </summary>
        public IEnumerable<GraphicsBase> Selection
        {
            get
            {
                foreach (GraphicsBase shape in graphicsList)
                {
                    if (shape.IsSelected)
                    {
                        yield return shape;
                    }
                }
            }
        }

        /// <summary>
        /// The active tool. Setting it switches the tool object and its cursor, and shows the
        /// tool's properties (bit tools) or the selected shape in the property grid.
        /// </summary>
        public ToolType Tool
        {
            get { return tool; }
            set
            {
                tool = value;
                if (tools == null)
                {
                    return;
                }
                // Bucket and Pipette have no tool; the pointer serves them.
                if (!tools.TryGetValue(value, out activeTool))
                {
                    activeTool = tools[ToolType.Pointer];
                }
                // The new tool starts with the mouse free, also when a shape was added from
                // outside a tool (AddNewObject captures the mouse).
                ReleaseMouseCapture();
                Cursor = HelperFunctions.DefaultCursor;
                activeTool.SetCursor(this);
                EditSelectedObject();
            }
        }

        /// <summary>
        /// The colour the user picked. New shapes get it, and so do the property holders of the
        /// three bit tools.
        /// </summary>
        public Color DefaultColor
        {
            get { return defaultColor; }
            set
            {
                defaultColor = value;
                PencilProperties.ObjectColor = value;
                LineCircleProperties.ObjectColor = value;
                CenterCircleProperties.ObjectColor = value;
            }
        }

        /// <summary>
        /// Line colour of new shapes: the colour the user picked.
        /// </summary>
        public Color ObjectColor
        {
            get { return DefaultColor; }
        }

        /// <summary>
        /// Fill colour of new shapes.
        /// </summary>
        public Color FillColor { get; set; }

        /// <summary>
        /// Zoom of the canvas. The shapes divide their line width and handle size by it.
        /// </summary>
        public double ActualScale
        {
            get { return actualScale; }
            set
            {
                actualScale = value;
                for (int i = 0; i < Count; i++)
                {
                    this[i].ActualScale = value;
                }
            }
        }

        /// <summary>
        /// Delay of the frame shown.
        /// </summary>
        public double FrameDelay { get; set; }

        /// <summary>
        /// The image the picture tool puts into a new picture.
        /// </summary>
        public WriteableBitmapLite ShapeImage { get; set; }

        /// <summary>
        /// Numbers the new shapes of the frame shown; set by ChangeShapes.
        /// </summary>
        public GraphicsCounter ShapeCounter { get; private set; }

        /// <summary>
        /// Width and colour of the pencil.
        /// </summary>
        public GraphicsPencil PencilProperties { get; private set; }

        /// <summary>
        /// Width of the eraser.
        /// </summary>
        public GraphicsErase EraseProperties { get; private set; }

        /// <summary>
        /// Width and colour of the line circle.
        /// </summary>
        public GraphicsLineCircle LineCircleProperties { get; private set; }

        /// <summary>
        /// Width and colour of the centre circle.
        /// </summary>
        public GraphicsCenterCircle CenterCircleProperties { get; private set; }

        public CanvasChangenHandler CanvasChangenHandlerDelegate { get; set; }

        public RenderSelectedShape RenderShapeDelegate { get; set; }

        public GraphicsListChange GraphicsListChangeDelegate { get; set; }

        public EditObject EditObjectDelegate { get; set; }

        public Action<string> SetMessageDelegate { get; set; }

        /// <summary>
        /// Handed to the shapes, so that their own changes (e.g. Stretch) reach the history.
        /// </summary>
        public AddToHistory AddToHistoryDelegate
        {
            get { return new AddToHistory(AddCommandToHistory); }
        }

        /// <summary>
        /// Refreshes the property grid; static because shapes call RefreshPropertyInGrid without a
        /// canvas.
        /// </summary>
        public static PropertyChangeHandler PropertyChangeHandlerDelegate { get; set; }

        public bool CanUndo
        {
            get { return nextUndo >= 0 && nextUndo < historyList.Count; }
        }

        public bool CanRedo
        {
            get { return nextUndo + 1 < historyList.Count; }
        }

        #endregion

        #region Visual children

        /// <summary>
        /// The Children come first, the shapes after them, so the shapes are drawn on top.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return base.VisualChildrenCount + graphicsList.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            int childrenCount = base.VisualChildrenCount;
            if (index < childrenCount)
            {
                return base.GetVisualChild(index);
            }
            return graphicsList[index - childrenCount];
        }

        /// <summary>
        /// Every frame's list is made with this canvas as parent, so its shapes are children of
        /// the canvas although only the shown list is drawn. A list is taken off the canvas before
        /// another is shown, and its shapes become children again when it is shown.
        /// </summary>
        private void LinkShapes(VisualCollection shapes)
        {
            foreach (Visual shape in shapes)
            {
                if (VisualTreeHelper.GetParent(shape) == this)
                {
                    RemoveVisualChild(shape);
                }
                if (VisualTreeHelper.GetParent(shape) == null)
                {
                    AddVisualChild(shape);
                }
            }
        }

        private void UnlinkShapes(VisualCollection shapes)
        {
            foreach (Visual shape in shapes)
            {
                if (VisualTreeHelper.GetParent(shape) == this)
                {
                    RemoveVisualChild(shape);
                }
            }
        }

        #endregion

        #region Mouse

        /// <summary>
        /// The left button goes to the active tool, a second click as a double click. The right
        /// button only goes to a tool that holds the mouse between clicks, to end its drawing
        /// (the free form).
        /// </summary>
        public void DrawingCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (activeTool == null)
            {
                return;
            }

            Focus();

            if (e.ChangedButton == MouseButton.Left)
            {
                if (e.ClickCount == 2)
                {
                    activeTool.OnMouseDoubleClick(this, e);
                }
                else
                {
                    activeTool.OnMouseDown(this, e);
                }
            }
            else if (e.ChangedButton == MouseButton.Right && IsMouseCaptured && e.LeftButton == MouseButtonState.Released)
            {
                activeTool.OnMouseDown(this, e);
            }
        }

        public void DrawingCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (activeTool == null)
            {
                return;
            }

            activeTool.OnMouseMove(this, e);
        }

        public void DrawingCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (activeTool == null)
            {
                return;
            }

            if (e.ChangedButton == MouseButton.Left)
            {
                activeTool.OnMouseUp(this, e);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Calls PropertyChangeHandlerDelegate, which refreshes the property grid.
        /// </summary>
        public static void RefreshPropertyInGrid()
        {
            if (PropertyChangeHandlerDelegate != null)
            {
                PropertyChangeHandlerDelegate();
            }
        }

        /// <summary>
        /// The content of the canvas changed.
        /// </summary>
        public void CanvasChanged()
        {
            if (CanvasChangenHandlerDelegate != null)
            {
                CanvasChangenHandlerDelegate();
            }
        }

        /// <summary>
        /// Shapes were added or removed.
        /// </summary>
        public void GraphicsListChanged()
        {
            if (GraphicsListChangeDelegate != null)
            {
                GraphicsListChangeDelegate();
            }
        }

        /// <summary>
        /// Gives the shapes, e.g. after undo or redo made them anew, the clip and the zoom of the
        /// canvas.
        /// </summary>
        public void RefreshClip()
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].Clip = Clip;
                this[i].ActualScale = actualScale;
            }
        }

        /// <summary>
        /// Draws every shape again.
        /// </summary>
        public void RefreshCanvas()
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].RefreshDrawing();
            }
        }

        public void UnselectAll()
        {
            HelperFunctions.UnselectAll(this);
            EditSelectedObject();
        }

        /// <summary>
        /// Forgets the changes made so far: the history belongs to the frame shown.
        /// </summary>
        public void ResetCanvasChangeInfo()
        {
            historyList.Clear();
            nextUndo = -1;
        }

        /// <summary>
        /// Stops the work of the active tool: a free form or poly-line being drawn is dropped,
        /// the mouse is let go, and the pointer becomes the active tool.
        /// </summary>
        public void InterupWork()
        {
            // The shape being drawn holds the mouse between clicks; it is the last shape, added
            // on its first click.
            if (IsMouseCaptured && Count > 0 && (activeTool is ToolFreeForm || activeTool is ToolPolyLine))
            {
                if (activeTool is ToolFreeForm)
                {
                    ((ToolFreeForm)activeTool).CancelOperation();
                }
                else
                {
                    ((ToolPolyLine)activeTool).CancelOperation();
                }
                graphicsList.RemoveAt(Count - 1);
                GraphicsListChanged();
            }
            Tool = ToolType.Pointer;
        }

        /// <summary>
        /// Before another frame is shown: the work in progress stops. The shapes stay until
        /// ChangeShapes gives the canvas the next frame's, as the image list also calls this when
        /// a frame is only clicked again.
        /// </summary>
        public void BeforeFrameChange()
        {
            InterupWork();
        }

        /// <summary>
        /// Shows the shapes of a frame. They get this canvas's handlers and zoom, the frame's
        /// counter names its new shapes, and the history starts anew.
        /// </summary>
        public void ChangeShapes(VisualCollection graphicsList, long frameId, GraphicsCounter shapeCounter)
        {
            GraphicsList = graphicsList;
            this.frameId = frameId;
            ShapeCounter = shapeCounter;
            for (int i = 0; i < Count; i++)
            {
                this[i].CanvasChangenHandlerDelegate = new CanvasChangenHandler(CanvasChanged);
                this[i].AddToHistoryDelegate = AddToHistoryDelegate;
            }
            RefreshClip();
            ResetCanvasChangeInfo();
            GraphicsListChanged();
            EditSelectedObject();
        }

        /// <summary>
        /// Puts a command into the history; the commands that could be redone are dropped.
        /// </summary>
        public void AddCommandToHistory(CommandBase command)
        {
            historyList.RemoveRange(nextUndo + 1, historyList.Count - nextUndo - 1);
            historyList.Add(command);
            nextUndo = historyList.Count - 1;
        }

        public void Undo()
        {
            if (!CanUndo)
            {
                return;
            }
            historyList[nextUndo].Undo(this);
            nextUndo--;
            CanvasChanged();
            EditSelectedObject();
        }

        public void Redo()
        {
            if (!CanRedo)
            {
                return;
            }
            historyList[nextUndo + 1].Redo(this);
            nextUndo++;
            CanvasChanged();
            EditSelectedObject();
        }

        /// <summary>
        /// Keeps copies of the selected shapes for PasteShapes.
        /// </summary>
        public void CopySelectedShapes()
        {
            List<PropertiesGraphicsBase> copies = new List<PropertiesGraphicsBase>();
            foreach (GraphicsBase shape in Selection)
            {
                copies.Add(shape.CreateSerializedObject(true));
            }
            if (copies.Count > 0)
            {
                copiedShapes = copies;
            }
        }

        /// <summary>
        /// Adds the copied shapes to the frame shown, each under a new name and selected; each one
        /// can be undone.
        /// </summary>
        public void PasteShapes()
        {
            if (copiedShapes == null)
            {
                return;
            }

            HelperFunctions.UnselectAll(this);
            foreach (PropertiesGraphicsBase copy in copiedShapes)
            {
                GraphicsBase shape = copy.CreateGraphics(this, true);
                shape.IsSelected = true;
                // A pasted picture is used by this frame too.
                IImageReference imageReference = shape as IImageReference;
                if (imageReference != null)
                {
                    ImageManager.Instance.AddReferenceFromCopies(imageReference, frameId);
                }
                graphicsList.Add(shape);
                AddCommandToHistory(new CommandAdd(shape));
            }
            RefreshClip();
            GraphicsListChanged();
            CanvasChanged();
            EditSelectedObject();
        }

        /// <summary>
        /// Removes the selected shapes; the deletion can be undone.
        /// </summary>
        public void DeleteSelectedShapes()
        {
            CommandDelete command = new CommandDelete(this);
            bool deleted = false;
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i].IsSelected)
                {
                    graphicsList.RemoveAt(i);
                    deleted = true;
                }
            }
            if (deleted)
            {
                AddCommandToHistory(command);
                GraphicsListChanged();
                CanvasChanged();
                EditSelectedObject();
            }
        }

        /// <summary>
        /// Hands the property grid the object to edit: the property holder of an active bit tool,
        /// otherwise the selected shape when exactly one is selected, otherwise nothing.
        /// </summary>
        internal void EditSelectedObject()
        {
            if (EditObjectDelegate == null)
            {
                return;
            }

            object editingObject = null;
            switch (tool)
            {
                case ToolType.Pencil:
                    editingObject = PencilProperties;
                    break;
                case ToolType.Erase:
                    editingObject = EraseProperties;
                    break;
                case ToolType.LineCircle:
                    editingObject = LineCircleProperties;
                    break;
                case ToolType.CenterCircle:
                    editingObject = CenterCircleProperties;
                    break;
                default:
                    foreach (GraphicsBase shape in Selection)
                    {
                        if (editingObject != null)
                        {
                            editingObject = null;
                            break;
                        }
                        editingObject = shape;
                    }
                    break;
            }
            EditObjectDelegate(editingObject);
        }

        #endregion
    }
}
