/*
 * With equal points, a and b (opponents' points 1) rank ahead of c, whose only opponent d has 0.
 * When no game is finished, the order is by rating alone: d ranks second even though its stored
 * Points are 0.
 */
using ChessTournamentManager.Models;
using ChessTournamentManager.Services;
using static ChessTournamentManager.Tests.TestData;

namespace ChessTournamentManager.Tests;

public class FideTieBreakServiceTests
{
    [Fact]
    public void Calculate_OrdersEqualPointsByBuchholz_AndWithoutFinishedGamesByRating()
    {
        Player a = P(1, 1500, 1), b = P(2, 1400, 1), c = P(3, 2000, 1), d = P(4, 1900, 0);
        var tournament = new Tournament();
        foreach (var p in new[] { a, b, c, d }) tournament.Players.Add(p);
        var games = new[] { G(1, a, b, "1-0"), G(1, c, d, "1-0"), G(2, b, d, "1-0") };

        var ranked = FideTieBreakService.Calculate(tournament, games);
        var unplayed = FideTieBreakService.Calculate(tournament, [G(1, a, b), G(1, c, d)]);

        Assert.Equal([b, a, c, d], ranked.Select(r => r.Player));
        Assert.Equal(1, ranked[1].Buchholz);
        Assert.Equal([c, d, a, b], unplayed.Select(r => r.Player));
    }
}
