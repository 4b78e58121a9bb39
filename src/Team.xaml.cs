/*
 * The team editor that Tools opens to add or edit a team: its name, its logo (a PNG kept as Base64
 * of the file's bytes) and the main and additional player lists. Save writes the team to
 * %APPDATA%\Scoreboard\Teams\<ID>.xml, the file name being the team's ID.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace LorriFen
{
    /// <summary>
    /// Interaction logic for Team.xaml
    /// </summary>
    public partial class Team : Window
    {
        private readonly Tools.Team team;

        public Team(Tools.Team team)
        {
            InitializeComponent();
            this.team = team;
            txtName.Text = team.Name;
            gridMainPlayers.ItemsSource = team.MainPlayers;
            gridAdditionalPlayers.ItemsSource = team.AdditionalPlayers;
            ShowLogo();
        }

        private void ShowLogo()
        {
            if (string.IsNullOrEmpty(team.Picture)) return;
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = new MemoryStream(Convert.FromBase64String(team.Picture));
            bitmap.EndInit();
            imgLogo.Source = bitmap;
        }

        private void BtnLogo_Click(object sender, RoutedEventArgs e)
        {
            string path = Tools.PickPngFile();
            if (path == null) return;
            team.Picture = Convert.ToBase64String(File.ReadAllBytes(path));
            ShowLogo();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Tools decodes the logo whenever the team is selected, so a team is saved with one.
            if (string.IsNullOrEmpty(team.Picture))
            {
                MessageBox.Show("Choose a logo for the team.");
                return;
            }
            gridMainPlayers.CommitEdit(DataGridEditingUnit.Row, true);
            gridAdditionalPlayers.CommitEdit(DataGridEditingUnit.Row, true);
            team.Name = txtName.Text;
            if (string.IsNullOrEmpty(team.ID)) team.ID = Guid.NewGuid().ToString();

            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Scoreboard\\Teams";
            Directory.CreateDirectory(path);
            using (StreamWriter writer = new StreamWriter(path + "\\" + team.ID + ".xml"))
            {
                new XmlSerializer(typeof(Tools.Team)).Serialize(writer, team);
            }
            Close();
        }
    }
}
