/*
 * Computes Elo results through EloService from the tournament's players and the given pairings,
 * shows them in a grid, and lets the user write the new ratings back to the players. The
 * constructor, the recalculate button and apply all go through Calculate, which reads the K-factor
 * box each time. Applying stores the full result list with EloSnapshotStore.Set before any
 * Player.Rating is overwritten. It then opens FinalStandingsWindow modally with
 * EloSnapshotStore.Latest and ends this dialog with a true result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ChessTournamentManager.Models;
using ChessTournamentManager.Services;

namespace ChessTournamentManager
{
    public partial class EloAnalysisWindow : Window
    {
        private readonly Tournament _tournament;
        private readonly IEnumerable<Pairing> _pairings;
        private List<EloResult> _results = new();

        public EloAnalysisWindow(Tournament tournament, IEnumerable<Pairing> pairings)
        {
            InitializeComponent();
            _tournament = tournament;
            // ToList materialises the pairings once, so every recalculation enumerates the same
            // fixed list.
            _pairings = pairings.ToList();
            // Runs after InitializeComponent because it reads KFactorBox and fills ResultsGrid;
            // its result is ignored, so an invalid starting K shows the message and leaves the
            // grid without rows.
            Calculate();
        }

        private bool Calculate()
        {
            // K must be an integer from 1 to 100; on invalid input the previous _results stay in
            // place, the grid is left unchanged and false is returned.
            if (!int.TryParse(KFactorBox.Text, out var k) || k < 1 || k > 100)
            {
                MessageBox.Show("Bitte einen K-Faktor zwischen 1 und 100 eingeben.", "K-Faktor prüfen");
                return false;
            }

            _results = EloService.Calculate(_tournament.Players, _pairings, k);
            // Clearing ItemsSource first makes the grid rebuild its rows even if the same list
            // instance is assigned again.
            ResultsGrid.ItemsSource = null;
            ResultsGrid.ItemsSource = _results;
            return true;
        }

        private void Recalculate_Click(object sender, RoutedEventArgs e) => Calculate();

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Recalculates with the current box value so an edited but not yet recalculated
            // K-factor is what gets applied; an invalid K-factor stops the apply.
            if (!Calculate()) return;

            // Only rows with both ratings and a real difference are written back; a player at 1500
            // staying 1500, or one without an old or new rating, keeps the current Rating.
            var changed = _results.Where(r => r.OldRating.HasValue && r.NewRating.HasValue && r.OldRating != r.NewRating).ToList();
            if (changed.Count == 0)
            {
                MessageBox.Show(
                    "Es gibt keine berechenbaren ELO-Werte.",
                    "ELO-Auswertung");
                return;
            }

            if (MessageBox.Show(
                "Die berechneten Werte werden als neue ELO-Werte in diesem Turnier übernommen.\n\nFortfahren?",
                "ELO-Werte übernehmen",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // The snapshot holds every result row, unchanged ones included, and is taken before
            // the ratings below are overwritten.
            EloSnapshotStore.Set(_results);
            foreach (var row in changed)
                row.Player.Rating = row.NewRating;

            MessageBox.Show(
                "Die berechneten ELO-Werte wurden übernommen. Die Endtabelle zeigt weiterhin ELO alt und ELO neu.",
                "ELO-Auswertung");
            new FinalStandingsWindow(_tournament, EloSnapshotStore.Latest)
            {
                Owner = this
            }.ShowDialog();

            // Runs only after the standings dialog has been closed.
            DialogResult = true;
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
