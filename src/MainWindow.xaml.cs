/*
 * Keeps one tournament and one flat list of pairings for all rounds, and SetTournament always
 * replaces the two together and rebinds the grids. Player points are never stored by hand: Refresh
 * ends any grid edit and recounts every player's points from the pairings. Refresh runs first in
 * every handler that draws, saves, exports or opens a report. Drawing a round picks the players
 * who have joined by then, lets PairingService build the round, and only then appends it and
 * advances CurrentRound. Load errors and draw failures are shown in a message box and change
 * nothing.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ChessTournamentManager.Models;
using ChessTournamentManager.Services;
using Microsoft.Win32;

namespace ChessTournamentManager;

/// <summary>
/// Main window: holds one tournament and the pairings of all rounds, and opens every other window.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Used by both the open and the save dialog, so only .json files are offered.
    /// </summary>
    private const string FileFilter = "Turnierdatei (*.json)|*.json";

    private Tournament _tournament = new();
    /// <summary>
    /// Each Pairing carries its own Round, so all rounds share this one list; NextRound_Click
    /// appends each new round at the end.
    /// </summary>
    private List<Pairing> _pairings = [];

    public MainWindow()
    {
        InitializeComponent();
        // Pairs each TournamentType value with its display name from ExportService.
        TypeBox.ItemsSource = Enum.GetValues<TournamentType>().ToDictionary(t => t, ExportService.GetTournamentTypeName);
        SetTournament(new Tournament(), []);
    }

    /// <summary>
    /// The grid gets this same List instance, so rounds appended later show up after Items.Refresh
    /// without rebinding.
    /// </summary>
    private void SetTournament(Tournament tournament, List<Pairing> pairings)
    {
        _tournament = tournament;
        _pairings = pairings;
        DataContext = tournament;
        PairingsGrid.ItemsSource = pairings;
        Refresh();
    }

    /// <summary>
    /// Commits a pending grid edit (or cancels one that cannot be committed), counts every
    /// player's points from the pairings and redraws the grids, since Player raises no change
    /// events.
    /// </summary>
    private void Refresh()
    {
        // Items.Refresh below is not allowed while an edit or new-row transaction is open, so the
        // edit is closed first, either by committing it or, if the commit fails, by cancelling it.
        if (!PlayersGrid.CommitEdit(DataGridEditingUnit.Row, true))
            PlayersGrid.CancelEdit(DataGridEditingUnit.Row);
        foreach (var player in _tournament.Players)
            player.Points = PairingService.ScoreBeforeRound(player, _pairings, _tournament.CurrentRound + 1);
        PlayersGrid.Items.Refresh();
        PairingsGrid.Items.Refresh();
    }

    /// <summary>
    /// Takes the highest start number plus one and does not fill gaps: numbers 1, 2 and 5 give 6.
    /// DefaultIfEmpty turns an empty roster into 0, so the first player gets 1.
    /// </summary>
    private int NextStartNumber() => _tournament.Players.Select(p => p.StartNumber).DefaultIfEmpty().Max() + 1;

    private void PlayersGrid_InitializingNewItem(object sender, InitializingNewItemEventArgs e) =>
        ((Player)e.NewItem).StartNumber = NextStartNumber();

    private void New_Click(object sender, RoutedEventArgs e) => SetTournament(new Tournament(), []);

    private void Open_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog { Filter = FileFilter };
        // ShowDialog returns bool?, and cancelling gives false, so any result other than true
        // stops here.
        if (dialog.ShowDialog(this) != true) return;

        // An unreadable file leaves the open tournament as it is.
        (Tournament Tournament, List<Pairing> Pairings) file;
        try
        {
            file = TournamentFileService.Load(dialog.FileName);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Datei kann nicht geöffnet werden");
            return;
        }
        SetTournament(file.Tournament, file.Pairings);
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // Commits pending edits and brings Points up to date before they are written.
        Refresh();
        var dialog = new SaveFileDialog { Filter = FileFilter };
        if (dialog.ShowDialog(this) == true)
            TournamentFileService.Save(dialog.FileName, _tournament, _pairings);
    }

    private void TestMode_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new TestModeWindow { Owner = this };
        if (dialog.ShowDialog() == true)
            SetTournament(dialog.Tournament, []);
    }

    private void LateEntry_Click(object sender, RoutedEventArgs e)
    {
        // The dialog is given the number of the next round to be drawn.
        var dialog = new LateEntryWindow(_tournament.CurrentRound + 1) { Owner = this };
        if (dialog.ShowDialog() != true) return;

        // The dialog returned true, so Player is set. The start number is assigned here, after the
        // dialog, from the current roster.
        dialog.Player!.StartNumber = NextStartNumber();
        _tournament.Players.Add(dialog.Player);
        Refresh();
    }

    private void NextRound_Click(object sender, RoutedEventArgs e)
    {
        Refresh();
        // CurrentRound counts the rounds drawn so far, and Rounds is the planned total.
        if (_tournament.CurrentRound >= _tournament.Rounds)
        {
            MessageBox.Show($"Alle {_tournament.Rounds} Runden sind bereits ausgelost.", "Nächste Runde");
            return;
        }

        // Late entries take part from the round they joined.
        int round = _tournament.CurrentRound + 1;
        // Inactive players are not removed here; the first-round test shows that
        // CreateFirstRoundSeededRandom skips them.
        var players = _tournament.Players.Where(p => p.JoinedRound <= round).ToList();
        List<Pairing> created;
        try
        {
            // Round 1 is seeded by rating. Later rounds get the full history and the planned
            // total, which the Swiss colour rule needs for the final round.
            created = round == 1
                ? PairingService.CreateFirstRoundSeededRandom(players)
                : PairingService.CreateSwissRound(players, _pairings, round, _tournament.Rounds);
        }
        catch (InvalidOperationException ex)
        {
            // Pairings and CurrentRound are changed only after a successful draw, so a failed draw
            // leaves both as they were.
            MessageBox.Show(ex.Message, "Auslosung nicht möglich");
            return;
        }

        // Appended before CurrentRound advances. The Refresh that follows then passes round + 1,
        // so results entered for the new round count at once.
        _pairings.AddRange(created);
        _tournament.CurrentRound = round;
        Refresh();
    }

    private void EnterResult_Click(object sender, RoutedEventArgs e)
    {
        if (PairingsGrid.SelectedItem is not Pairing pairing) return;

        var dialog = new ResultCorrectionWindow(pairing) { Owner = this };
        if (dialog.ShowDialog() != true) return;

        // The Pairing is the same object that is held in _pairings, so Refresh picks up the new
        // result directly.
        pairing.Result = dialog.SelectedResult;
        Refresh();
    }

    private void EloAnalysis_Click(object sender, RoutedEventArgs e)
    {
        Refresh();
        new EloAnalysisWindow(_tournament, _pairings) { Owner = this }.ShowDialog();
        // Ratings may have been applied.
        Refresh();
    }

    private void FinalStandings_Click(object sender, RoutedEventArgs e)
    {
        Refresh();
        new FinalStandingsWindow(_tournament, EloSnapshotStore.Latest) { Owner = this }.ShowDialog();
    }

    private void ExportCsv_Click(object sender, RoutedEventArgs e) =>
        Export("CSV-Datei (*.csv)|*.csv", ExportService.CreateCsv);

    private void ExportHtml_Click(object sender, RoutedEventArgs e) =>
        Export("HTML-Datei (*.html)|*.html", (tournament, pairings, players, standings, rounds, startNumbers) =>
            ExportService.WrapAsHtmlDocument(
                ExportService.CreateResponsiveWordPressHtml(tournament, pairings, players, standings, rounds, startNumbers),
                tournament.Name));

    /// <summary>
    /// The four flags are passed in this order: players, standings, pairings, start numbers.
    /// </summary>
    private void Export(string filter, Func<Tournament, IEnumerable<Pairing>, bool, bool, bool, bool, string> create)
    {
        Refresh();
        var dialog = new SaveFileDialog { Filter = filter };
        if (dialog.ShowDialog(this) != true) return;

        string content = create(_tournament, _pairings,
            IncludePlayersCheck.IsChecked == true,
            IncludeStandingsCheck.IsChecked == true,
            IncludePairingsCheck.IsChecked == true,
            ShowStartNumbersCheck.IsChecked == true);
        // Encoding.UTF8 writes a byte-order mark before the text.
        File.WriteAllText(dialog.FileName, content, Encoding.UTF8);
    }
}
