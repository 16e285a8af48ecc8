/*
 * Collects a late-entering player in a modal dialog. On valid input, Save_Click builds a Player
 * flagged as late entry and active, exposes it through the Player property and closes with a true
 * dialog result. Player stays null when the dialog is cancelled or closed otherwise.
 */
using System;
using System.Windows;
using ChessTournamentManager.Models;

namespace ChessTournamentManager
{
    public partial class LateEntryWindow : Window
    {
        private readonly int _minimumRound;

        public Player? Player { get; private set; }

        public LateEntryWindow(int suggestedRound)
        {
            InitializeComponent();
            // Clamped so a suggested round of 0 or below still requires round 1.
            _minimumRound = Math.Max(1, suggestedRound);
            RoundBox.Text = _minimumRound.ToString();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            string name = NameBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                MessageBox.Show("Bitte einen Spielernamen eintragen.", "Spieler fehlt");
                return;
            }

            // A blank box leaves the rating null; otherwise it must be a whole number of 0 or
            // more, and anything else keeps the dialog open.
            int? rating = null;
            if (!string.IsNullOrWhiteSpace(RatingBox.Text))
            {
                if (!int.TryParse(RatingBox.Text.Trim(), out int parsedRating) || parsedRating < 0)
                {
                    MessageBox.Show("Die ELO/DWZ muss eine Zahl sein oder kann leer bleiben.", "Ungültige Wertungszahl");
                    return;
                }
                rating = parsedRating;
            }

            // Only a lower bound is checked: with a minimum of 3, "2" is rejected and "7" is
            // accepted.
            if (!int.TryParse(RoundBox.Text.Trim(), out int joinedRound) || joinedRound < _minimumRound)
            {
                MessageBox.Show($"Der Einstieg muss mindestens ab Runde {_minimumRound} erfolgen.", "Ungültige Runde");
                return;
            }

            Player = new Player
            {
                Name = name,
                Rating = rating,
                Club = ClubBox.Text.Trim(),
                IsLateEntry = true,
                JoinedRound = joinedRound,
                IsActive = true
            };

            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
