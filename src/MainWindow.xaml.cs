/*
 * Sets up the full-screen display window. It restores position, size and board font sizes from a
 * pipe-separated settings file, hands painting of the SkiaSharp host to the board renderer, and
 * opens the Tools window in the bottom-right corner of the work area. On each rendered frame, the
 * canvas is invalidated only when the board reports a change. The remaining public methods hide or
 * show the grid, move and resize the window, and return its geometry in the order the constructor
 * reads it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SkiaSharp;

namespace LorriFen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        string[] settings;

        public readonly BoardRenderer Board = new BoardRenderer();

        public MainWindow()
        {
            InitializeComponent();

            // Read settings saved with the software
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Scoreboard\ScoreBoardSettings.txt"))
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Scoreboard\ScoreBoardSettings.txt";
                string lines = File.ReadAllText(path);
                // The fields are positional: 0 width, 1 height, 2 top, 3 left, 4 team font size
                // and 9 goals font size. The font sizes are read only when the file has that many
                // fields, and fields 5 to 8 are not read here.
                settings = lines.Split('|');
                Top = Convert.ToDouble(settings[2]);
                Left = Convert.ToDouble(settings[3]);
                Width = Convert.ToDouble(settings[0]);
                Height = Convert.ToDouble(settings[1]);
                if (settings.Length > 4)
                {
                    Board.TeamsFontSize = Convert.ToDouble(settings[4]);
                }
                if (settings.Length > 9)
                {
                    Board.GoalsFontSize = Convert.ToDouble(settings[9]);
                }
            }

            // The board renderer draws every frame of the host canvas.
            skiaHost.Paint = Board.Paint;
            // Rendering fires once per WPF frame, so the check below runs at the display's refresh
            // rate.
            CompositionTarget.Rendering += CompositionTarget_Rendering;

            // hide the cursor of the mouse since this is a touch screen
            Cursor = Cursors.None;

            // Disable always on top if a debugger is attached so the
            // app can be reached in Visual Studio
            if (!Debugger.IsAttached)
            {
                Topmost = true;
            }
            else { Topmost = false; }

            // Call second window open
            var myTools = new Tools();
            // WorkArea leaves out the taskbar, so the Tools window sits just above it.
            double screenWidth = SystemParameters.WorkArea.Width;
            double screenHeight = SystemParameters.WorkArea.Height;
            // The work area's origin plus its size, less the Tools window's own size, places its
            // bottom-right corner on the work area's corner wherever the taskbar is docked.
            myTools.Top = SystemParameters.WorkArea.Top + screenHeight - myTools.Height;
            myTools.Left = SystemParameters.WorkArea.Left + screenWidth - myTools.Width;
            if (!Debugger.IsAttached)
            {
                myTools.Topmost = true;
            }
            else { myTools.Topmost = false; }
            myTools.Show();
        }

        /// <summary>
        /// Board.NeedsRedraw decides each frame whether the host is invalidated.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // The canvas only repaints when the board reports a change.
            if (Board.NeedsRedraw()) skiaHost.InvalidateVisual();
        }

        /// <summary>gridvisible: true = Grid visibility visible</summary>
        public void SetGridVisibility(bool gridvisible)
        {
            // Hidden keeps the grid's layout space while hiding the board.
            if (gridvisible == false)
            {
                MainGrid.Visibility = Visibility.Hidden;
            }
            else
                MainGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Resizes the window to the dimensions that are provided
        /// </summary>
        public void ResizeWindow(double top, double left, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Function to get the width and the height of the window and return
        /// them to the caller in a string.
        /// </summary>
        public string GetSettings()
        {
            // Width, Height, Top, Left is the same order as fields 0 to 3 that the constructor
            // reads, so this string can be stored as the start of the settings file.
            return Width.ToString() + "|" + Height.ToString() + "|" + Top.ToString() + "|" + Left.ToString();
        }
    }
}
