/*
 * Tests the pairing service with players from TestData.P and history from G, and uses Meet to
 * compare pairings regardless of colour. The tests cover first-round seeding, Swiss pairing inside
 * score groups, the choice of the bye, colour rules that give way only in the final round, the two
 * failure cases and score counting.
 */
using ChessTournamentManager.Models;
using ChessTournamentManager.Services;
using static ChessTournamentManager.Tests.TestData;

namespace ChessTournamentManager.Tests;

public class PairingServiceTests
{
    [Fact]
    public void FirstRound_PairsTopHalfAgainstBottomHalf_ByeToLowestSeed_SkipsInactive()
    {
        Player a = P(1, 2000), b = P(2, 1900), c = P(3, 1800), d = P(4, 1700), e = P(5, 1600);
        Player gone = P(6, 2100);
        gone.IsActive = false;

        // The players are passed in shuffled and inactive, so the check also shows that the
        // service sorts by rating. Five active players sorted by rating give a, b, c, d, e. The
        // odd one out, e, gets the bye, and the top half a, b meets the next half c, d in order:
        // a–c and b–d.
        var round = PairingService.CreateFirstRoundSeededRandom([e, gone, d, c, b, a]);

        Assert.Equal(3, round.Count);
        Assert.Contains(round, g => Meet(g, a, c));
        Assert.Contains(round, g => Meet(g, b, d));
        Assert.Same(e, round.Single(g => g.IsBye).White);
        Assert.DoesNotContain(round, g => g.White == gone || g.Black == gone);
        Assert.All(round, g => Assert.Equal(1, g.Round));
    }

    [Fact]
    public void SwissRound_PairsWithinScoreGroups_WithoutRematch()
    {
        Player a = P(1, 2000, 1), b = P(2, 1900, 1), c = P(3, 1800, 0), d = P(4, 1700, 0);
        var history = new List<Pairing> { G(1, a, c, "1-0"), G(1, d, b, "0-1") };

        // a and b lead with 1 point, c and d have 0. a has already met c and b has met d, so the
        // only rematch-free pairings inside the score groups are a–b and c–d.
        var round = PairingService.CreateSwissRound([a, b, c, d], history, 2, 5);

        Assert.Equal(2, round.Count);
        Assert.Contains(round, g => Meet(g, a, b));
        Assert.Contains(round, g => Meet(g, c, d));
        Assert.All(round, g => Assert.Equal(2, g.Round));
    }

    [Fact]
    public void SwissRound_GivesTheByeToAPlayerWithoutOne()
    {
        Player a = P(1), b = P(2), c = P(3), d = P(4), e = P(5);
        var history = new List<Pairing>
        {
            G(1, a, b, "1-0"), G(1, c, d, "1-0"), G(1, e, null),
            G(2, a, c, "1-0"), G(2, b, e, "1-0"), G(2, d, null),
            G(3, a, e, "1-0"), G(3, b, d, "½-½"), G(3, c, null),
        };
        // e has the fewest points, but like c and d it already had a bye.
        (a.Points, b.Points, c.Points, d.Points, e.Points) = (3, 1.5, 2, 1.5, 1);

        var round = PairingService.CreateSwissRound([a, b, c, d, e], history, 4, 5);

        // Only a (3 points) and b (1.5) have had no bye, and b, the one with fewer points, gets
        // it.
        Assert.Same(b, round.Single(g => g.IsBye).White);
        Assert.DoesNotContain(round, g => history.Any(h => !g.IsBye && Meet(h, g.White!, g.Black!)));
    }

    [Fact]
    public void SwissRound_LetsTopscorersWithTheSameAbsoluteColourMeet_OnlyInTheFinalRound()
    {
        Player a = P(1, null, 2), b = P(2, null, 2), c = P(3, null, 0.5), d = P(4, null, 0.5), e = P(5, null, 0.5), f = P(6, null, 0.5);
        // a and b had white twice and must get black.
        var history = new List<Pairing>
        {
            G(1, a, c, "1-0"), G(1, b, d, "1-0"), G(1, e, f, "½-½"), G(2, a, e, "1-0"), G(2, b, f, "1-0"), G(2, d, c, "½-½"),
        };

        // With two rounds left, a and b are kept apart. In round 3 of 3, the last round, they are
        // paired even though both are due black.
        Assert.DoesNotContain(PairingService.CreateSwissRound([a, b, c, d, e, f], history, 3, 5), g => Meet(g, a, b));
        Assert.Contains(PairingService.CreateSwissRound([a, b, c, d, e, f], history, 3, 3), g => Meet(g, a, b));
    }

    [Fact]
    public void SwissRound_Fails_WhenEveryPlayerHadABye_OrOnlyRematchesRemain()
    {
        Player a = P(1), b = P(2), c = P(3);
        var byes = new List<Pairing>
        {
            G(1, a, b, "½-½"), G(1, c, null), G(2, a, c, "½-½"), G(2, b, null), G(3, b, c, "½-½"), G(3, a, null),
        };
        // Three players need a bye, and each of them has had one already.
        var noBye = Assert.Throws<InvalidOperationException>(() => PairingService.CreateSwissRound([a, b, c], byes, 4, 5));
        Assert.Contains("Freilos", noBye.Message);

        Player d = P(4);
        var allPlayed = new List<Pairing>
        {
            G(1, a, b, "½-½"), G(1, c, d, "½-½"), G(2, c, a, "½-½"), G(2, d, b, "½-½"), G(3, a, d, "½-½"), G(3, b, c, "½-½"),
        };
        // Four players in three rounds have already played all six possible pairings.
        var noPairing = Assert.Throws<InvalidOperationException>(() => PairingService.CreateSwissRound([a, b, c, d], allPlayed, 4, 5));
        Assert.Contains("keine vollständige", noPairing.Message);
    }

    [Fact]
    public void ScoreBeforeRound_CountsWinsDrawsAndByes_NotOpenGames()
    {
        Player a = P(1), b = P(2), c = P(3), d = P(4);
        var pairings = new List<Pairing>
        {
            G(1, a, b, "1-0"), G(2, c, a, "0-1"), G(3, a, d, "½-½"), G(4, a, null), G(5, b, a), G(5, c, d, "1/2-1/2"),
        };

        // For a, rounds 1 and 2 are wins (1 + 1), round 3 a draw (0.5) and round 4 a bye (1),
        // which gives 3.5. The open game in round 5 adds nothing, and with rounds below 3 the
        // total is 2. d gets 1 because "1/2-1/2" counts as a draw, the same as "½-½".
        Assert.Equal(3.5, PairingService.ScoreBeforeRound(a, pairings, 6));
        Assert.Equal(2, PairingService.ScoreBeforeRound(a, pairings, 3));
        Assert.Equal(0, PairingService.ScoreBeforeRound(b, pairings, 6));
        Assert.Equal(1, PairingService.ScoreBeforeRound(d, pairings, 6));
    }
}
