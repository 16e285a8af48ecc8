/*
 * Shows one pairing's board and player names, preselects the list entry whose text matches the
 * pairing's current result ignoring case, and on save hands the chosen entry's text back through
 * SelectedResult while closing with a true dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ChessTournamentManager.Models;

namespace ChessTournamentManager;

public partial class ResultCorrectionWindow : Window
{
    public string SelectedResult { get; private set; } = "–";

    public ResultCorrectionWindow(Pairing pairing)
    {
        InitializeComponent();
        PairingText.Text = $"Brett {pairing.Board}: {pairing.White?.Name ?? "–"} – {pairing.Black?.Name ?? "Freilos"}";

        for (var i = 0; i < ResultBox.Items.Count; i++)
        {
            if (ResultBox.Items[i] is ComboBoxItem item &&
                string.Equals(item.Content?.ToString(), pairing.Result, StringComparison.OrdinalIgnoreCase))
            {
                ResultBox.SelectedIndex = i;
                break;
            }
        }
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        var selected = ResultBox.SelectedItem as ComboBoxItem;
        // Falls back to the dash when nothing is selected or the entry has no content.
        SelectedResult = selected?.Content?.ToString() ?? "–";
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
