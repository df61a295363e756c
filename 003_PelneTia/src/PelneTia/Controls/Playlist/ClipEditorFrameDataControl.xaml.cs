/*
 * Binds an assigned Project as this control's DataContext and writes values from its integer and
 * double up-down editors onto the playlist editor's current clip. After each edit the clip's own
 * total time is recomputed, and then the playlist-wide total is refreshed.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using PelneTia.Models;

#endregion

namespace PelneTia.Controls.Playlist;

public partial class ClipEditorFrameDataControl : UserControl
{
    #region read-writeinstance fields

    private Project project;

    #endregion

    #region read-writeinstance property

    public Project Project
    {
        get => project;
        // Assigning a project rebinds at once.
        set { project = value; LoadProject(); }
    }

    #endregion

    #region constructor

    public ClipEditorFrameDataControl()
    {
        InitializeComponent();
    }

    #endregion

    #region private methods

    private void LoadProject()
    {
        DataContext = Project;
    }

    #endregion
    private void IntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // The integer count is carried as a double and converted back to int inside changeValue.
        this.changeValue("repeatCount", Convert.ToInt32(e.NewValue) );
    }

    private void DoubleUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        this.changeValue("pictureDuration", Convert.ToDouble(e.NewValue));
    }

    private void changeValue(string property, double value)
    {
        // With no project or no current clip, the edit is dropped.
        if (this.Project != null && this.Project.PlaylistEditor.ActualClip != null)
        {
            if (property == "repeatCount")
            {
                this.Project.PlaylistEditor.ActualClip.RepeatCount = Convert.ToInt32(value);
            }
            else
            {
                this.Project.PlaylistEditor.ActualClip.PictureDuration = value;
            }

            // Total time is frames × repeats × seconds per picture, e.g. 10 frames × 2 repeats ×
            // 0.5 = 10.
            this.Project.PlaylistEditor.ActualClip.TotalTime = this.Project.PlaylistEditor.ActualClip.ListOfFrames.Count * this.Project.PlaylistEditor.ActualClip.RepeatCount * this.Project.PlaylistEditor.ActualClip.PictureDuration;

            // Runs after the clip total is updated, so the playlist total includes the new value.
            this.Project.PlaylistEditor.recalcTotalTime();
        }
    }
}
