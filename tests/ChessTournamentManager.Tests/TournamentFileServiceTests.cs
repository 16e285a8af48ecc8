/*
 * Saves a tournament through a temporary file and loads it back. The test checks the tournament
 * fields and players, including an inactive unrated one, and checks that pairings point to the
 * very player objects in the loaded list, including a bye. A second test shows that JSON without a
 * Tournament property is rejected.
 */
using ChessTournamentManager.Models;
using ChessTournamentManager.Services;
using static ChessTournamentManager.Tests.TestData;

namespace ChessTournamentManager.Tests;

public class TournamentFileServiceTests
{
    [Fact]
    public void SaveAndLoad_KeepsFieldsPlayersResultsAndBye_WithTheLoadedPlayers()
    {
        Player a = P(1, 1600, 1), b = P(2), c = P(3, 1400, 1);
        b.IsActive = false;
        var tournament = new Tournament
        {
            Name = "Stadtmeisterschaft", Location = "Kiel", Director = "Eva", StartDate = new DateTime(2026, 12, 14),
            Rounds = 7, Type = TournamentType.RoundRobin, ReturnRound = true, CurrentRound = 1
        };
        foreach (var p in new[] { a, b, c }) tournament.Players.Add(p);
        // GetTempFileName creates an empty file, which Save then overwrites.
        var path = Path.GetTempFileName();

        TournamentFileService.Save(path, tournament, [G(1, a, b, "1-0"), G(1, c, null)]);
        var (loaded, pairings) = TournamentFileService.Load(path);
        // Removed before the assertions run, so a failing assertion leaves no file behind.
        File.Delete(path);

        Assert.Equal(("Stadtmeisterschaft", "Kiel", "Eva", new DateTime(2026, 12, 14), 7, TournamentType.RoundRobin, true, 1),
            (loaded.Name, loaded.Location, loaded.Director, loaded.StartDate, loaded.Rounds, loaded.Type, loaded.ReturnRound, loaded.CurrentRound));
        Assert.Equal(["Spieler 1", "Spieler 2", "Spieler 3"], loaded.Players.Select(p => p.Name));
        Assert.Equal([1600, null, 1400], loaded.Players.Select(p => p.Rating));
        Assert.False(loaded.Players[1].IsActive);
        Assert.Equal("1-0", pairings[0].Result);
        // Assert.Same checks that the start numbers were resolved to the loaded players
        // themselves, not to equal copies.
        Assert.Same(loaded.Players[0], pairings[0].White);
        Assert.Same(loaded.Players[1], pairings[0].Black);
        Assert.True(pairings[1].IsBye);
        Assert.Same(loaded.Players[2], pairings[1].White);
    }

    [Fact]
    public void Load_FailsForAFileWithoutATournament()
    {
        var path = Path.GetTempFileName();
        // The document has no Tournament property, so Load sees data.Tournament as null.
        File.WriteAllText(path, "{\"FileFormat\":\"Schachturnier-Manager\",\"Pairings\":[]}");

        var error = Assert.Throws<InvalidDataException>(() => TournamentFileService.Load(path));
        File.Delete(path);

        Assert.Contains("kein Turnier", error.Message);
    }
}
