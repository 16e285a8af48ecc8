/*
 * Computes Swiss-system tie-break values for every player from the completed pairings and returns
 * the players in final ranking order. Calculate keeps only pairings with a result and a white
 * player, then derives Buchholz, Buchholz Cut 1, Sonneborn-Berger and wins for each player.
 * RankWithDirectEncounter orders the players, and only those tied on all three leading values go
 * through DirectEncounter. PointsFor is the one place that turns a result string into a score.
 */
#nullable enable
using ChessTournamentManager.Models;

namespace ChessTournamentManager.Services;

public sealed record FideTieBreak(Player Player,
                                  double Score,
                                  double BuchholzCut1,
                                  double Buchholz,
                                  double SonnebornBerger,
                                  int Wins);

public static class FideTieBreakService
{
    /// <summary>
    /// Berechnet FIDE-nahe Feinwertung für Schweizer Turniere.
    /// Reihenfolge: Punkte, Buchholz-Cut-1, Buchholz, direkter Vergleich, Sonneborn-Berger, Siege, Startnummer.
    /// </summary>
    public static List<FideTieBreak> Calculate(Tournament tournament, IEnumerable<Pairing> pairings)
    {
        var completed = pairings
            .Where(g => !string.IsNullOrWhiteSpace(g.Result) &&
                        g.Result != "–" &&
                        g.White is not null)
            .ToList();

        // When no completed game has two real players, ranking falls back to rating (unrated
        // counts as 0), then start number, with every tie-break value zero.
        if (!completed.Any(g => !g.IsBye && g.Black is not null))
        {
            return tournament.Players
                .OrderByDescending(p => p.Rating ?? 0)
                .ThenBy(p => p.StartNumber)
                .Select(p => new FideTieBreak(p, p.Points, 0, 0, 0, 0))
                .ToList();
        }

        var playerPoints = tournament.Players.ToDictionary(p => p, p => p.Points);
        var values = new List<FideTieBreak>();

        foreach (var p in tournament.Players)
        {
            var opponentPoints = new List<double>();
            double sb = 0;
            int wins = 0;

            foreach (var g in completed.Where(x => ReferenceEquals(x.White, p) || ReferenceEquals(x.Black, p)))
            {
                var opp = ReferenceEquals(g.White, p) ? g.Black : g.White;
                // Skips games with no opponent, so byes add nothing to Buchholz, Sonneborn-Berger
                // or wins.
                if (opp is null) continue;

                double oppPoint = playerPoints.TryGetValue(opp, out var ov) ? ov : opp.Points;
                opponentPoints.Add(oppPoint);

                double my = PointsFor(g, p);
                // Counts only full-point results, so draws never count as wins.
                if (my >= 0.999) wins++;
                // Example: a draw against an opponent with 4 points adds 0.5 × 4 = 2.
                sb += my * oppPoint;
            }

            double buchholz = opponentPoints.Sum();
            // Drops the weakest opponent's score: opponents on 3, 1.5 and 2 give Buchholz 6.5 and
            // Cut 1 of 5.
            double cut1 = opponentPoints.Count > 0 ? buchholz - opponentPoints.Min() : 0;

            values.Add(new FideTieBreak(p, p.Points, cut1, buchholz, sb, wins));
        }

        return RankWithDirectEncounter(values, completed);
    }

    private static List<FideTieBreak> RankWithDirectEncounter(List<FideTieBreak> values, List<Pairing> games)
    {
        var result = new List<FideTieBreak>();

        // The groups use exact double equality, so only identical values count as tied at each
        // level.
        foreach (var scoreGroup in values.GroupBy(x => x.Score).OrderByDescending(g => g.Key))
        {
            foreach (var cutGroup in scoreGroup.GroupBy(x => x.BuchholzCut1).OrderByDescending(g => g.Key))
            {
                foreach (var buchholzGroup in cutGroup.GroupBy(x => x.Buchholz).OrderByDescending(g => g.Key))
                {
                    var tied = buchholzGroup.ToList();
                    // A lone player in a group needs no direct-encounter check.
                    if (tied.Count <= 1)
                    {
                        result.AddRange(tied);
                        continue;
                    }

                    var direct = DirectEncounter(tied.Select(x => x.Player).ToList(), games);
                    result.AddRange(tied
                        .OrderByDescending(x => direct.TryGetValue(x.Player, out var d) ? d : -1)
                        .ThenByDescending(x => x.SonnebornBerger)
                        .ThenByDescending(x => x.Wins)
                        .ThenBy(x => x.Player.StartNumber));
                }
            }
        }

        return result;
    }

    private static Dictionary<Player, double> DirectEncounter(List<Player> tied, List<Pairing> games)
    {
        var direct = tied.ToDictionary(p => p, _ => 0.0);
        // Only games between two players of the tied group count, so each tied player's total is
        // the score against the others in that group.
        foreach (var g in games.Where(g => g.White is not null && g.Black is not null &&
                                           tied.Contains(g.White) && tied.Contains(g.Black)))
        {
            direct[g.White!] += PointsFor(g, g.White!);
            direct[g.Black!] += PointsFor(g, g.Black!);
        }

        return direct;
    }

    private static double PointsFor(Pairing g, Player p)
    {
        if (g.Result == "½-½") return 0.5;
        if (g.Result == "1-0") return ReferenceEquals(g.White, p) ? 1 : 0;
        if (g.Result == "0-1") return ReferenceEquals(g.Black, p) ? 1 : 0;
        // Any other result string, such as a forfeit notation, scores 0 for both sides.
        return 0;
    }
}
