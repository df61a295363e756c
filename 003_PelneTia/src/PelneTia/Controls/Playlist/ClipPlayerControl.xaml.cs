/*
 * Plays the selected clip, or every clip in the playlist in turn, by swapping preview images into
 * CanvasImagePlay on the UI thread, with optional background music. Playback blocks inside the
 * click handler and calls Project.DoEvents while it waits between frames. Stop sets the
 * stopPlayClip and stopPlayPlaylist flags, and the waiting loop checks stopPlayClip after each
 * DoEvents call. startTime and previousFrameTime are shared by playClip and both play handlers,
 * which set them before each run. The Edit button switches to the image editor on the frame whose
 * name matches the current playlist frame.
 */
using PelneTia.Models;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelneTia.Controls.Playlist
{
    /// <summary>Interaction logic for ClipPlayerControl.xaml</summary>
    public partial class ClipPlayerControl : UserControl
    {
        public ClipPlayerControl()
        {
            InitializeComponent();
        }

        private ListView imageListView;

        public ListView ImageListView
        {
            get { return imageListView; }
            set { imageListView = value; }
        }

        private Project project;

        public Project Project
        {
            get { return project; }
            set
            {
                project = value;

                LoadProject();
            }
        }
        // StopClip is used when only ONE ClipPlayer is active
        private bool stopPlayClip = false;
        // StopPlayPlaylist is used to stop the playALL over all Clips
        private bool stopPlayPlaylist = false;
        /// <summary>
        /// Time of day when playback began; the playback-time label shows how far the clock has
        /// moved past it.
        /// </summary>
        private TimeSpan startTime;
        /// <summary>
        /// Time of day at which the current frame's slot began; it moves forward by exactly one
        /// frame length per frame.
        /// </summary>
        private TimeSpan previousFrameTime;

        private MediaPlayer mediaPlayer = new MediaPlayer();

        //defintion of Delegate for update directive "CanvasImagePlay.Source = (ImageSource)clip.ListOfFrames[i].PreviewFrame.Image;"
        private delegate void EmptyDelegate();

        private void LoadProject()
        {
            // Setting the ItemsSource for Clip List binding
            this.DataContext = Project;
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ControlHelper.HideToolBarOverflow(sender as ToolBar);
        }

        /// <summary>
        /// The play canvas is shown only for the length of the run, and the static canvas comes
        /// back afterwards.
        /// </summary>
        private void PlayClip_Click(object sender, RoutedEventArgs e)
        {
            CanvasImage.Visibility = Visibility.Collapsed;
            CanvasImagePlay.Visibility = Visibility.Visible;

            // true puts the buttons into the playing state, where only Stop is enabled.
            enableButton(true);
            startMusic();
            startTime = DateTime.Now.TimeOfDay;
            previousFrameTime = startTime;
            playClip(Project.PlaylistEditor.ActualClip);
            // Taking the start time of day from the current DateTime leaves a clock value equal to
            // the time elapsed. If playback started at 10:00:00 and it is now 10:00:03.5, the
            // label shows 00:00:03.500.
            edPlaybackTime.Content = (DateTime.Now - startTime).ToString(@"HH\:mm\:ss\.ff0");
            stopMusic();
            enableButton(false);

            CanvasImage.Visibility = Visibility.Visible;
            CanvasImagePlay.Visibility = Visibility.Collapsed;
        }

        private void playClip(Clip clip)
        {
            if (clip != null)
            {
                // The frames are played RepeatCount times; a count of 0 or less shows nothing.
                for (int p = 0; p < clip.RepeatCount; p++)
                {
                    for (int i = 0; i < clip.ListOfFrames.Count; i++)
                    {
                        if (clip.ListOfFrames[i] != null)
                        {
                            if (clip.ListOfFrames[i].PreviewFrame.Image != null)
                            {
                                CanvasImagePlay.Source = clip.ListOfFrames[i].PreviewFrame.Image;
                                Project.DoEvents();
                            }
                            else
                            {
                                // A frame with no image yet is built for display and destroyed
                                // right after, so the image is held only while it is shown.
                                clip.ListOfFrames[i].PreviewFrame.CreateImage();
                                CanvasImagePlay.Source = clip.ListOfFrames[i].PreviewFrame.Image;
                                Project.DoEvents();
                                clip.ListOfFrames[i].PreviewFrame.DestroyImage();
                            }
                        }

                        // PictureDuration is in seconds; 0.5 gives a 500 ms slot.
                        TimeSpan frameDuration = TimeSpan.FromMilliseconds(clip.PictureDuration * 1000d);
                        // The loop waits until the slot has ended, sleeping 5 ms at a time and
                        // updating the label as it goes.
                        while ((previousFrameTime + frameDuration) >= DateTime.Now.TimeOfDay)
                        {
                            edPlaybackTime.Content = (DateTime.Now - startTime).ToString(@"HH\:mm\:ss\.ff0");
                            Thread.Sleep(5);
                            Project.DoEvents();
                            // Returning here also skips the image rebuild at the end of playClip.
                            // stopPlayClip is cleared so the next run can start.
                            if (stopPlayClip)
                            {
                                CanvasImage.Visibility = Visibility.Visible;
                                CanvasImagePlay.Visibility = Visibility.Collapsed;
                                stopPlayClip = false;
                                enableButton(false);
                                return;
                            }
                        }
                        // Adding the fixed length, rather than reading the clock again, stops late
                        // frames from pushing back every later frame.
                        previousFrameTime += frameDuration;
                    }
                }
                //Update canvasImage

                if (Project.PlaylistEditor.ActualPictureFrame != null)
                {
                    // The current frame's image is built again after playback.
                    Project.PlaylistEditor.ActualPictureFrame.CreateImage();
                }
            }
        }

        private void enableButton(bool state)
        {
            Btn_Stop.IsEnabled = state;
            Btn_PlayAll.IsEnabled = !state;
            Btn_Play.IsEnabled = !state;
            Edit_Frame.IsEnabled = !state;
        }

        // This object is passed to the pushframe
        private object ExitFrame(Object f)
        {
            ((System.Windows.Threading.DispatcherFrame)f).Continue = false;
            return null;
        }

        /// <summary>
        /// Both flags are set, because in Play All the clip loop checks stopPlayClip first and the
        /// playlist loop checks stopPlayPlaylist after that.
        /// </summary>
        private void StopClip_Click(object sender, RoutedEventArgs e)
        {
            stopPlayClip = true; // Terminate ONE Clip Setting StopPlayClip
            stopPlayPlaylist = true; // Terminate ONE Clip in whole Playlist Setting StopPlayPlaylist
            stopMusic();
        }

        private void PlayAll_Click(object sender, RoutedEventArgs e)
        {
            CanvasImage.Visibility = Visibility.Collapsed;
            CanvasImagePlay.Visibility = Visibility.Visible;

            enableButton(true);
            // A Stop given while a single clip played is left in this flag; it must not end this run.
            stopPlayPlaylist = false;
            // The selected clip is saved here and restored once the run ends.
            int selIndex = project.PlaylistEditor.PlayListListView.SelectedIndex;

            startMusic();
            // A single clock runs through all the clips, so frame timing carries on from one clip
            // into the next.
            startTime = DateTime.Now.TimeOfDay;
            previousFrameTime = startTime;


            for (int i = 0; i < Project.PlaylistEditor.Clip.Count; i++)
            {

                //Highlight active clip in list of clips
                project.PlaylistEditor.PlayListListView.SelectedIndex = i;
                // playClip returns early on Stop, and the check below then ends the whole playlist
                // run.
                playClip(Project.PlaylistEditor.Clip[i]);
                if (stopPlayPlaylist)
                {
                    CanvasImage.Visibility = Visibility.Visible;
                    CanvasImagePlay.Visibility = Visibility.Collapsed;
                    stopPlayPlaylist = false;
                    enableButton(false);
                    break;
                }
            }

            stopMusic();
            //reselect the previously selected item in playlist in order to not continue the playing clip after selecting a frame from the pictureview.
            project.PlaylistEditor.PlayListListView.SelectedIndex = selIndex;
            enableButton(false);

            CanvasImage.Visibility = Visibility.Visible;
            CanvasImagePlay.Visibility = Visibility.Collapsed;
        }

        private void startMusic()
        {
            // With no music file set, the clips play without sound. The file value is turned into
            // a Uri and opened fresh on each play.
            if (Project.PlaylistEditor.MusicFile != null)
            {
                mediaPlayer.Open(new Uri((Project.PlaylistEditor.MusicFile)));
                mediaPlayer.Play();
            }
        }

        private void stopMusic()
        {
            mediaPlayer.Stop();
        }

        private void EditFrame_Click(object sender, RoutedEventArgs e)
        {
            MainWindow main = (MainWindow)Application.Current.MainWindow;
            main.ShowImageEditor();

            // The playlist holds copies of frames, so the editor frame is looked up by name, and
            // it is selected only if one matches.
            PictureFrame frame = findProperPictureFrame(Project.PlaylistEditor.ActualPictureFrame);
            if (frame != null)
            {
                ImageListView.SelectedItem = frame;
                ImageListView.ScrollIntoView(ImageListView.SelectedItem);
                Project.ShowFrame(frame);
            }
        }

        /// <summary>
        /// Returns the first editor frame whose Name equals that of the copy. It returns null when
        /// the copy is null or no editor frame matches.
        /// </summary>
        private PictureFrame findProperPictureFrame(PictureFrame pictureFrameCopy)
        {
            PictureFrame result = null;

            if (pictureFrameCopy != null)
            {
                foreach (PictureFrame pictureFrame in project.Editor.Frames)
                {
                    if (pictureFrame.Name == pictureFrameCopy.Name)
                    {
                        result = pictureFrame;
                        break;
                    }
                }
            }

            return result;
        }
    }
}
