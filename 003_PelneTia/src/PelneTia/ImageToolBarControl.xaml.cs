/*
 * A WPF toolbar control lets the user pick drawing tools, set a default color, clear the current
 * frame and insert pictures into the current frame of a project's editor. Assigning Project caches
 * the editor and calls LoadProject, which points the tool buttons' bindings at the editor and
 * gives the project to the lazily created color picker and shape selector windows. The handlers
 * read project.Editor without null checks, so Project must be set before any button is used. Tool
 * buttons carry a ToolType name in their Tag. Each click decides whether the frame's bitmap layer
 * is active, then sets the canvas tool and posts a status bar message.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DrawToolsLib;
using Xceed.Wpf.Toolkit;
using DrawToolsLib.ImageManagment;
using Point = System.Windows.Point;
using TELREVIO.Core;
using PelneTia.Models;

namespace PelneTia
{
    /// <summary>
    /// Lógica de interacción para ImageToolBarControl.xaml
    /// </summary>
    public partial class ImageToolBarControl : UserControl, INotifyPropertyChanged
    {
        #region Attributes

            /// <summary>
            /// Raised through OnPropertyChanged. The constructor makes the control its own
            /// DataContext, so XAML bindings to DefaultColor pick up changes through this event.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            private Controls.Editor.VectorShapeSelectorWindow vectorShapeSelector;
            /// <summary>
            /// The window is created on first read, and every read moves it relative to the main
            /// window, so even a plain read has that side effect. Application.Current.MainWindow
            /// must already exist.
            /// </summary>
            public Controls.Editor.VectorShapeSelectorWindow VectorShapeSelector
            {
                get 
                { 
                    if (vectorShapeSelector == null)
                    {
                        vectorShapeSelector = new Controls.Editor.VectorShapeSelectorWindow();
                    }
                    vectorShapeSelector.SetLocation(Application.Current.MainWindow);
                    return vectorShapeSelector; 
                }
                set { vectorShapeSelector = value; }
            }

            private Controls.Editor.ColorPickerWindow colorPickerWindow;
            /// <summary>
            /// Created on first read. Every read also moves the window's top-left corner to the
            /// current mouse position, which is converted from main-window coordinates to screen
            /// coordinates, so the picker opens where the pointer is.
            /// </summary>
            private Controls.Editor.ColorPickerWindow ColorPickerWindow
            {
                get
                {
                    if (colorPickerWindow == null)
                    {
                        colorPickerWindow = new Controls.Editor.ColorPickerWindow();
                    }

                    Point mousePosition = Mouse.GetPosition(Application.Current.MainWindow);
                    Point locationFromScreen = Application.Current.MainWindow.PointToScreen(mousePosition);

                    colorPickerWindow.Left = locationFromScreen.X;
                    colorPickerWindow.Top = locationFromScreen.Y;

                    return colorPickerWindow;
                }
                set { colorPickerWindow = value; }
            }
            private Project project;
            /// <summary>
            /// The setter does not check for null. It reads project.Editor at once, so assigning
            /// null throws. The editor field is filled before LoadProject runs because the insert
            /// methods use it for the frame Id.
            /// </summary>
            public Project Project
            {
                get { return project; }
                set
                {
                    project = value;
                    editor = project.Editor;
                    LoadProject();
                }
            }

            private Color defaultColor;
            /// <summary>
            /// The value reaches the canvas only when the project, its editor and its drawing
            /// canvas all exist. The constructor sets White before any Project is assigned, so that
            /// first assignment only stores the value and raises PropertyChanged. After writing to
            /// the canvas, the editor's change delegate is invoked when one is attached.
            /// </summary>
            public Color DefaultColor
            {
                get { return defaultColor; }
                set 
                { 
                    defaultColor = value;
                    if (Project != null && Project.Editor != null && Project.Editor.DrawingCanvas != null)
                    {
                        Project.Editor.DrawingCanvas.DefaultColor = defaultColor;

                        if(Project.Editor.PropertyChangeHandlerDelegate != null)
                        {
                            Project.Editor.PropertyChangeHandlerDelegate();
                        }
                    }
                    OnPropertyChanged("DefaultColor");
                }
            }
            /// <summary>
            /// Cached from the Project setter. InsertShapeImage and InsertCanvasImage read the
            /// frame Id from it, while everything else goes through project.Editor.
            /// </summary>
            private Editor editor;

            private OpenFileDialog openFileDialog;

        #endregion // Attributes

        #region Constructors
            /// <summary>
            /// InitializeComponent must run first so the named XAML elements exist. DataContext is
            /// set last, after DefaultColor has its starting value.
            /// </summary>
            public ImageToolBarControl()
            {
                InitializeComponent();
                InitializeDialog();
                DefaultColor = Colors.White;
                this.DataContext = this;
            }

            private void InitializeDialog()
            {
                // One dialog instance is reused for every insert, so its FileName keeps the
                // previous selection between opens. The filter limits the choice to the listed
                // extensions.
                openFileDialog = new OpenFileDialog();
                openFileDialog.DefaultExt = "*.jpg";
                openFileDialog.Filter = "Image Files|*.jpg;*.gif;*.bmp;*.png;*.jpeg";
            }
        #endregion // Constructors

        #region Methods

            #region Handlers

                /// <summary>
                /// The button's Tag must hold the exact name of a ToolType member, or Enum.Parse
                /// throws. The cast throws if the sender is not a Button. Unlike Tools_Click, this
                /// handler neither cancels a pending bitmap operation nor clears IsBitmapToolUsing.
                /// </summary>
                private void InsertShapeButton_click(object sender, RoutedEventArgs e)
                {
                    project.Editor.ActualFrame.IsActiveBitLayer = false;
                    ToolType tool = (ToolType)Enum.Parse(typeof(ToolType), ((System.Windows.Controls.Button)sender).Tag.ToString());
                    project.Editor.DrawingCanvas.Tool = tool;
                    SetMessageToUser(tool);
                }

                private void ColorPickerButton_Click(object sender, RoutedEventArgs e)
                {
                    // Opens the popup declared in XAML rather than the separate ColorPickerWindow.
                    customColorPicker.IsOpen = true;
                }
            #endregion // Handlers

            #region Fuctionalities

                /// <summary>
                /// Reading ColorPickerWindow and VectorShapeSelector here creates them on first use
                /// and also repositions them.
                /// </summary>
                private void LoadProject()
                {
                    project.Editor.ActualFrame.IsActiveBitLayer = false;
                    ColorPickerWindow.Project = Project;
                    VectorShapeSelector.Project = Project;

                    // Each button gets the editor as its DataContext, so its XAML bindings resolve
                    // against the editor rather than against this control.
                    shapeSeparator.DataContext = project.Editor;
                    insertPicture.DataContext = project.Editor;
                    insertText.DataContext = project.Editor;
                    insertEllipse.DataContext = project.Editor;
                    insertRectangle.DataContext = project.Editor;
                    insertStar.DataContext = project.Editor;
                    insertFreeForm.DataContext = project.Editor;
                    insertLine.DataContext = project.Editor;
                    insertPolyLine.DataContext = project.Editor;
                    closeBitmapOperationButton.DataContext = project.Editor;
                    closeBitmapOperationButtonCover.Visibility = System.Windows.Visibility.Visible;

                    if (Project.Editor.ActualFrame != null) 
                    {
                        if (Project.Editor.DrawingCanvas != null)
                        {
                            // Assigning through the setter writes the same color back to the
                            // canvas, runs the editor's change delegate and notifies the bindings.
                            DefaultColor = Project.Editor.DrawingCanvas.DefaultColor;
                        }
                    }
                }

                /// <summary>
                /// The picture spans the whole square canvas, from 0 to CANVAS_SIZE on both axes.
                /// Its width and height are passed as right-left and bottom-top, which both equal
                /// CANVAS_SIZE. The canvas Count is passed as a constructor argument, and the
                /// picture is then resized to the image's pixel size.
                /// </summary>
                private void InsertShapeImage(String fileName)
                {
                    project.Editor.ActualFrame.IsActiveBitLayer = false;
                    uint id = 0;
                    int left = 0;
                    int top = 0;
                    int right = PictureFrame.CANVAS_SIZE;
                    int bottom = PictureFrame.CANVAS_SIZE;
                    bool freeForm = true;
                    bool filled = false;
                    bool pixelInserting = true;
                    GraphicsPicture graphicsPicture = new GraphicsPicture(left, top, right, bottom, id, project.Editor.DrawingCanvas.ObjectColor, project.Editor.DrawingCanvas.ActualScale, project.Editor.DrawingCanvas.FrameDelay, 1, freeForm, filled, (uint)project.Editor.DrawingCanvas.Count, (uint)(right - left), (uint)(bottom - top), pixelInserting);
                    // The delegates are attached before the image is loaded, because
                    // LoadWriteableImage receives the picture object itself.
                    graphicsPicture.CanvasChangenHandlerDelegate = new DrawingCanvas.CanvasChangenHandler(project.Editor.DrawingCanvas.CanvasChanged);
                    graphicsPicture.AddToHistoryDelegate = project.Editor.DrawingCanvas.AddToHistoryDelegate;
                    WriteableBitmapLite image = ImageManager.Instance.LoadWriteableImage(fileName, editor.ActualFrame.Id,graphicsPicture);
                    graphicsPicture.SetAspectRationDimension(image.Image.PixelWidth, image.Image.PixelHeight, right);
                    graphicsPicture.Image = image;
                    DrawToolsLib.ToolObject.AddNewObject(project.Editor.DrawingCanvas, graphicsPicture);
                    // The Count guard prevents indexing at -1. The last object is the one just
                    // added. It is normalized and wrapped in a CommandAdd so the insertion can be
                    // undone, and CanvasChanged then refreshes the canvas.
                    if (project.Editor.DrawingCanvas.Count > 0)
                    {
                        project.Editor.DrawingCanvas[project.Editor.DrawingCanvas.Count - 1].Normalize();
                        DrawToolsLib.CommandAdd commandAdd = new DrawToolsLib.CommandAdd(project.Editor.DrawingCanvas[project.Editor.DrawingCanvas.Count - 1]);
                        project.Editor.DrawingCanvas.AddCommandToHistory(commandAdd);
                    }
                    project.Editor.DrawingCanvas.CanvasChanged();
                }

                /// <summary>
                /// Replaces the frame canvas's own image instead of adding a picture object to the
                /// canvas.
                /// </summary>
                private void InsertCanvasImage(String fileName)
                {
                    project.Editor.ActualFrame.IsActiveBitLayer = false;
                    project.Editor.ActualFrame.Canvas.CanvasImage = ImageManager.Instance.LoadWriteableImage(fileName, editor.ActualFrame.Id, project.Editor.ActualFrame.Canvas);
                }

                private void InsertImageButton_Click(object sender, RoutedEventArgs e)
                {
                    project.Editor.ActualFrame.IsActiveBitLayer = false;
                    LoadShapeImage();
                }

                /// <summary>
                /// displayMessageToUser
                /// </summary>
                /// <param name="type"></param>
                private void SetMessageToUser(ToolType type)
                {
                    // Tools not listed in the switch, such as Pointer, leave the message empty, so
                    // the status bar text is replaced with an empty string.
                    String message = "";
                    switch (type)
                    {
                        case ToolType.Rectangle:
                            message = Strings.statusBarRectangle;
                            break;
                        case ToolType.Picture:
                            message = Strings.statusBarPicture;
                            break;
                        case ToolType.Ellipse:
                            message = Strings.statusBarEllipse;
                            break;
                        case ToolType.Line:
                            message = Strings.statusBarLine;
                            break;
                        case ToolType.PolyLine:
                            message = Strings.statusBarPolyLine;
                            break;
                        case ToolType.Text:
                            message = Strings.statusBarText;
                            break;
                        case ToolType.Pencil:
                            message = Strings.statusBarPencil;
                            break;
                        case ToolType.Erase:
                            message = Strings.statusBarErase;
                            break;
                        case ToolType.Line_Circle:
                            message = Strings.statusBarLineCircle;
                            break;
                        case ToolType.Center_Circle:
                            message = Strings.statusBarCenterCircle;
                            break;
                        case ToolType.FreeForm:
                            message = Strings.statusBarFreeForm;
                            break;
                        case ToolType.Star:
                            message = Strings.statusBarStar;
                            break;
                    }
                    MessageManager.Instance.SetMessage(message);
                }

                private void Tools_Click(object sender, RoutedEventArgs e)
                {
                    // When the current tool is one of the four bitmap tools, its pending bitmap
                    // operation is cancelled before the switch to another tool. Bitmap mode and
                    // the bitmap layer are then turned off.
                    switch (project.Editor.DrawingCanvas.Tool)
                    {
                        case ToolType.Pencil:
                        case ToolType.Erase:
                        case ToolType.Line_Circle:
                        case ToolType.Center_Circle:
                            Project.Editor.CancelBitmapOperation();
                            break;
                    }

                    Project.Editor.IsBitmapToolUsing = false;
                    project.Editor.ActualFrame.IsActiveBitLayer = false;
                    ToolType tool = (ToolType)Enum.Parse(typeof(ToolType), ((System.Windows.Controls.Button)sender).Tag.ToString());
                    project.Editor.DrawingCanvas.Tool = tool;
                    SetMessageToUser(tool);
                }

                /// <summary>
                /// Turns bitmap mode and the frame's bitmap layer on before the tool changes.
                /// Unlike Tools_Click, it does not cancel an operation that is already pending.
                /// </summary>
                public void BitTools_Click(object sender, RoutedEventArgs e)
                {
                    Project.Editor.IsBitmapToolUsing = true;
                    project.Editor.ActualFrame.IsActiveBitLayer = true;
                    ToolType tool = (ToolType)Enum.Parse(typeof(ToolType), ((System.Windows.Controls.Button)sender).Tag.ToString());
                    project.Editor.DrawingCanvas.Tool = tool;
                    SetMessageToUser(tool);
                }

                private void ClearFrame_Click(object sender, RoutedEventArgs e)
                {
                    //Select Bitmap Layer in case its Tool is Any
                    switch (project.Editor.DrawingCanvas.Tool)
                    {
                        case ToolType.Pencil:
                        case ToolType.Erase:
                        case ToolType.Line_Circle:
                        case ToolType.Center_Circle:
                            project.Editor.ActualFrame.IsActiveBitLayer = true;
                            break;
                        default:
                            project.Editor.ActualFrame.IsActiveBitLayer = false;
                            break;
                    }

                    // The bitmap layer flag is set from the current tool before ClearFrame runs.
                    // Afterwards the editor's ActualBitLayer is re-read from the frame so it
                    // refers to the frame's current BitLayer.
                    project.Editor.ActualFrame.ClearFrame();
                    project.Editor.ActualBitLayer = project.Editor.ActualFrame.BitLayer;
                    project.Editor.ActualFrame.RefreshThumbnail();
                }

                private void CancelBitmapOperation_Click(object sender, RoutedEventArgs e)
                {
                    Project.Editor.CancelBitmapOperation();
                }

                private void LoadShapeImage()
                {
                    project.Editor.ActualFrame.IsActiveBitLayer = false;
                    // ShowDialog returns a nullable bool. Only an explicit true, meaning the user
                    // confirmed a file, continues.
                    Nullable<bool> userResult = openFileDialog.ShowDialog();
                    if (userResult == true)
                    {
                        // Because this local is false, only the size check decides the first
                        // branch. Both branches insert the same file; the warning only gives the
                        // user a chance to decline with No.
                        bool checkImageSize = false;

                        //First, Is the image file has the allowed size.
                        if (ImageManager.Instance.IsAllowedSizeImage(openFileDialog.FileName) || checkImageSize)
                        {
                            InsertShapeImage(openFileDialog.FileName);
                        }
                        else
                        {
                            //If the image file has not the allowed size, ask user to crop the image or scale it.
                            MessageBoxResult result = System.Windows.MessageBox.Show(TELREVIO.Core.Strings.loadImageWarningMessage, TELREVIO.Core.Strings.loadImageWarningTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                            if (result == MessageBoxResult.Yes)
                            {
                                InsertShapeImage(openFileDialog.FileName);
                            }
                        }
                    }
                    // The tool goes back to Pointer in every case, whether a picture was inserted,
                    // the warning was declined or the dialog was cancelled.
                    project.Editor.DrawingCanvas.Tool = ToolType.Pointer;
                }

                /// <summary>
                /// helper for prop changed
                /// </summary>
                /// <param name="name"></param>
                protected void OnPropertyChanged(string name)
                {
                    // Copying the event to a local keeps a subscriber that detaches between the
                    // null check and the call from causing a null invocation.
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs(name));
                    }
                }
                #endregion // Fuctionalities
        #endregion // Methods
    }
}
