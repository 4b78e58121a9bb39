/*
 * The scorer dialog that opens after a goal clicked in Tools: it lists the main and then the
 * additional players of the scoring team, and a pick closes it with that player chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LorriFen
{
    /// <summary>
    /// Interaction logic for AllPlayers.xaml
    /// </summary>
    public partial class AllPlayers : Window
    {
        /// <summary>
        /// The picked player; null when the dialog closes without a choice.
        /// </summary>
        public Tools.Player selectedPlayer;

        public AllPlayers(Tools.Team team, string title)
        {
            InitializeComponent();
            Title = title;
            lstPlayers.ItemsSource = (team.MainPlayers ?? new List<Tools.Player>())
                .Concat(team.AdditionalPlayers ?? new List<Tools.Player>()).ToList();
        }

        /// <summary>True for a team that has at least one main or additional player.</summary>
        public static bool HasPlayers(Tools.Team team)
        {
            return team != null && ((team.MainPlayers != null && team.MainPlayers.Count > 0)
                || (team.AdditionalPlayers != null && team.AdditionalPlayers.Count > 0));
        }

        /// <summary>Forename and name, as the scorer line shows them.</summary>
        public static string DisplayName(Tools.Player player)
        {
            return (player.Forename + " " + player.Name).Trim();
        }

        private void LstPlayers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedPlayer = lstPlayers.SelectedItem as Tools.Player;
            if (selectedPlayer != null) Close();
        }
    }
}
