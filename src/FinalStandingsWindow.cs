/*
 * Builds a read-only standings window entirely in code, with no XAML. Players are ranked, each is
 * matched to its Elo result, and the values are written as text into a DataTable. A DataGrid
 * generates its columns from that table under a header docked at the top.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ChessTournamentManager.Models;
using ChessTournamentManager.Services;

namespace ChessTournamentManager
{
    public sealed class FinalStandingsWindow : Window
    {
        public FinalStandingsWindow(Tournament tournament, IEnumerable<EloResult> eloResults)
        {
            Title = "Endtabelle / ELO";
            Width = 920;
            Height = 650;
            MinWidth = 760;
            MinHeight = 480;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var elo = eloResults.ToList();

            // Columns.Add with only a name creates string columns, so rank, points and rating
            // deltas are all stored as formatted text.
            var table = new DataTable();
            table.Columns.Add("Rang");
            table.Columns.Add("Spieler");
            table.Columns.Add("Punkte");
            table.Columns.Add("ELO alt");
            table.Columns.Add("ELO +/-");
            table.Columns.Add("ELO neu");

            // Orders by points descending, then by the player's current Rating descending with a
            // missing rating counted as 0, then by start number; two players on 4.5 points rated
            // 1600 and none end up in that order.
            var ranking = tournament.Players
                .OrderByDescending(p => p.Points)
                .ThenByDescending(p => p.Rating ?? 0)
                .ThenBy(p => p.StartNumber)
                .ToList();

            for (int i = 0; i < ranking.Count; i++)
            {
                var player = ranking[i];
                // The first result whose Player matches is used; with no match, the old and delta
                // columns show a dash.
                var result = elo.FirstOrDefault(r => r.Player == player);
                var row = table.NewRow();
                // The rank is the list position, so tied players still get 1 and 2.
                row["Rang"] = (i + 1).ToString();
                row["Spieler"] = player.Name;
                // The "0.0" format gives 4 as "4.0" and 3.5 as "3.5", using the current culture's
                // decimal separator.
                row["Punkte"] = player.Points.ToString("0.0");
                row["ELO alt"] = result?.OldRating?.ToString() ?? "–";
                if (result?.OldRating.HasValue == true && result.NewRating.HasValue)
                {
                    // Old 1500 and new 1512 give "+12", new 1490 gives "-10", and no change gives
                    // "0" without a sign.
                    int delta = result.NewRating.Value - result.OldRating.Value;
                    row["ELO +/-"] = delta > 0 ? $"+{delta}" : delta.ToString();
                }
                else
                {
                    row["ELO +/-"] = "–";
                }
                // Falls back from the computed new rating to the player's current Rating, then to
                // a dash.
                row["ELO neu"] = result?.NewRating?.ToString() ?? player.Rating?.ToString() ?? "–";
                table.Rows.Add(row);
            }

            var panel = new DockPanel { Margin = new Thickness(24) };

            var headerPanel = new StackPanel { Margin = new Thickness(0,0,0,14) };
            headerPanel.Children.Add(new TextBlock
            {
                Text = "Endtabelle mit ELO-Vergleich",
                FontSize = 28,
                FontWeight = FontWeights.SemiBold
            });
            headerPanel.Children.Add(new TextBlock
            {
                Text = "Die ursprüngliche ELO, die Veränderung und die neu berechnete ELO werden getrennt angezeigt.",
                Foreground = Brushes.DimGray,
                Margin = new Thickness(0,5,0,0)
            });
            DockPanel.SetDock(headerPanel, Dock.Top);
            panel.Children.Add(headerPanel);

            var grid = new DataGrid
            {
                ItemsSource = table.DefaultView,
                IsReadOnly = true,
                CanUserAddRows = false,
                AutoGenerateColumns = true,
                RowHeight = 38,
                FontSize = 14
            };
            // A generated column binds its name as a property path, where "/" in "ELO +/-" would
            // split it; the row's indexer reads a column of any name.
            grid.AutoGeneratingColumn += (_, e) =>
            {
                if (e.Column is DataGridBoundColumn column)
                    column.Binding = new Binding($"[{e.PropertyName}]");
            };
            // Added last, so the DockPanel's default last-child fill gives the grid all space
            // below the header.
            panel.Children.Add(grid);

            Content = panel;
        }
    }
}
