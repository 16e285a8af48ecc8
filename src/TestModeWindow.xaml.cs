/*
 * Builds a Swiss test tournament from dialog inputs: quick buttons copy their label into the
 * player count, and Create checks the numbers, names the tournament after the count, fills it with
 * generated players and closes with a true result so the caller can read Tournament.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ChessTournamentManager.Models;
using ChessTournamentManager.Services;

namespace ChessTournamentManager;

public partial class TestModeWindow : Window
{
    public Tournament Tournament { get; private set; } = new();

    public TestModeWindow()
    {
        InitializeComponent();
    }

    private void QuickCount_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button button)
        {
            // Uses 7 when the button has no content.
            CountBox.Text = button.Content?.ToString() ?? "7";
        }
    }

    private void Create_Click(object sender, RoutedEventArgs e)
    {
        // Needs at least two players, one round and a minimum rating not above the maximum; any
        // unparsable field blocks creation.
        if (!int.TryParse(CountBox.Text, out var count) || count < 2 ||
            !int.TryParse(RoundsBox.Text, out var rounds) || rounds < 1 ||
            !int.TryParse(MinRatingBox.Text, out var minRating) ||
            !int.TryParse(MaxRatingBox.Text, out var maxRating) ||
            minRating > maxRating)
        {
            MessageBox.Show("Bitte die Testwerte prüfen.");
            return;
        }

        Tournament = new Tournament
        {
            Name = $"Testturnier mit {count} Spielern",
            Type = TournamentType.Swiss,
            Rounds = rounds
        };

        foreach (var player in TestDataService.CreatePlayers(count, minRating, maxRating, IncludeUnratedCheck.IsChecked == true))
        {
            Tournament.Players.Add(player);
        }

        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
