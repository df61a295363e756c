/*
 * Hosts a clip list display and its toolbar and wires them together when a Project is assigned.
 * The project, the display's list view and the busy indicator are pushed into the children at that
 * moment. Assigning a clip editor gives the toolbar that editor's picture list view.
 */
#region

using System.Windows.Controls;
using PelneTia.Models;
using Xceed.Wpf.Toolkit;

#endregion

namespace PelneTia.Controls.Playlist;

public partial class ClipListControl : UserControl
{
    #region read-writeinstance fields

    private Project project;

    private BusyIndicator busyIndicator;

    private ClipEditorControl clipEditorControl;

    private ClipEditorToolbarControl clipEditorToolbarControl;

    #endregion

    #region read-writeinstance property

    public Project Project
    {
        get => project;
        set { project = value; LoadProject(); }
    }

    public BusyIndicator BusyIndicator
    {
        get => busyIndicator;
        set => busyIndicator = value;
    }

    public ClipEditorControl MyClipEditorControl
    {
        get => clipEditorControl;
        set
        {
            this.clipEditorControl = value;
            // A null editor is stored, but the toolbar's list view is left unchanged.
            if (value != null)
            {
                this.ClipListToolbarControl.ClipListView = value.ClipEditorDisplay.pictureListView;
            }
        }
    }

    public ClipEditorToolbarControl ClipEditorToolbarControl
    {
        get => clipEditorToolbarControl;
        set => clipEditorToolbarControl = value;
    }

    #endregion

    #region constructor

    public ClipListControl()
    {
        InitializeComponent();
    }

    #endregion

    #region private methods

    private void LoadProject()
    {
        DataContext = Project;
        ClipListToolbarControl.Project = Project;
        ClipListDisplay.Project = project;
        // The display and the toolbar share the display's own ListView, so toolbar actions work on
        // the visible list.
        ClipListDisplay.PictureListView = ClipListDisplay.ListView;
        ClipListToolbarControl.PlayListView = ClipListDisplay.ListView;
        ClipListDisplay.ClipListToolbarControl = ClipListToolbarControl;
        // Copies the indicator held at this moment. A BusyIndicator set later reaches the toolbar
        // only if Project is assigned again.
        ClipListToolbarControl.BusyIndicator = BusyIndicator;
    }

    #endregion
}
