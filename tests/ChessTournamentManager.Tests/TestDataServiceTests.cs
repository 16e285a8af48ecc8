/*
 * Asks for ten players rated 1500 to 1600. The test expects start numbers 1 to 10, start numbers 5
 * and 10 unrated, and a list sorted by rating with unrated players counted as 0 and ties broken by
 * start number.
 */
using ChessTournamentManager.Services;

namespace ChessTournamentManager.Tests;

public class TestDataServiceTests
{
    [Fact]
    public void CreatePlayers_GivesCountRatingsInRangeUnratedEveryFifth_InRatingOrder()
    {
        var players = TestDataService.CreatePlayers(10, 1500, 1600, includeUnrated: true);

        Assert.Equal(Enumerable.Range(1, 10), players.Select(p => p.StartNumber).Order());
        Assert.All(players.Where(p => p.StartNumber % 5 != 0), p => Assert.InRange(p.Rating!.Value, 1500, 1600));
        Assert.Equal([5, 10], players.Where(p => p.Rating is null).Select(p => p.StartNumber));
        Assert.Equal(players.OrderByDescending(p => p.Rating ?? 0).ThenBy(p => p.StartNumber), players);
    }
}
