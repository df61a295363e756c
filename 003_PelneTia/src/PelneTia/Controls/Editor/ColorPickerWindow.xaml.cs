/*
 * Edits a colour as an "#AARRGGBB" string bound to this window, with ActualColor as the working
 * value and OldColor as the last committed one. Assigning Project seeds both from the drawing
 * canvas's default colour. Saving pushes the working colour to the canvas and hides the window.
 * Cancelling or closing restores the committed value and hides it, so one instance can be reused.
 */
using PelneTia.Models;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace PelneTia.Controls.Editor
{
    /// <summary>
    /// Interaction logic for ColorPickerWindow.xaml
    /// </summary>
    public partial class ColorPickerWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        Project project;
        /// <summary>
        /// The setter calls LoadProject at once, which reads Project.Editor, so a project with no
        /// Editor throws here.
        /// </summary>
        public Project Project
        {
            get { return project; }
            set { project = value; LoadProject(); }
        }

        string actualColor;
        public string ActualColor
        {
            get { return actualColor; }
            set { actualColor = value; OnPropertyChanged("ActualColor"); }
        }

        string oldColor;
        public string OldColor
        {
            get { return oldColor; }
            set { oldColor = value; OnPropertyChanged("OldColor"); }
        }

        public ColorPickerWindow()
        {
            InitializeComponent();
            // Binding to itself lets the XAML read ActualColor and OldColor, with PropertyChanged
            // keeping the controls in step.
            this.DataContext = this;
            ActualColor = "#FF000000";
            OldColor = "#FF000000";
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void LoadProject()
        {
            if (Project.Editor.ActualFrame != null)
            {
                Color actCol = Colors.Black;
                if (Project.Editor.DrawingCanvas != null)
                {
                    actCol = Project.Editor.DrawingCanvas.DefaultColor;
                }

                // Each channel is written as two hex digits in alpha-red-green-blue order, so
                // Colors.Black (A=255, R=G=B=0) becomes "#FF000000".
                ActualColor = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", actCol.A, actCol.R, actCol.G, actCol.B);
                // Cancel and close revert to the canvas colour, not the constructor's black.
                OldColor = ActualColor;
            }
        }

        internal void SetLocation(Window window)
        {
            double xOffset = 40;

            Left = window.Left + xOffset;
            // Bottom edges line up: an owner with Top 100 and Height 600 and this window's Height
            // 300 give Top 400.
            Top = window.Top + window.Height - Height;
        }

        private void saveColorButton_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Editor.ActualFrame != null)
            {
                // Committing first makes a later cancel return to this saved colour. With no
                // ActualFrame the click does nothing and the window stays open.
                OldColor = ActualColor;
                Color c = (Color)ColorConverter.ConvertFromString(ActualColor);
                if (Project.Editor.DrawingCanvas != null)
                    Project.Editor.DrawingCanvas.DefaultColor = c;
                Hide();
            }
        }

        private void cancelColorButton_Click(object sender, RoutedEventArgs e)
        {
            ActualColor = OldColor;
            Hide();
        }

        private void retriveColorButton_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Editor.ActualFrame != null)
            {
                // Only the working colour changes, and the canvas keeps its colour until Save.
                ActualColor = Project.Editor.ActualFrame.GetBackgroundColor();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps this instance alive for reuse, and it then behaves like
            // the Cancel button.
            e.Cancel = true;
            ActualColor = OldColor;
            Hide();
        }
    }
}
