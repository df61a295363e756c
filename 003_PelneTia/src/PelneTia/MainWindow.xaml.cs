/*
 * Hosts the editor's main window and owns the single open Project, switching the content area
 * between the image editor and the playlist editor. File commands arrive from menu clicks and
 * routed commands and go through NewFile, OpenFile, SaveFile and SaveAsFile. Each of these first
 * offers to save the current project, then disposes it before loading a new one. LoadProject wires
 * the new project into both editors and into the title bar. The boolean properties raise change
 * notifications so that XAML bindings, which use this window as DataContext, can follow the
 * window's state.
 */
namespace PelneTia
{
	using DrawToolsLib;
	using DrawToolsLib.ImageManagment;
	using Microsoft.Win32;
	using TELREVIO.Core;
	using TELREVIO.Core.Utils;
	using TELREVIO.Entities;
	using PelneTia.Dialogs;
	using PelneTia.Models;
	using Clip = PelneTia.Models.Clip;
	using PelneTia.Models.ThreadPool;
    using System;
    using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using System.Windows;
	using System.Globalization;
    using PelneTia.Controls.ControlProperty;
    using TELREVIO.Manager.Entities;
    using TELREVIO.Manager.Dialogs;

	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		public bool isPlaylistEditorOpen;

		public bool isImageEditorOpen;

		public bool isProjectOpen;

		private bool isBusy;

		private Project project;

		private PlaylistEditorControl playlistEditorControl;

		private OpenFileDialog openFileDialog;

		private SaveFileDialog saveFileDialog;

		private ProjectSettingsDialog projectSettingsDialog;

		public bool IsPlaylistEditorOpen
		{
			get
			{
				return this.isPlaylistEditorOpen;
			}
			set
			{
				this.isPlaylistEditorOpen = value;
				this.OnPropertyChanged("IsPlaylistEditorOpen");
			}
		}

		public bool IsImageEditorOpen
		{
			get
			{
				return this.isImageEditorOpen;
			}
			set
			{
				this.isImageEditorOpen = value;
				this.OnPropertyChanged("IsImageEditorOpen");
			}
		}

		public bool IsProjectOpen
		{
			get
			{
				return this.isProjectOpen;
			}
			set
			{
				this.isProjectOpen = value;
				this.OnPropertyChanged("IsProjectOpen");
			}
		}

		public bool IsBusy
		{
			get
			{
				return this.isBusy;
			}
			set
			{
				this.isBusy = value;
				this.OnPropertyChanged("IsBusy");
			}
		}

		public Project Project
		{
			get
			{
				return this.project;
			}
			private set
			{
				this.project = value;
				this.OnPropertyChanged("Project");
			}
		}

		private ProjectSettingsDialog ProjectSettingsDialog
		{
			get
			{
				return this.projectSettingsDialog;
			}
			set
			{
				this.projectSettingsDialog = value;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// DataContext is set before InitializeComponent so bindings resolve against this window.
		/// No project exists yet, so ShowImageEditor returns at once; NewFile and OpenFile call it
		/// again after a project loads.
		/// </summary>
		public MainWindow()
		{
			this.DataContext = this;
			this.InitializeComponent();
			this.InitializeDialog();
			this.ShowImageEditor();
		}

		protected void OnPropertyChanged(string name)
		{
			// The handler is copied to a local first, so a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		private void InitializeDialog()
		{
			this.openFileDialog = new OpenFileDialog();
			// The open dialog's DefaultExt has no leading dot; Window_Loaded adds one when it
			// compares a command-line file's extension against it.
			this.openFileDialog.DefaultExt = "nmd";
			this.openFileDialog.Filter = "TelvaLia Designer Project|*.nmd";
			this.saveFileDialog = new SaveFileDialog();
			this.saveFileDialog.FileName = "";
			this.saveFileDialog.DefaultExt = ".nmd";
			this.saveFileDialog.Filter = "TelvaLia Designer Project|*.nmd";
		}

		public void ShowImageEditor()
		{
			// The Project check also guards the editor controls: playlistEditorControl is created
			// only in LoadProject, so it is null until a project has been loaded.
			if (this.Project == null)
			{
				return;
			}
			// Content is swapped only when a different control is shown, so repeated calls leave
			// the editor as it is.
			if (!(this.ContentHolder.Content is ImageEditorControl))
			{
				this.ContentHolder.Content = this.imageEditorControl;
				this.enableImageEditorControl();
			}
		}

		public void ShowPlaylistEditor()
		{
			if (this.Project == null)
			{
				return;
			}
			if (!(this.ContentHolder.Content is PlaylistEditorControl))
			{
				this.ContentHolder.Content = this.playlistEditorControl;
				this.enablePlaylistEditorControl();
				// The extra checks cover a disposed project and an editor that has no canvas.
				// Otherwise the drawing canvas's selection is cleared and it is redrawn when the
				// view moves to the playlist.
				if (this.Project != null && !this.Project.Disposed && this.Project.Editor != null && this.Project.Editor.DrawingCanvas != null)
				{
					this.Project.Editor.DrawingCanvas.UnselectAll();
					this.Project.Editor.DrawingCanvas.RefreshCanvas();
				}
			}
		}

		private void enableImageEditorControl()
		{
			// The window flags and the project's own IsPlaylistEditorOpen are kept in step; the
			// matching method below sets the opposite values.
			this.IsPlaylistEditorOpen = false;
			this.IsImageEditorOpen = true;
            this.Project.IsPlaylistEditorOpen = false;
		}

		private void enablePlaylistEditorControl()
		{
			this.IsPlaylistEditorOpen = true;
			this.IsImageEditorOpen = false;
            this.Project.IsPlaylistEditorOpen = true;
		}

		private void ShowImageEditor_click(object sender, RoutedEventArgs e)
		{
			this.ShowImageEditor();
		}

		private void ShowPlaylistEditor_click(object sender, RoutedEventArgs e)
		{
			this.ShowPlaylistEditor();
		}

		private void NewFileMenuItem_Click(object sender, RoutedEventArgs e)
		{
			this.NewFile();
		}

		private void OpenFileMenuItem_Click(object sender, RoutedEventArgs e)
		{
			this.OpenFile();
		}

		private void SaveFileMenuItem_Click(object sender, RoutedEventArgs e)
		{
			this.SaveFile();
		}

		private void SaveAsFileMenuItem_Click(object sender, RoutedEventArgs e)
		{
			this.SaveAsFile();
		}

		private void FilePropertiesMenuItem_Click(object sender, RoutedEventArgs e)
		{
			this.ShowProjectSettingsDialog(false, this.Project);
		}

		private void FileExitMenuItem_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Cancel in the save prompt, or in its save dialog, keeps the window open. Any other
			// answer lets the project be disposed and the shared thread pool be stopped and
			// emptied.
			if (this.SaveCurrentProject() == MessageBoxResult.Cancel)
			{
				e.Cancel = true;
				return;
			}
			if (this.Project != null)
			{
				this.Project.Dispose();
				this.Project = null;
			}
			if (CustomThreadPool.Instance != null)
			{
				CustomThreadPool.Instance.Stop();
				CustomThreadPool.Instance.ClearPool();
			}
		}

        private void ProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change on the current project rebuilds the title, so a modified marker or a
            // rename shows at once.
            SetTitle();
        }

		public void NewFile_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.NewFile();
		}

		private void OpenFile_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.OpenFile();
		}

		private void SaveFile_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.SaveFile();
		}

		private void SaveAsFile_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.SaveAsFile();
		}

		private void ShowPlaylistEditor_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.ShowPlaylistEditor();
		}

		private void ShowImageEditor_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.ShowImageEditor();
		}

		public void NewFile()
		{
			if (this.SaveCurrentProject() == MessageBoxResult.Cancel)
			{
				return;
			}
			bool? dialogResult = this.ShowProjectSettingsDialog(true, null);
			// A nullable dialog result counts as accepted only when it is true; false and null
			// both skip the block. The same test is used for every dialog in this class.
			if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
			{
				try
				{
					// IsBusy is cleared in finally, so the busy state ends even if creating or
					// loading the project throws.
					this.IsBusy = true;
					this.RemoveOldProject(this.Project);
					this.ResetProject();
					// ProjectSettingsDialog still holds the dialog that ShowProjectSettingsDialog
					// just showed, so the part number and rotation typed there are read back here.
					ProjectSettings projectSettings = new ProjectSettings
					{
						PartNumber = this.ProjectSettingsDialog.PartNumber,
						Rotation = this.ProjectSettingsDialog.Rotation
					};
					// A new ImageManager instance is made before the Project is constructed, so
					// the new project does not start with the previous one's manager.
					ImageManager.NewIntance();
					Project project = new Project(projectSettings);
					this.LoadProject(project);
					this.ShowImageEditor();
				}
				finally
				{
					GC.Collect();
					this.IsBusy = false;
				}
			}
		}

		private void RemoveOldProject(Project oldProject)
		{
			if (oldProject != null)
			{
				// The handler is detached before Dispose, so the disposed project no longer calls
				// SetTitle and no longer refers to this window through the event.
				oldProject.PropertyChanged -= new PropertyChangedEventHandler(this.ProjectPropertyChanged);
				oldProject.Dispose();
				GC.Collect();
			}
		}

		private bool? ShowProjectSettingsDialog(bool isNewproject, Project actualProject)
		{
			// A new dialog is built each time and kept in the property so that callers can read
			// its values once it closes.
			this.ProjectSettingsDialog = new ProjectSettingsDialog(actualProject);
			this.ProjectSettingsDialog.Owner = this;
			return this.ProjectSettingsDialog.ShowDialog(isNewproject);
		}

		private void ResetProject()
		{
			this.Project = null;
			this.IsProjectOpen = false;
		}

		private void LoadProject(Project newProject)
		{
			// Setting null first raises two change notifications, one for null and one for the new
			// project, so bindings refresh even if the same reference were passed.
			this.Project = null;
			this.Project = newProject;
			this.Project.HookChanges();
			// HookChanges runs before this subscription; the handler keeps the title in step with
			// later project changes.
			this.Project.PropertyChanged += new PropertyChangedEventHandler(ProjectPropertyChanged);
			this.SetTitle();
			this.imageEditorControl.Project = this.Project;
			this.Project.ShowFrame(this.Project.Editor.ActualFrame);
			this.IsProjectOpen = true;
			this.IsImageEditorOpen = true;
			// A new playlist control is made for every loaded project and bound to it;
			// ShowPlaylistEditor puts this instance into the content area.
			this.playlistEditorControl = new PlaylistEditorControl();
			this.playlistEditorControl.Project = this.Project;
			this.Project.PlaylistEditor.BusyIndicator = this.busyIndicator;
		}

		public void SaveFile()
		{
			if (this.Project == null)
			{
				return;
			}
			// A project without a path, or one flagged by CheckVersion as coming from a newer
			// format, is sent to Save As instead of being written over its file.
			if (!string.IsNullOrEmpty(this.Project.FullPath) && !this.Project.IsLoadFromNewerVersion)
			{
				// The image manager is pointed at the target path before Save writes the project.
				ImageManager.Instance.ChangeProjectFilePath(this.Project.FullPath);
				this.Project.Save(this.Project.FullPath);
				this.SetTitle();
				return;
			}
			this.SaveAsFile();
		}

		private void SaveAsFile()
		{
			if (this.Project == null)
			{
				return;
			}
			bool? dialogResult = this.saveFileDialog.ShowDialog();
			if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
			{
				string fileName = this.saveFileDialog.FileName;
				// Reload runs before the path change and the write, the same order
				// SaveCurrentProject uses for its Save As branch.
				this.Project.Reload();
				ImageManager.Instance.ChangeProjectFilePath(fileName);
				this.Project.Save(fileName);
				this.SetTitle();
			}
		}

        public void OpenFile()
		{
			if (this.SaveCurrentProject() == MessageBoxResult.Cancel)
			{
				return;
			}
			bool? dialogResult = this.openFileDialog.ShowDialog();
			if (!dialogResult.GetValueOrDefault() || !dialogResult.HasValue)
			{
				return;
			}
			this.IsBusy = true;
			// While the playlist editor is open, that editor's busy indicator is shown; otherwise
			// the window's own indicator is shown.
			if (this.isPlaylistEditorOpen && this.Project != null)
			{
				this.Project.PlaylistEditor.BusyIndicator.IsBusy = true;
			}
			else
			{
				this.busyIndicator.IsBusy = true;
			}
			Project.DoEvents();
			// The old project is disposed before the file is read. If Open returns null or throws,
			// ResetProject leaves no project open and the old one is not restored.
			this.RemoveOldProject(this.Project);
			string fileName = this.openFileDialog.FileName;
			try
			{
				try
				{
					Project.DoEvents();
					Project project = Project.Open(fileName);
					// The early return still runs the outer finally, which clears the busy
					// indicators.
					if (project == null)
					{
						this.ResetProject();
						return;
					}
					Project.DoEvents();
                    // The version check runs before LoadProject so that the newer-version flag is
                    // already set when SaveFile later decides between saving in place and Save As.
                    this.CheckVersion(project);
					ImageManager.Instance.ChangeProjectFilePath(fileName);
					this.LoadProject(project);
					Project.DoEvents();
					this.ShowImageEditor();
					// Clip frame lists are rebuilt only after LoadProject, because the rebuild
					// reads the loaded project's editor frames and playlist.
					this.setCopiesOfPictureFrames();
				}
				catch (Exception ex)
				{
					this.ResetProject();
					System.Windows.MessageBox.Show(string.Format(TELREVIO.Core.Strings.msgErrorLoadingProject, new object[]
					{
						fileName,
						ex.Message
					}), TELREVIO.Core.Strings.errLoadingProject);
				}
			}
			finally
			{
				GC.Collect();
				// After a failed load Project is null, so only the window's indicator and IsBusy
				// are cleared.
				if (this.Project != null)
				{
					this.Project.PlaylistEditor.BusyIndicator.IsBusy = false;
				}
				this.IsBusy = false;
				this.busyIndicator.IsBusy = false;
			}
		}

		private void CheckVersion(Project project)
		{
			// Both sides are parsed with the invariant culture, so "1.2" reads as 1.2 under any
			// locale. For example, "1.2" is greater than 1.0, so the user is warned and the
			// project is flagged; "1.0" passes without a warning.
			if (project != null && double.Parse(project.Version, CultureInfo.InvariantCulture) > double.Parse("1.0", CultureInfo.InvariantCulture))
			{
				System.Windows.MessageBox.Show(TELREVIO.Core.Strings.msgNewProjectVersion, TELREVIO.Core.Strings.newProjectVersion);
				project.IsLoadFromNewerVersion = true;
			}
			// The version is set to "1.0" for every project that reaches this line, so a later
			// save writes that version.
			project.Version = "1.0";
		}

		/// <summary>
		/// Rebuilds each clip's frame list from the editor's frames, matching them by name. For
		/// example, if a clip lists frames A and B and the editor has A and C, the clip ends up
		/// with one copy of A. B is dropped because no editor frame has that name. Each copy shares
		/// the source frame's canvas, preview, hash and Id and is registered in that frame's
		/// PictureFrameCopies.
		/// </summary>
		private void setCopiesOfPictureFrames()
		{
			PictureFrame pictureFrame = null;
            bool isFirstClip = true;
			ObservableCollectionExt<PictureFrame> linkedFrames;
            foreach (Clip clip in this.Project.PlaylistEditor.Clip)
			{
				linkedFrames = new ObservableCollectionExt<PictureFrame>();
				foreach (PictureFrame clipFrame in clip.ListOfFrames)
				{
					foreach (PictureFrame editorFrame in this.Project.Editor.Frames)
					{
						// Every editor frame whose name matches adds its own copy, so duplicate
						// names give several copies for one clip entry.
						if (clipFrame.Name == editorFrame.Name)
						{
							pictureFrame = new PictureFrame(editorFrame, false);
							editorFrame.PictureFrameCopies.Add(pictureFrame);
							pictureFrame.Canvas.CanvasThumbnailImage = editorFrame.Canvas.CanvasThumbnailImage;
							pictureFrame.SetPreviewFrame(editorFrame.PreviewFrame);
							pictureFrame.PictureHashCode = editorFrame.PictureHashCode;
							pictureFrame.Canvas = editorFrame.Canvas;
							pictureFrame.Id = editorFrame.Id;
							linkedFrames.Add(pictureFrame);
						}
					}
					Project.DoEvents();
				}
				clip.ListOfFrames = linkedFrames;
				// The first clip becomes the active one while the loop is still running.
				if (isFirstClip)
				{
					this.Project.PlaylistEditor.ActualClip = clip;
					isFirstClip = false;
				}
			}
			// With at least one clip, the active clip's rebuilt list is shown, the total time is
			// recalculated, the active clip is assigned again, and dropping onto the picture list
			// is enabled.
			if (this.Project.PlaylistEditor.Clip.Count > 0)
			{
				Clip actualClip = this.Project.PlaylistEditor.ActualClip;
				this.Project.PlaylistEditor.ActualListOfFrames = actualClip.ListOfFrames;
				this.Project.PlaylistEditor.recalcTotalTime();
				this.Project.PlaylistEditor.ActualClip = actualClip;
				this.Project.PlaylistEditor.PictureListView.AllowDrop = true;
			}
		}

		private MessageBoxResult SaveCurrentProject()
		{
			// Returns Cancel only when the user cancels the prompt or the save dialog opened by
			// Yes. Answering No, saving, or having no modified project all return None. NewFile,
			// OpenFile and Window_Closing stop when they get Cancel.
			MessageBoxResult result = MessageBoxResult.None;
			if (this.Project != null && this.Project.IsModified)
			{
				MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show(string.Format(TELREVIO.Core.Strings.msgConfirmSaveOnClose, this.Project.Name), TELREVIO.Core.Strings.confirmation, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if (messageBoxResult == MessageBoxResult.Yes)
				{
					// As in SaveFile, a project from a newer version is not written back over its
					// source file; it goes to the save dialog, and is saved as SaveAsFile does.
					if (!string.IsNullOrEmpty(this.Project.FullPath) && !this.Project.IsLoadFromNewerVersion)
					{
						this.Project.Save(this.Project.FullPath);
					}
					else
					{
						bool? dialogResult = this.saveFileDialog.ShowDialog();
						if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
						{
							this.Project.Reload();
							ImageManager.Instance.ChangeProjectFilePath(this.saveFileDialog.FileName);
							this.Project.Save(this.saveFileDialog.FileName);
						}
						else
						{
							result = MessageBoxResult.Cancel;
						}
					}
				}
				else if (messageBoxResult == MessageBoxResult.Cancel)
				{
					result = MessageBoxResult.Cancel;
				}
			}
			return result;
		}

		/// <summary>
		/// For example, a modified project named "Show1" gives "TelvaLia Designer - Show1*".
		/// </summary>
		private void SetTitle()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("TelvaLia Designer");
			if (this.Project != null)
			{
				stringBuilder.Append(" - ");
				stringBuilder.Append(this.Project.Name);
				if (this.Project.IsModified)
				{
					stringBuilder.Append("*");
				}
			}
			// The title is rebuilt in full on every call, so it never keeps an old project's name.
			base.Title = stringBuilder.ToString();
		}

		private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
				// Process.Start hands the manual's path to the shell, which opens it with its
				// associated program; a Win32Exception, for example when the file is missing,
				// leads to the message below.
				Process.Start(Path.Combine(baseDirectory, Strings.manualFileName));
			}
			catch (Win32Exception)
			{
				System.Windows.MessageBox.Show(Strings.msgMissingManual + Strings.manualFileName, Strings.error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void CheckUpdatesMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The loop spins until UpdateChecker reports that its check has finished.
			while (!UpdateChecker.Checked)
			{
			}
			if (UpdateChecker.Result != null)
			{
				string changes = string.Empty;
				if (UpdateChecker.Result.Changes.Count > 0)
				{
					for (int i = 0; i < UpdateChecker.Result.Changes.Count; i++)
					{
						// Each change goes on its own line after "- ", and a separator line
						// follows. For example, two changes x and y give "\n- x\n- y\n" followed
						// by the dashes.
						changes = changes + "\n- " + UpdateChecker.Result.Changes[i].ToString();
					}
				}
				changes += "\n----------------------------------------------------------------------";
				MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show(string.Format(Strings.msgNewUpdateFound, UpdateChecker.Result.Version) + changes, Strings.information, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
				if (messageBoxResult == MessageBoxResult.Yes)
				{
					// Answering Yes opens the update's URL with the shell.
					ProcessStartInfo startInfo = new ProcessStartInfo(UpdateChecker.Result.URL);
					Process.Start(startInfo);
					return;
				}
			}
			else
			{
				System.Windows.MessageBox.Show(string.Format(Strings.msgNoNewUpdate, Assembly.GetEntryAssembly().GetName().Version.ToString()), Strings.information, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
		{
			AboutDialog aboutDialog = new AboutDialog();
			aboutDialog.ShowDialog();
		}

		private void OptionsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			OptionsDialog optionsDialog = new OptionsDialog();
			optionsDialog.ShowDialog();
		}

		private void SaveLayoutMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Both layout commands do nothing while no project is open.
			if (this.Project != null)
			{
				this.Project.Editor.SaveDockLayout();
			}
		}

		private void loadLayoutMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (this.Project != null)
			{
				this.Project.Editor.LoadDockLayout();
			}
		}

		private void HardwareReadPictures(object sender, RoutedEventArgs e)
		{
			this.Project.PlaylistEditor.ReadPlaylist();
		}

		private void HardwareWritePictures(object sender, RoutedEventArgs e)
		{
			this.Project.PlaylistEditor.WritePlaylist();
		}

        private void HardwareBackupFirmware(object sender, RoutedEventArgs e)
        {
            DlgBackupFirmware win = new DlgBackupFirmware();
            // Dispose runs in finally, so the dialog is released even if ShowDialog throws; the
            // two handlers below do the same.
            try
            {
                win.ShowDialog();
            }
            finally
            {
                win.Dispose();
            }
        }

        private void HardwareUpdateFirmware(object sender, RoutedEventArgs e)
        {
            DlgUpdateFirmware win = new DlgUpdateFirmware();
            try
            {
                win.ShowDialog();
            }
            finally
            {
                win.Dispose();
            }
        }

        private void HardwareStartupSettings(object sender, RoutedEventArgs e)
        {
            TELREVIO.Manager.DlgStartupSettings win = new TELREVIO.Manager.DlgStartupSettings();
            try
            {
                win.ShowDialog();
            }
            finally
            {
                win.Dispose();
            }
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			while (!UpdateChecker.Checked)
			{
			}
			if (UpdateChecker.Result != null)
			{
                // The result of the update check is posted to the message area instead of a
                // dialog.
                MessageManager.Instance.SetMessage(string.Format(Strings.msgNewUpdateFound, UpdateChecker.Result.Version));
			}
			else
			{
                MessageManager.Instance.SetMessage(string.Format(Strings.msgNoNewUpdate, Assembly.GetEntryAssembly().GetName().Version.ToString()));
			}
			// Index 0 of GetCommandLineArgs is the program itself, so index 1 is the first real
			// argument, such as a project file opened from the shell.
			if (Environment.GetCommandLineArgs().Length > 1)
			{
				string fileName = Environment.GetCommandLineArgs()[1];
				// The extension test is case-sensitive: only an exact match with the dot-prefixed
				// DefaultExt loads the file.
				if (Path.HasExtension(fileName) && Path.GetExtension(fileName) == "." + this.openFileDialog.DefaultExt)
				{
					// The steps below follow OpenFile, except that no save prompt is shown, only
					// IsBusy marks the busy state, and errors go to the message area.
					this.IsBusy = true;
					Project.DoEvents();
					this.RemoveOldProject(this.Project);
					try
					{
						Project.DoEvents();
						Project project = Project.Open(fileName);
						if (project == null)
						{
							this.ResetProject();
							return;
						}
						Project.DoEvents();
						this.CheckVersion(project);
						ImageManager.Instance.ChangeProjectFilePath(fileName);
						this.LoadProject(project);
						Project.DoEvents();
						this.ShowImageEditor();
						this.setCopiesOfPictureFrames();
					}
					catch (Exception ex)
					{
						this.ResetProject();
                        MessageManager.Instance.SetMessage(Strings.errLoadingProject + ": " + fileName + " <" + ex.Message + ">");
					}
					finally
					{
						GC.Collect();
						this.IsBusy = false;
					}
				}
			}
		}

		private void FileForceRenderMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Previews are regenerated only when the editor exists and the user confirms.
			if (this.Project.Editor != null && System.Windows.MessageBox.Show(TELREVIO.Core.Strings.msgConfirmForceRender, TELREVIO.Core.Strings.information, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
			{
				this.Project.Editor.CreateFramesPreviews();
			}
		}
	}
}
