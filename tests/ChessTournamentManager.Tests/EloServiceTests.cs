/*
 * Tests Elo rating changes on small rosters built with TestData, and checks that the snapshot
 * store keeps its own values. The expected numbers fit the standard Elo formula: 1600 against 1400
 * expects a score of about 0.76, so a win at K 20 gains about 4.8. That rounds to +5 (1605), and
 * the loser loses the same 5 (1395).
 */
using ChessTournamentManager.Models;
using ChessTournamentManager.Services;
using static ChessTournamentManager.Tests.TestData;

namespace ChessTournamentManager.Tests;

public class EloServiceTests
{
    [Fact]
    public void Calculate_WinOf1600Over1400AtK20_Gives1605()
    {
        Player a = P(1, 1600), b = P(2, 1400);

        // The players are passed in as b, a, but the results come back as a, b.
        var results = EloService.Calculate([b, a], [G(1, a, b, "1-0")], 20);

        Assert.Equal([a, b], results.Select(r => r.Player));
        Assert.Equal(1605, results[0].NewRating);
        Assert.Equal(1395, results[1].NewRating);
    }

    [Fact]
    public void Calculate_SkipsUnratedPlayersUnratedOpponentsAndOpenGames_AndTakesKBelow1As20()
    {
        Player a = P(1, 1600), b = P(2, 1400), unrated = P(3), c = P(4, 1500);
        // Only a against b counts: the game against unrated is skipped, the game between a and c
        // is still open with "–", and b's bye is not rated.
        var pairings = new[] { G(1, a, b, "1-0"), G(2, unrated, a, "1-0"), G(3, a, c, "–"), G(3, b, null) };

        var results = EloService.Calculate([a, b, unrated, c], pairings, 0);

        Assert.Equal(1, results[0].RatedGames);
        Assert.Equal(1605, results[0].NewRating);
        Assert.Null(results[2].OldRating);
        Assert.Null(results[2].NewRating);
        // c's only game is open, so c's rating stays at 1500.
        Assert.Equal(0, results[3].RatedGames);
        Assert.Equal(1500, results[3].NewRating);
    }

    [Fact]
    public void Snapshot_KeepsTheValuesItWasGiven_AfterTheRatingsAreApplied()
    {
        Player a = P(1, 1600), b = P(2, 1400);
        var results = EloService.Calculate([a, b], [G(1, a, b, "1-0")], 20);

        EloSnapshotStore.Set(results);
        foreach (var row in results) row.Player.Rating = row.NewRating;
        // The ratings are changed and the results list is cleared before the store is read, which
        // shows that the store does not depend on either.
        results.Clear();

        Assert.Equal(1600, EloSnapshotStore.For(a)!.OldRating);
        Assert.Equal(1605, EloSnapshotStore.For(a)!.NewRating);
        Assert.Null(EloSnapshotStore.For(P(9, 1500)));
    }
}
