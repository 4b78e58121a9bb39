/*
 * Runs the operator side of an LED scoreboard. It drives a shared MatchClock through halves, extra
 * time and added time, and a 200 ms DispatcherTimer repaints the countdown box, phase label and
 * Start caption from clock snapshots. Goals, scorers, team names, logos, backgrounds and penalty
 * kicks are written into the static MatchState and the main window's Board, which draws them.
 * Nearly every change ends in SaveState, which writes a SavedMatch through MatchStore. On the next
 * start Tools_Loaded offers that match back, and RestoreState rebuilds it with saving suppressed.
 * Display settings go to a pipe-separated text file, and team rosters are XML files in the Teams
 * folder.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Management;
using System.Linq;
using System.Text;
using LorriFen;

namespace LorriFen
{
    /// <summary>
    /// Interaction logic for Tools.xaml
    /// </summary>
    public partial class Tools : Window
    {
        /// <summary>
        /// The match clock, shared through MatchState.
        /// </summary>
        private readonly MatchClock clock = MatchState.Clock;

        /// <summary>
        /// Repaints the countdown while it is running.
        /// </summary>
        private DispatcherTimer timerClock = new DispatcherTimer();

        /// <summary>
        /// Assumes the first open window of the application is the main scoreboard window; if it is
        /// not, the cast leaves this null.
        /// </summary>
        private MainWindow mainwind = Application.Current.Windows[0] as MainWindow;

        /// <summary>
        /// The clock as last shown in the timer box; the box is only re-read when it was edited separately.
        /// </summary>
        private string lastShownTime = "00:00";

        /// <summary>
        /// A changed timer box is applied on the next Start; while running, the countdown owns the box.
        /// </summary>
        private bool isTimerChanged;

        /// <summary>
        /// Suppresses saving the match while restoring it from disk.
        /// </summary>
        private bool restoring;

        /// <summary>
        /// File paths of the chosen logos - so the match can be restored from disk.
        /// </summary>
        private string logo1Path, logo2Path, leagueLogoPath;

        /// <summary>
        /// Whether the league logo was removed with the X button.
        /// </summary>
        private bool leagueLogoRemoved;

        /// <summary>
        /// The full rosters picked with the Team 1 and Team 2 buttons. They are handed to the
        /// scorer dialog after a goal and stay null until a team is picked.
        /// </summary>
        public Team SelectedTeam1, SelectedTeam2;

        /// <summary>
        /// File name of the chosen background (mp4 media, or an absolute path of a picked image) - so the match can be restored.
        /// </summary>
        private string backgroundFile;

        /// <summary>
        /// The constructor reads the activation key and saved settings, pushes the initial names,
        /// logos and background to the board, and loads the team list. Resuming a previous match
        /// waits for Loaded.
        /// </summary>
        public Tools()
        {
            // Must run first, because every control used below is created here.
            InitializeComponent();
            //---
            this.Title = this.Title.Replace("#####", System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString());
            //---
            txtSerialNumber.Text = Utils.GetSerialNumber(Utils.GetFirstDiskDriveSerial()) + "";
            //---
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Scoreboard"))
            {
                // Key, settings, match and team files all live under this folder, so it is created
                // before anything is read from it.
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Scoreboard");
            }
            //---
            #region Reading hw activation code....
            if(File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Scoreboard\\key.txt"))
            {
                // The key saved by an earlier activation is compared with the key computed from
                // this machine's disk serial. Only a match hides the activation box and marks the
                // copy registered.
                long intCode = Utils.GetActivationKey(Utils.GetSerialNumber(Utils.GetFirstDiskDriveSerial()));
                long intFile = Convert.ToInt64(File.ReadAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Scoreboard\\key.txt"));
                if(intCode == intFile)
                {
                    groupboxActivation.Visibility = Visibility.Hidden;
                    lblRegistration.Content = "Registered";
                    Utils.isRegistered = true;
                }
            }
            if(System.Diagnostics.Debugger.IsAttached)
            {
                groupboxActivation.Visibility = Visibility.Hidden;
                lblRegistration.Content = "Registered";
                Utils.isRegistered = true;
            }
            
            #endregion
            //---
            txtPlayerWidth.Text = mainwind.Width + "";
            // Main window size and position are the fallback values. A NaN Top or Left, meaning
            // the window was never placed explicitly, is shown as 0.
            txtPlayerHeight.Text = mainwind.Height + "";

            if (double.IsNaN(mainwind.Top) == false)
            {
                txtPlayerOfsetTop.Text = mainwind.Top + "";
            }
            else
            {
                txtPlayerOfsetTop.Text = "0";
            }
            if (double.IsNaN(mainwind.Left) == false)
            {
                txtPlayerOfsetLeft.Text = mainwind.Left + "";
            }
            else
            {
                txtPlayerOfsetLeft.Text = "0";
            }
            //---
            txtTeamsFontSize.Text = "9";
            txtGoalsFontSize.Text = "7";
            //---
            txt1stperiod.Text = "45";
            txt2ndperiod.Text = "90";
            txt3rdperiod.Text = "105";
            txt4thperiod.Text = "120";
            //---
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Scoreboard\\ScoreBoardSettings.txt"))
            {
                // The settings line is split on '|' as width|height|top|left|teams font|4 period
                // marks|goals font|goal text|animation flag. Each count check only reads fields
                // the line actually has, so shorter files from fewer fields still load.
                string[] strSettings = File.ReadAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Scoreboard\\ScoreBoardSettings.txt").Split('|');

                // More than 3 fields means at least the four size and position values are present.
                if (strSettings.Count() > 3)
                {
                    txtPlayerOfsetTop.Text = strSettings[2];
                    txtPlayerOfsetLeft.Text = strSettings[3];
                    txtPlayerWidth.Text = strSettings[0];
                    txtPlayerHeight.Text = strSettings[1];
                }
                if (strSettings.Count() > 4)
                {
                    double number = Convert.ToDouble(strSettings[4]);
                    txtTeamsFontSize.Text = number + "";
                }
                // More than 8 fields means all four period marks, indexes 5 to 8, are present.
                if (strSettings.Count() > 8)
                {
                    txt1stperiod.Text = strSettings[5];

                    txt2ndperiod.Text = strSettings[6];

                    txt3rdperiod.Text = strSettings[7];

                    txt4thperiod.Text = strSettings[8];
                }
                if (strSettings.Count() > 9)
                {
                    txtGoalsFontSize.Text = strSettings[9];
                }
                // A blank saved goal text keeps the text that the box already has.
                if (strSettings.Count() > 10 && strSettings[10].Trim() != "")
                {
                    //---
                    txtGoalText.Text = strSettings[10];
                    //---
                }
                if (strSettings.Count() > 11)
                {
                    // Only "0" turns the goal animation off; any other value leaves it on.
                    chkGoalAnimation.IsChecked = strSettings[11] != "0";
                }
            }
            // The period marks go into the clock before the first display update, so the phase
            // names are already correct when the window opens.
            if (!ApplyPeriods())
            {
                //an invalid saved period layout falls back to the defaults
                txt1stperiod.Text = "45"; txt2ndperiod.Text = "90"; txt3rdperiod.Text = "105"; txt4thperiod.Text = "120";
                ApplyPeriods();
            }

            // The tick only repaints and enforces the unregistered limit. The clock keeps its own
            // time, so the 200 ms interval affects only how often the box refreshes.
            timerClock.Tick += timerClock_Tick;
            timerClock.Interval = TimeSpan.FromMilliseconds(200);

            // Pushes what the XAML defaults show into MatchState and the board, so the display
            // matches the tools window before anything is edited.
            mainwind.Board.GoalText = txtGoalText.Text;
            MatchState.Team1Name = txtTeam1name.Text;
            MatchState.Team2Name = txtTeam2name.Text;
            mainwind.Board.Logo1 = SkiaUtil.FromImageSource(imgTeam1.Source);
            mainwind.Board.Logo2 = SkiaUtil.FromImageSource(imgTeam2.Source);
            mainwind.Board.LeagueLogo = SkiaUtil.FromImageSource(imgLeagueLogo.Source);
            // The default background is the bundled video "1.mp4". SetBackground also records it,
            // so a restored match with the same background is not reloaded.
            SetBackground(new Uri("1.mp4", UriKind.Relative));
            //---
            List<ShortTeam> tmlst = GetTeams();
            // The grid lists every saved team by ID and name.
            gridTeams.ItemsSource = tmlst;
            UpdateClockDisplay();
            UpdatePenaltyDisplay();
            // The resume offer waits for Loaded, so its message box can be owned by a visible
            // window.
            Loaded += Tools_Loaded;
        }
        //---
        private List<ShortTeam> GetTeams()
        {
            //---
            List<ShortTeam> tmlst = new List<ShortTeam>();
            //---
            string[] teams = new string[]{};
            // Each file in the Teams folder is read as a ShortTeam. Because ShortTeam carries
            // XmlRoot("Team"), the full team files deserialize into it, and XmlSerializer skips
            // the roster and picture elements. A missing folder yields an empty list.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Scoreboard\\Teams";
            if (Directory.Exists(path))
                teams = Directory.GetFiles(path);
            //---
            foreach (string team in teams)
            {
                ShortTeam tm = new ShortTeam();
                XmlSerializer deserializer = new XmlSerializer(typeof(ShortTeam));
                StreamReader file = new System.IO.StreamReader(team);
                // A file that is not a team document is left out of the list; the reader is
                // closed either way.
                try { tm = (ShortTeam)deserializer.Deserialize(file); }
                catch (InvalidOperationException) { continue; }
                finally { file.Close(); }
                //---
                tmlst.Add(tm);
                //---
            }
            //---
            return tmlst;
            //---
        }
        //---
        //parses the 4 period textboxes into the period marks of the match clock
        private bool ApplyPeriods()
        {
            // All four boxes must parse as integers, otherwise the method returns false without
            // touching the clock. Whether the marks are accepted, for example 45, 90, 105, 120, is
            // decided by the clock's SetMarks.
            if (!int.TryParse(txt1stperiod.Text, out int p1) || !int.TryParse(txt2ndperiod.Text, out int p2)
                || !int.TryParse(txt3rdperiod.Text, out int p3) || !int.TryParse(txt4thperiod.Text, out int p4))
            {
                return false;
            }

            return clock.SetMarks(new int[] { p1, p2, p3, p4 });
        }
        //---
        private void SetBackground(Uri file)
        {
            // The original string is kept for SaveState. It is a media name such as "1.mp4" or an
            // absolute path from the file picker.
            backgroundFile = file.OriginalString;
            Brush newBackground;

            // The choice is made by file extension only. An mp4 becomes a looping video painted at
            // 80 % opacity; anything else is loaded as a bitmap at 50 % opacity.
            if (file.OriginalString.EndsWith("mp4", StringComparison.OrdinalIgnoreCase))
            {
                MediaTimeline timeline = new MediaTimeline(file) { RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever };
                MediaPlayer player = new MediaPlayer();
                player.Clock = timeline.CreateClock();
                // The video is drawn into a rectangle sized to the main window at the time of the
                // call.
                DrawingBrush brush = new DrawingBrush(new VideoDrawing() { Rect = new System.Windows.Rect(0, 0, mainwind.Width, mainwind.Height), Player = player });
                brush.Opacity = 0.8;
                newBackground = brush;
            }
            else
            {
                ImageBrush brush = new ImageBrush(new BitmapImage(file));
                brush.Opacity = 0.5;
                newBackground = brush;
            }

            // A video background that is replaced is stopped and closed, so it no longer decodes.
            // Close is refused while a clock drives the player, so the clock is detached first.
            MediaPlayer previous = ((mainwind.Background as DrawingBrush)?.Drawing as VideoDrawing)?.Player;
            if (previous != null) { previous.Clock.Controller.Stop(); previous.Clock = null; previous.Close(); }
            mainwind.Background = newBackground;
        }
        //--------- timing controls ---------
        public void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The typed time is only used when the box was edited while stopped and now
                // differs from what the clock last showed. Unparseable text is ignored, and the
                // clock resumes from its own time.
                if (isTimerChanged)
                {
                    isTimerChanged = false;
                    if (txtTime.Text != lastShownTime && TryParseTime(txtTime.Text, out TimeSpan entered))
                    {
                        clock.SetTime(entered);
                    }
                }
                // The clock is started before the repaint timer, so the first repaint already
                // shows it running. SaveState then records the running state for resuming.
                clock.Start();
                timerClock.Start();
                UpdateClockDisplay();
                SaveState();
            }
            catch (Exception) { }
        }
        //---
        public void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            clock.Pause();
            timerClock.Stop();
            UpdateClockDisplay();
            SaveState();
        }
        //---
        public void BtnEndPeriod_Click(object sender, RoutedEventArgs e)
        {
            clock.EndPeriod();
            // Ending a period may leave the clock running, so the repaint timer is stopped only
            // when the clock itself has stopped.
            if (!clock.IsRunning)
                timerClock.Stop();
            UpdateClockDisplay();
            SaveState();
        }
        //---
        //accepts plain "mm" as well as "m:ss"
        private static bool TryParseTime(string text, out TimeSpan time)
        {
            time = TimeSpan.Zero;
            string[] parts = text.Split(':');
            // "12" gives 12:00 and "7:30" gives 7:30. Minutes have no upper bound, so "90" is 90
            // minutes. More than one colon, a negative part or seconds above 59 fail. An empty
            // text fails because the single empty part does not parse.
            if (parts.Length > 2 || !int.TryParse(parts[0].Trim(), out int minutes) || minutes < 0) return false;
            int seconds = 0;
            if (parts.Length > 1)
            {
                if (!int.TryParse(parts[1].Trim(), out seconds) || seconds < 0 || seconds > 59) return false;
            }
            time = TimeSpan.FromMinutes(minutes) + TimeSpan.FromSeconds(seconds);
            return true;
        }
        //---
        void timerClock_Tick(object sender, EventArgs e)
        {
            // The repaint comes first, so the box already shows the last value when the limit
            // below stops the clock.
            UpdateClockDisplay();
            //not registered - the countdown stops after 30 minutes
            if (!Utils.isRegistered && clock.IsRunning && clock.GetSnapshot().Total > new TimeSpan(0, 30, 0))
            {
                clock.Pause();
                timerClock.Stop();
                UpdateClockDisplay();
                MessageBox.Show("Not registered version - timer is limited to 30 minutes.");
            }
        }
        //---
        //repaints the countdown box and the match phase
        private void UpdateClockDisplay()
        {
            // lastShownTime is updated on every repaint; BtnStart compares the box with it to tell
            // an operator edit from a repaint. The box is only rewritten when the text differs.
            ClockSnapshot snap = clock.GetSnapshot();
            string shown = MatchClock.Format(snap.Main);
            lastShownTime = shown;
            if (txtTime.Text != shown) txtTime.Text = shown;

            lblPhase.Text = GetPhaseName(snap);
            txtStartCaption.Text = GetStartCaption(snap);
        }
        //---
        private static string GetPhaseName(ClockSnapshot snap)
        {
            // Both arrays are indexed by snap.Period, so the clock's periods run from 0 to 3 in
            // the same order.
            string[] periods = new string[] { "1st half", "2nd half", "Extra time 1", "Extra time 2" };
            string[] ended = new string[] { "Half-time", "Full time", "Extra time break", "End of extra time" };

            if (snap.Pristine) return "Pre-match";
            if (snap.PeriodEnded) return ended[snap.Period];

            //the added time follows the period name
            string phase = periods[snap.Period];
            // During added time the formatted added span follows the name, as in "2nd half +" and
            // then the added time.
            if (snap.InAddedTime)
            {
                phase += " +" + MatchClock.Format(snap.Added);
            }
            if (!snap.IsRunning) phase += " (paused)";
            return phase;
        }
        //---
        //the caption sitting in the Start button
        private static string GetStartCaption(ClockSnapshot snap)
        {
            // After a period ends, "Next" appears only if another period follows. While running,
            // "Next" appears in added time with a later period. A stopped clock shows "Start"
            // before kick-off and "Resume" after it.
            if (snap.PeriodEnded) return snap.HasNextPeriod ? "Next" : "Start";
            if (snap.IsRunning) return (snap.InAddedTime && snap.HasNextPeriod) ? "Next" : "Start";
            return snap.Pristine ? "Start" : "Resume";
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing the operator window also closes the scoreboard window.
            mainwind.Close();
        }

        private void TxtTime_KeyDown(object sender, KeyEventArgs e)
        {
            // Only edits made while stopped count. While running, the countdown keeps overwriting
            // the box, so keystrokes there are ignored.
            if (!clock.IsRunning) isTimerChanged = true;
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            SetBackground(new Uri(rb.Content.ToString(), UriKind.Relative));
            SaveState();
        }
        //---
        //-------- scoreboard control ---------
        //interactive = clicked on the tools window; remote changes come through RemoteChangeScore
        private void ChangeScore(int team, int delta, bool interactive)
        {
            // The count is read from MatchState, the same store the board and SaveState use, so
            // the labels are only a copy.
            int current = team == 1 ? MatchState.Score1 : MatchState.Score2;

            if (delta > 0)
            {
                // Copies that are not registered cannot go above 2 goals: at a current count of 2
                // the increment is refused. Only clicks in this window get the message.
                if (Utils.isRegistered == false && current > 1)
                {
                    if (interactive) MessageBox.Show("Not registered version - maximal 2 goals per team");
                    return;
                }
                current++;
            }
            else
            {
                // Decrements stop at zero, so a score never goes negative.
                if (current == 0) return;
                current--;
            }

            if (team == 1)
            {
                MatchState.Score1 = current;
                lblTeam1Result.Content = current.ToString();
            }
            else
            {
                MatchState.Score2 = current;
                lblTeam2Result.Content = current.ToString();
            }

            if (delta > 0)
            {
                // The goal minute is read before the scorer dialog opens, so the time spent
                // picking a player does not move it.
                string minute = clock.GetSnapshot().GoalMinute;
                mainwind.Board.GoalText = txtGoalText.Text;
                mainwind.Board.TriggerGoal(team, chkGoalAnimation.IsChecked == true);
                // The goal is saved before the modal scorer dialog. The save at the end records
                // the scorer text, which AskScorer writes into MatchState.
                SaveState();

                Team scoring = team == 1 ? SelectedTeam1 : SelectedTeam2;
                // The scorer is only asked for a click in this window and a team whose roster
                // AllPlayers accepts.
                if (interactive && AllPlayers.HasPlayers(scoring))
                {
                    AskScorer(team, scoring, minute);
                }
            }

            SaveState();
        }
        //---
        //enters the scorer into the team's own box - plain editable text, one name per line
        private void AskScorer(int team, Team scoring, string minute)
        {
            AllPlayers window = new AllPlayers(scoring, minute + "'  " + scoring.Name);
            window.Owner = this;
            window.ShowDialog();
            // A null selectedPlayer means the dialog closed without a choice; the goal still
            // counts, only unnamed.
            if (window.selectedPlayer == null) return;

            TextBox box = team == 1 ? txtTeam1Goals : txtTeam2Goals;
            // Each entry reads as the minute, an apostrophe and the player's display name, one
            // goal per line with CRLF breaks.
            string entry = minute + "' " + AllPlayers.DisplayName(window.selectedPlayer);
            if (box.Text != "")
                box.Text += "\r\n" + entry;
            else
                box.Text = entry;

            // Both teams are copied, so MatchState always matches both boxes whichever one
            // changed.
            MatchState.Goals1 = txtTeam1Goals.Text;
            MatchState.Goals2 = txtTeam2Goals.Text;
        }
        //---
        //a score change from outside the tools window - without asking for the scorer
        public void RemoteChangeScore(int team, int delta)
        {
            // Remote changes never show the registration message or the scorer dialog, because
            // interactive is false.
            ChangeScore(team, delta, false);
        }
        //---
        public void BtnTeamResult1Up_Click(object sender, RoutedEventArgs e)
        {
            ChangeScore(1, 1, true);
        }
        public void BtnTeamResult1Down_Click(object sender, RoutedEventArgs e)
        {
            ChangeScore(1, -1, true);
        }
        public void BtnTeamResult2Up_Click(object sender, RoutedEventArgs e)
        {
            ChangeScore(2, 1, true);
        }
        public void BtnTeamResult2Down_Click(object sender, RoutedEventArgs e)
        {
            ChangeScore(2, -1, true);
        }

        private void TxtTeam1name_KeyUp(object sender, KeyEventArgs e)
        {
            // Every key release updates the board's name and saves, so a restart resumes with the
            // text as typed.
            MatchState.Team1Name = txtTeam1name.Text;
            SaveState();
        }
        private void TxtTeam2name_KeyUp(object sender, KeyEventArgs e)
        {
            MatchState.Team2Name = txtTeam2name.Text;
            SaveState();
        }
        //---
        internal static string PickPngFile()
        {
            OpenFileDialog file = new OpenFileDialog();
            file.Filter = "Image files (*.png)|*.png";
            file.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Returns null when the dialog is cancelled; the callers then change nothing.
            if (file.ShowDialog() != true) return null;
            return file.FileName;
        }
        //---
        private void SetLogoFromFile(int which, string path)
        {
            // 1 and 2 are the team logos; any other value sets the league logo. The path is
            // remembered so a restored match can load the same file again.
            BitmapImage bmp = new BitmapImage(new Uri(path));
            if (which == 1)
            {
                imgTeam1.Source = bmp;
                mainwind.Board.Logo1 = SkiaUtil.FromImageSource(bmp);
                logo1Path = path;
            }
            else if (which == 2)
            {
                imgTeam2.Source = bmp;
                mainwind.Board.Logo2 = SkiaUtil.FromImageSource(bmp);
                logo2Path = path;
            }
            else
            {
                imgLeagueLogo.Source = bmp;
                mainwind.Board.LeagueLogo = SkiaUtil.FromImageSource(bmp);
                leagueLogoPath = path;
                // Picking a league logo undoes an earlier removal with the X button.
                leagueLogoRemoved = false;
            }
        }
        //---
        private void BtnTeam1Logo_Click(object sender, RoutedEventArgs e)
        {
            string path = PickPngFile();
            if (path != null) { SetLogoFromFile(1, path); SaveState(); }
        }
        //---
        private void BtnTeam2Logo_Click(object sender, RoutedEventArgs e)
        {
            string path = PickPngFile();
            if (path != null) { SetLogoFromFile(2, path); SaveState(); }
        }
        //---
        private void BtnLeagueLogo_Click(object sender, RoutedEventArgs e)
        {
            string path = PickPngFile();
            if (path != null) { SetLogoFromFile(3, path); SaveState(); }
        }
        //---
        private void BtnCustomBackground_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog file = new OpenFileDialog();
            file.Filter = "Image files (*.jpg;*.jpeg)|*.jpg;*.jpeg|Video files (*.mp4)|*.mp4";
            file.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (file.ShowDialog() == true)
            {
                // An absolute file Uri. SetBackground picks video or image by the extension, so
                // both filter choices work.
                SetBackground(new Uri(file.FileName));
                SaveState();
            }
        }
        //---
        private void BtnApplySettings_Click(object sender, RoutedEventArgs e)
        {
            // ResizeWindow takes top and left before width and height, which is a different order
            // from the settings file.
            double left = Convert.ToDouble(txtPlayerOfsetLeft.Text);
            double top = Convert.ToDouble(txtPlayerOfsetTop.Text);
            double width = Convert.ToDouble(txtPlayerWidth.Text);
            double height = Convert.ToDouble(txtPlayerHeight.Text);
            mainwind.Board.TeamsFontSize = Convert.ToDouble(txtTeamsFontSize.Text);
            mainwind.Board.GoalsFontSize = Convert.ToDouble(txtGoalsFontSize.Text);
            mainwind.Board.GoalText = txtGoalText.Text;
            mainwind.ResizeWindow(top, left, width, height);
            // The clock's previous marks are not reset here. After a rejected layout only the
            // message is shown, and the display is repainted in both cases.
            if (!ApplyPeriods())
            {
                MessageBox.Show("Period times have to be whole minutes in ascending order (for example 45, 90, 105, 120).");
            }
            UpdateClockDisplay();
        }
        //---
        private void BtnDorreren_Click(object sender, RoutedEventArgs e)
        {
            // Opens the default mail program with the serial number in the body, so the activation
            // key can be requested.
            System.Diagnostics.Process.Start("mailto:registration@scoreboard.example?subject=registration&body=" + txtSerialNumber.Text);
        }
        //---
        private void BtnActivation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                long key;
                // The key must parse as a long and the serial as an int. Any exception in between,
                // such as a serial that does not fit an int, leaves the copy unregistered without
                // a message.
                if (!long.TryParse(txtActivationKey.Text, out key)) { MessageBox.Show("Activation key error."); return; }
                long intCode = Utils.GetActivationKey(Convert.ToInt32(txtSerialNumber.Text));
                if (key == intCode)
                {
                    Utils.isRegistered = true;
                    MessageBox.Show("Activation successfull.");
                    // The key is saved as text, so the constructor can compare it with this
                    // machine's key on the next start.
                    File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Scoreboard\\key.txt", key.ToString());
                    groupboxActivation.Visibility = Visibility.Hidden;
                    lblRegistration.Content = "Registered";
                }
                else
                {
                    MessageBox.Show("Wrong activation key.");
                    return;
                }
            }
            catch
            {
                Utils.isRegistered = false;
                return;
            }
        }
        //---
        //the main window supplies the size and position fields; the match values follow
        private void BtnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            // GetSettings of the main window supplies the width, height, top and left fields that
            // the constructor reads from indexes 0 to 3. The fields from index 4 on are added here
            // in the order the constructor expects.
            string settings = mainwind.GetSettings() + "|" + txtTeamsFontSize.Text;

            settings += "|" + txt1stperiod.Text + "|" + txt2ndperiod.Text + "|" + txt3rdperiod.Text + "|" + txt4thperiod.Text;
            settings += "|" + txtGoalsFontSize.Text;
            // The goal text loses any '|' so the split on load keeps every later field at its
            // index.
            settings += "|" + txtGoalText.Text.Replace("|", "").Trim();
            settings += "|" + (chkGoalAnimation.IsChecked == true ? "1" : "0");

            File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Scoreboard\\ScoreBoardSettings.txt", settings);
        }
        //---
        private void TxtGoalText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The guard keeps the handler from touching the board when the main window or its
            // board is not available.
            if (mainwind != null && mainwind.Board != null)
                mainwind.Board.GoalText = txtGoalText.Text;
        }
        //---
        //the X button - removes the league logo from the board
        private void BtnXLogo_Click(object sender, RoutedEventArgs e)
        {
            // RestoreState also calls this with null arguments. The removal flag is what SaveState
            // stores, so the logo stays off after a restart.
            imgLeagueLogo.Source = null;
            mainwind.Board.LeagueLogo = null;
            leagueLogoPath = null;
            leagueLogoRemoved = true;
            SaveState();
        }

        private void btnAddTeam_Click(object sender, RoutedEventArgs e)
        {
            //---
            Team tm = new Team();
            // A new team starts with 11 main players numbered 1 to 11 and 3 additional players
            // numbered 1 to 3, as "Player n".
            tm.MainPlayers = new List<Player>();
            tm.AdditionalPlayers = new List<Player>();
            //---
            for (int i = 1; i < 12; i++)
            {
                Player p = new Player();
                p.Number = i + "";
                p.Name = "Player " + i;
                tm.MainPlayers.Add(p);
            }
            //---
            for (int i = 1; i < 4; i++)
            {
                Player p = new Player();
                p.Number = i + "";
                p.Name = "Player " + i;
                tm.AdditionalPlayers.Add(p);
            }
            //---
            LorriFen.Team teamDetails = new LorriFen.Team(tm);
            //---
            double WindowWidth = SystemParameters.WorkArea.Width;
            double WindowHeight = SystemParameters.WorkArea.Height;
            //---
            teamDetails.Top = SystemParameters.WorkArea.Top + WindowHeight - teamDetails.Height;
            // The editor window opens modal and on top at the bottom-right corner of the work
            // area.
            teamDetails.Left = SystemParameters.WorkArea.Left + WindowWidth - teamDetails.Width;
            teamDetails.Topmost = true;
            teamDetails.ShowDialog();
            //---
            List<ShortTeam> tmlst = GetTeams();
            gridTeams.ItemsSource = tmlst;
        }
        //---
        private void gridTeams_AutoGeneratedColumns(object sender, EventArgs e)
        {
            // The first generated column holds the ID from ShortTeam; it stays in the item for the
            // Edit and Team buttons but is hidden.
            gridTeams.Columns[0].Visibility = Visibility.Collapsed;
        }
        //--------
        private void btnEditTeam_Click(object sender, RoutedEventArgs e)
        {
            //---
            if (gridTeams.SelectedItem == null) return;
            //---
            try
            {
                // Team files are named by ID with an .xml extension. Read errors and
                // deserialization errors are shown as a message instead of ending the handler.
                ShortTeam selected = (ShortTeam)gridTeams.SelectedItem;
                //---
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Scoreboard\\Teams";
                //---
                string xmlinn = File.ReadAllText(path + "\\" + selected.ID + ".xml");
                //---
                Team tm = null;
                //---
                XmlSerializer deserializer = new XmlSerializer(typeof(Team));
                using (TextReader reader = new StringReader(xmlinn))
                {
                    tm = (Team)deserializer.Deserialize(reader);
                }
                //---
                LorriFen.Team teamDetails = new LorriFen.Team(tm);
                //---
                double WindowWidth = SystemParameters.WorkArea.Width;
                double WindowHeight = SystemParameters.WorkArea.Height;
                //---
                teamDetails.Top = SystemParameters.WorkArea.Top + WindowHeight - teamDetails.Height;
                teamDetails.Left = SystemParameters.WorkArea.Left + WindowWidth - teamDetails.Width;
                teamDetails.Topmost = true;
                teamDetails.ShowDialog();
                //---
                List<ShortTeam> tmlst = GetTeams();
                gridTeams.ItemsSource = tmlst;
                //---
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            //---
        }
        //--------
        private void btnTeam1Team_Click(object sender, RoutedEventArgs e)
        {
            //---
            if (gridTeams.SelectedItem == null) return;
            //---
            try
            {
                // The selected grid row decides the team; the Tag field of the label, set in
                // SelectTeam, keeps its ID for SaveState.
                SelectTeam(1, ((ShortTeam)gridTeams.SelectedItem).ID);
                SaveState();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            //---
        }
        //--------
        private void btnTeam2Team_Click(object sender, RoutedEventArgs e)
        {
            //---
            if (gridTeams.SelectedItem == null) return;
            //---
            try
            {
                SelectTeam(2, ((ShortTeam)gridTeams.SelectedItem).ID);
                SaveState();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            //---
        }
        //---
        //takes a team off the serialized team file, with name and logo
        private void SelectTeam(int team, string id)
        {
            // The full Team is read here, with roster and picture, unlike the ShortTeam rows in
            // the grid.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Scoreboard\\Teams";
            string xmlinn = File.ReadAllText(path + "\\" + id + ".xml");

            Team tm = null;
            XmlSerializer deserializer = new XmlSerializer(typeof(Team));
            using (TextReader reader = new StringReader(xmlinn))
            {
                tm = (Team)deserializer.Deserialize(reader);
            }

            var bitmaptm = new System.Windows.Media.Imaging.BitmapImage();
            bitmaptm.BeginInit();
            // The team logo is stored in the file as Base64 image data and decoded into a bitmap
            // in memory.
            bitmaptm.StreamSource = new MemoryStream(Convert.FromBase64String(tm.Picture));
            bitmaptm.EndInit();

            if (team == 1)
            {
                SelectedTeam1 = tm;
                imgTeam1.Source = bitmaptm;
                mainwind.Board.Logo1 = SkiaUtil.FromImageSource(imgTeam1.Source);
                // The logo now comes from the team file, so any logo path picked earlier is
                // cleared and no longer restored.
                logo1Path = null;
                txtTeam1name.Text = tm.Name;
                MatchState.Team1Name = txtTeam1name.Text;
                lblTeam1Team.Content = txtTeam1name.Text;
                // The label's Tag keeps the team ID; SaveState stores it and RestoreState
                // reselects the team by it.
                lblTeam1Team.Tag = id;
            }
            else
            {
                SelectedTeam2 = tm;
                imgTeam2.Source = bitmaptm;
                mainwind.Board.Logo2 = SkiaUtil.FromImageSource(imgTeam2.Source);
                logo2Path = null;
                txtTeam2name.Text = tm.Name;
                MatchState.Team2Name = txtTeam2name.Text;
                lblTeam2Team.Content = txtTeam2name.Text;
                lblTeam2Team.Tag = id;
            }
        }
        //--------
        private void txtTeam1Goals_KeyUp(object sender, KeyEventArgs e)
        {
            // Hand edits to the scorer list are saved on every key release, in the same way as
            // scorers added after a goal.
            MatchState.Goals1 = txtTeam1Goals.Text;
            SaveState();
        }
        //---
        private void txtTeam2Goals_KeyUp(object sender, KeyEventArgs e)
        {
            MatchState.Goals2 = txtTeam2Goals.Text;
            SaveState();
        }
        //---
        //resets the match clock; teams, score and background stay as they are
        private void btnResetTime_Click(object sender, RoutedEventArgs e)
        {
            // Only the clock state is reset. A time edited into the box but not yet started is
            // dropped by clearing the change flag.
            clock.Reset();
            isTimerChanged = false;
            UpdateClockDisplay();
            SaveState();
        }
        //--------
        //the two shootout rows differ only by the team they score for - the button is told by its Tag
        private static int TeamOf(object sender)
        {
            // A Tag of "2" means team 2; any other Tag, including none, means team 1.
            return Convert.ToString(((FrameworkElement)sender).Tag) == "2" ? 2 : 1;
        }
        //---
        private void AddPenalty(int team, char kick)
        {
            // Kicks are kept in order as characters, '1' for scored and '0' for missed; "110" is
            // two goals then a miss.
            if (team == 1) MatchState.Penalties1 += kick;
            else MatchState.Penalties2 += kick;

            // Recording any kick turns the shootout display on, even if the check box was off.
            MatchState.PenaltiesActive = true;
            UpdatePenaltyDisplay();
            SaveState();
        }
        //---
        private void BtnPenGoal_Click(object sender, RoutedEventArgs e)
        {
            AddPenalty(TeamOf(sender), '1');
        }
        //---
        private void BtnPenMiss_Click(object sender, RoutedEventArgs e)
        {
            AddPenalty(TeamOf(sender), '0');
        }
        //---
        private void BtnPenUndo_Click(object sender, RoutedEventArgs e)
        {
            if (TeamOf(sender) == 1)
            {
                string kicks = MatchState.Penalties1;
                // Removes only the last kick of that team; with no kicks it does nothing.
                if (kicks.Length > 0) MatchState.Penalties1 = kicks.Substring(0, kicks.Length - 1);
            }
            else
            {
                string kicks = MatchState.Penalties2;
                if (kicks.Length > 0) MatchState.Penalties2 = kicks.Substring(0, kicks.Length - 1);
            }

            UpdatePenaltyDisplay();
            SaveState();
        }
        //---
        private void BtnPenClear_Click(object sender, RoutedEventArgs e)
        {
            MatchState.Penalties1 = "";
            MatchState.Penalties2 = "";
            UpdatePenaltyDisplay();
            SaveState();
        }
        //---
        private void ChkPenalties_Click(object sender, RoutedEventArgs e)
        {
            // Switching the shootout off keeps the recorded kicks, so switching it back on shows
            // them again.
            MatchState.PenaltiesActive = chkPenalties.IsChecked == true;
            UpdatePenaltyDisplay();
            SaveState();
        }
        //---
        //the shootout kicks - ● a kick in, ✕ a kick missed
        private static string KicksText(string kicks)
        {
            StringBuilder text = new StringBuilder();
            foreach (char kick in kicks)
            {
                if (text.Length > 0) text.Append(' ');
                // Any character other than '1' is drawn as a miss; "110" becomes "● ● ✕".
                text.Append(kick == '1' ? '●' : '✕');
            }
            return text.ToString();
        }
        //---
        private void UpdatePenaltyDisplay()
        {
            // The check box is set from MatchState, so a kick recorded while it was off ticks it.
            // Each label is written only when its text changes.
            if (chkPenalties.IsChecked != MatchState.PenaltiesActive)
                chkPenalties.IsChecked = MatchState.PenaltiesActive;

            // The totals come from MatchState.CountScored on the kick strings, not from a separate
            // counter.
            string scored = MatchState.CountScored(MatchState.Penalties1).ToString();
            if (lblPen1.Text != scored) lblPen1.Text = scored;

            scored = MatchState.CountScored(MatchState.Penalties2).ToString();
            if (lblPen2.Text != scored) lblPen2.Text = scored;

            string kicks = KicksText(MatchState.Penalties1);
            if (lblPenKicks1.Text != kicks) lblPenKicks1.Text = kicks;

            kicks = KicksText(MatchState.Penalties2);
            if (lblPenKicks2.Text != kicks) lblPenKicks2.Text = kicks;
        }
        //--------
        private void SaveState()
        {
            // While RestoreState is running, the many handlers it calls would save a half-rebuilt
            // match; this flag suppresses those saves until the final one.
            if (restoring) return;

            // The clock is saved as period, ended flag, elapsed ticks and running flag; SavedAtUtc
            // lets the next start compute how long ago this was.
            ClockState clk = clock.GetState();
            MatchStore.Save(new SavedMatch
            {
                SavedAtUtc = DateTime.UtcNow,
                Score1 = MatchState.Score1,
                Score2 = MatchState.Score2,
                Team1Name = MatchState.Team1Name,
                Team2Name = MatchState.Team2Name,
                Goals1 = MatchState.Goals1,
                Goals2 = MatchState.Goals2,
                Team1Id = lblTeam1Team.Tag as string,
                Team2Id = lblTeam2Team.Tag as string,
                Logo1Path = logo1Path,
                Logo2Path = logo2Path,
                LeagueLogoPath = leagueLogoPath,
                LeagueLogoRemoved = leagueLogoRemoved,
                Background = backgroundFile,
                Period = clk.Period,
                PeriodEnded = clk.PeriodEnded,
                ElapsedTicks = clk.Elapsed.Ticks,
                ClockRunning = clk.Running,
                PenaltiesActive = MatchState.PenaltiesActive,
                Penalties1 = MatchState.Penalties1,
                Penalties2 = MatchState.Penalties2
            });
        }
        //---
        //offers the previous match back when the application is started again
        private void Tools_Loaded(object sender, RoutedEventArgs e)
        {
            // Nothing saved, or a load that returns null, means there is no offer.
            SavedMatch m = MatchStore.Load();
            if (m == null) return;

            TimeSpan age = DateTime.UtcNow - m.SavedAtUtc;
            // A match counts as started when any score, elapsed time, running clock, later period
            // or active shootout was saved. Fresh matches are not offered.
            bool started = m.Score1 > 0 || m.Score2 > 0 || m.ElapsedTicks > 0 || m.ClockRunning || m.Period > 0 || m.PenaltiesActive;
            // Saves older than 12 hours are ignored. A save time more than 5 minutes in the future
            // is also rejected, while a small negative age is tolerated. A match saved 3 hours ago
            // at 1:0 is offered.
            if (!started || age > TimeSpan.FromHours(12) || age < TimeSpan.FromMinutes(-5)) return;

            string question = "A match was in progress when the application was closed:\n\n"
                + m.Team1Name + "  " + m.Score1 + " : " + m.Score2 + "  " + m.Team2Name
                + "\n\nContinue this match?";

            if (MessageBox.Show(this, question, "Continue match",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            // The age goes along so the clock can account for the time the application was closed.
            RestoreState(m, age);
        }
        //---
        //every step is independent - a missing logo file must not cost the rest of the match
        private void RestoreState(SavedMatch m, TimeSpan age)
        {
            // All steps run with saving suppressed; the finally block clears the flag even if a
            // step throws.
            restoring = true;
            try
            {
                // Teams are selected first. Logo files picked later are then applied on top and
                // win over the team logos.
                if (!string.IsNullOrEmpty(m.Team1Id))
                    try { SelectTeam(1, m.Team1Id); } catch (Exception) { }
                if (!string.IsNullOrEmpty(m.Team2Id))
                    try { SelectTeam(2, m.Team2Id); } catch (Exception) { }

                if (!string.IsNullOrEmpty(m.Logo1Path) && File.Exists(m.Logo1Path))
                    try { SetLogoFromFile(1, m.Logo1Path); } catch (Exception) { }
                if (!string.IsNullOrEmpty(m.Logo2Path) && File.Exists(m.Logo2Path))
                    try { SetLogoFromFile(2, m.Logo2Path); } catch (Exception) { }
                if (!string.IsNullOrEmpty(m.LeagueLogoPath) && File.Exists(m.LeagueLogoPath))
                    try { SetLogoFromFile(3, m.LeagueLogoPath); } catch (Exception) { }
                //SetLogoFromFile clears the removal, so it is applied afterwards
                if (m.LeagueLogoRemoved) BtnXLogo_Click(null, null);

                // The background is only reloaded when it differs from the current one, for
                // example a picked file instead of the default "1.mp4".
                if (!string.IsNullOrEmpty(m.Background) && m.Background != backgroundFile)
                    try { SetBackground(new Uri(m.Background, UriKind.RelativeOrAbsolute)); } catch (Exception) { }

                // Names are set after the team selection, so names typed by hand override the team
                // file's name.
                txtTeam1name.Text = m.Team1Name ?? "";
                txtTeam2name.Text = m.Team2Name ?? "";
                MatchState.Team1Name = txtTeam1name.Text;
                MatchState.Team2Name = txtTeam2name.Text;

                // Line breaks are normalized to CRLF. Removing every CR first means "A\r\nB" and
                // "A\nB" both become "A\r\nB", with no doubled CR.
                txtTeam1Goals.Text = (m.Goals1 ?? "").Replace("\r", "").Replace("\n", "\r\n");
                txtTeam2Goals.Text = (m.Goals2 ?? "").Replace("\r", "").Replace("\n", "\r\n");
                MatchState.Goals1 = txtTeam1Goals.Text;
                MatchState.Goals2 = txtTeam2Goals.Text;

                // Saved scores below zero are raised to 0, keeping the rule that ChangeScore
                // enforces.
                MatchState.Score1 = Math.Max(0, m.Score1);
                MatchState.Score2 = Math.Max(0, m.Score2);
                lblTeam1Result.Content = MatchState.Score1.ToString();
                lblTeam2Result.Content = MatchState.Score2.ToString();

                MatchState.Penalties1 = m.Penalties1 ?? "";
                MatchState.Penalties2 = m.Penalties2 ?? "";
                MatchState.PenaltiesActive = m.PenaltiesActive;

                clock.Restore(new ClockState
                {
                    Period = m.Period,
                    PeriodEnded = m.PeriodEnded,
                    Elapsed = TimeSpan.FromTicks(m.ElapsedTicks),
                    Running = m.ClockRunning
                }, age);
                // The repaint timer only runs when the restored clock is running, in the same way
                // as after Start.
                if (clock.IsRunning) timerClock.Start();
                UpdateClockDisplay();
                UpdatePenaltyDisplay();
            }
            finally
            {
                restoring = false;
            }
            // One save after the flag is cleared writes the complete restored match, including the
            // logo removal whose own save was suppressed.
            SaveState();
        }
        //---
        #region team objects....
        [XmlRoot("Team")]
        [Serializable]
        public class Team
        {
            /// <summary>
            /// The ID is also the file name in the Teams folder.
            /// </summary>
            public string ID { get; set; }
            public string Name { get; set; }
            public List<Player> MainPlayers { get; set; }
            public List<Player> AdditionalPlayers { get; set; }
            /// <summary>
            /// The logo as Base64 image data; SelectTeam decodes it into the team's logo.
            /// </summary>
            public string Picture { get; set; }
        }
        //---
        [XmlRoot("Team")]
        [Serializable]
        public class ShortTeam
        {
            /// <summary>
            /// Only ID and Name are read from each team file to fill the grid.
            /// </summary>
            public string ID { get; set; }
            public string Name { get; set; }
        }
        //---
        public class Player
        {
            public string Number { get; set; }
            /// <summary>
            /// The scorer entry uses AllPlayers.DisplayName of the player, not this field alone.
            /// </summary>
            public string Name { get; set; }
            public string Forename { get; set; }
            public string Picture { get; set; }
        }
        #endregion
    }
}
