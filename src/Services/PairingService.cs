/*
 * Builds chess tournament pairings: a seeded first round with randomly drawn colours, and later
 * Swiss rounds after a Dutch-style scheme. Both entry points filter the active players and set one
 * aside for a bye when the count is odd. They then create Pairing objects, raising the players'
 * colour and bye counters, and validate the round before returning it with the bye last. For later
 * rounds the caller passes the earlier pairings as history. From that history the helpers derive
 * colour wishes, floats, prior opponents and scores, and a backtracking search picks opponents,
 * always placing the most constrained player first.
 */
using ChessTournamentManager.Models;

namespace ChessTournamentManager.Services;

public static class PairingService
{
    /// <summary>
    /// Seeds active players by rating, with a missing rating counted as 0 and start number breaking
    /// ties, then pairs the top half against the bottom half board by board; with 6 players that is
    /// 1st vs 4th, 2nd vs 5th and 3rd vs 6th.
    /// </summary>
    public static List<Pairing> CreateFirstRoundSeededRandom(IReadOnlyList<Player> players)
    {
        List<Player> ordered = players
            .Where(p => p.IsActive)
            .OrderByDescending(p => p.Rating ?? 0)
            .ThenBy(p => p.StartNumber)
            .ToList();

        List<Pairing> result = [];
        if (ordered.Count == 0) return result;

        Player? bye = null;
        if (ordered.Count % 2 == 1)
        {
            // With an odd count the last player in the seeded order gets the bye and is removed
            // before halving, so the halves stay equal.
            bye = ordered.Last();
            ordered.RemoveAt(ordered.Count - 1);
        }

        int half = ordered.Count / 2;
        List<Player> top = ordered.Take(half).ToList();
        List<Player> bottom = ordered.Skip(half).ToList();

        // Zufällige Startfarben je Runde, aber pro Paarung fair alternierend.
        bool firstTopPairGetsWhite = Random.Shared.Next(2) == 0;
        for (int board = 0; board < half; board++)
        {
            Player topPlayer = top[board];
            Player bottomPlayer = bottom[board];
            // lowerNumbered is the board partner with the lower start number, and its colour
            // decides the colour of both players on the board.
            Player lowerNumbered = topPlayer.StartNumber <= bottomPlayer.StartNumber ? topPlayer : bottomPlayer;

            // Odd start numbers get the drawn colour and even ones the opposite, judged on the
            // lower number of the pair: if the draw is white, 3 vs 7 gives 3 white, and 2 vs 5
            // gives 2 black and so 5 white.
            bool lowerNumberedWhite = (lowerNumbered.StartNumber % 2 == 1) ? firstTopPairGetsWhite : !firstTopPairGetsWhite;
            // AddPair takes the colour from the top player's side, so the value is flipped when
            // the lower number sits in the bottom half.
            bool topPlayerWhite = ReferenceEquals(lowerNumbered, topPlayer) ? lowerNumberedWhite : !lowerNumberedWhite;

            // AddPair also increments WhiteGames and BlackGames on the players, so calling this
            // method changes the player objects.
            AddPair(result, topPlayer, bottomPlayer, 1, board + 1, topPlayerWhite);
        }

        if (bye is not null) AddBye(result, bye, 1);
        // The active count comes from the unfiltered input, so this checks that every active
        // player was placed once and that exactly one bye exists when that count is odd.
        ValidateRoundOrThrow(result, players.Count(p => p.IsActive), 1);
        // Byes carry board 0, so mapping them to int.MaxValue sorts them behind every real board.
        return result.OrderBy(p => p.IsBye ? int.MaxValue : p.Board).ToList();
    }

    public static List<Pairing> CreateSwissRound(IReadOnlyList<Player> players, IEnumerable<Pairing> history, int round, int totalRounds)
    {
        // Only rounds before the requested one count as history, so pairings already stored for
        // this or later rounds have no influence.
        List<Pairing> old = history.Where(p => p.Round < round).OrderBy(p => p.Round).ToList();

        List<Player> ordered = players
            .Where(p => p.IsActive)
            .OrderByDescending(p => p.Points)
            .ThenBy(p => p.StartNumber)
            .ToList();

        if (ordered.Count == 0) return [];

        Player? bye = null;
        if (ordered.Count % 2 == 1)
        {
            // Players who already hold a bye entry are excluded; if all active players have one,
            // the method throws.
            List<Player> byeCandidates = ordered.Where(p => !HasFullPointBye(p, old)).ToList();
            if (byeCandidates.Count == 0)
                throw new InvalidOperationException("FIDE-Dutch: Kein Spieler ist noch für ein reguläres Freilos berechtigt.");

            // Niedrigster Punktestand bevorzugt. Bei Gleichstand: noch nicht gespielte Runden zählen,
            // danach höchste Startnummer.
            bye = byeCandidates
                .OrderBy(p => p.Points)
                .ThenBy(p => UnplayedCount(p, old))
                .ThenByDescending(p => p.StartNumber)
                .First();
            // Fewer unplayed rounds ranks earlier, so among equal scores the player who has sat
            // out less gets the bye; removing that player leaves an even list for the search.
            ordered.Remove(bye);
        }

        // The planned round count decides the final round; GetLikelyFinalRound returns at least
        // round, so a round beyond the plan also counts as final. Only then does the topscorer
        // exemption in Compatible apply.
        bool finalRound = round > 1 && players.Count > 0 && round == Math.Max(totalRounds, GetLikelyFinalRound(players, old, round));
        // The search returns an empty list when no complete matching exists; when only the bye
        // player is active, the list to pair is empty and the check passes with zero pairs.
        List<PairChoice> solved = FindDutchPairing(ordered, old, round, finalRound);
        if (solved.Count * 2 != ordered.Count)
            throw new InvalidOperationException("FIDE-Dutch: Es konnte keine vollständige zulässige Paarung erzeugt werden.");

        List<Pairing> result = [];
        int board = 1;
        // Boards are numbered by the higher score in each pair, descending, then by the lower
        // start number, so the leading score groups play on the first boards.
        foreach (PairChoice pc in solved
            .OrderByDescending(p => Math.Max(p.A.Points, p.B.Points))
            .ThenBy(p => Math.Min(p.A.StartNumber, p.B.StartNumber)))
        {
            AddPair(result, pc.A, pc.B, round, board++, pc.AWhite);
        }

        if (bye is not null) AddBye(result, bye, round);
        ValidateRoundOrThrow(result, players.Count(p => p.IsActive), round);
        // A check against earlier rounds, separate from the search, stops a repeat game from being
        // returned.
        ValidateNoRematchesOrThrow(result, old, round);
        return result.OrderBy(p => p.IsBye ? int.MaxValue : p.Board).ToList();
    }

    /// <summary>
    /// Returns the requested round or the round after the latest played one, whichever is larger;
    /// with history up to round 6 and round 7 requested, it yields 7.
    /// </summary>
    private static int GetLikelyFinalRound(IReadOnlyList<Player> players, List<Pairing> old, int round)
    {
        int maxPlayed = old.Count == 0 ? 0 : old.Max(p => p.Round);
        return Math.Max(round, maxPlayed + 1);
    }

    /// <summary>
    /// Depth-first backtracking: each level pairs one anchor with a candidate and recurses on the
    /// rest, undoing the choice when the rest cannot be completed. current holds the pairs on the
    /// active path, and solved receives a copy once every player is placed, so it stays empty if
    /// the search fails. In the worst case every matching is tried, and each level rechecks
    /// compatibility for all remaining pairs.
    /// </summary>
    private static List<PairChoice> FindDutchPairing(List<Player> players, List<Pairing> history, int round, bool finalRound)
    {
        List<PairChoice> current = [];
        List<PairChoice> solved = [];

        bool Search(List<Player> remaining)
        {
            if (remaining.Count == 0)
            {
                solved = current.ToList();
                return true;
            }

            // The anchor is the player with the fewest compatible opponents left, so dead ends
            // show up early; ties go to the higher score, then the lower start number.
            var anchor = remaining
                .Select(p => new
                {
                    Player = p,
                    Candidates = remaining
                        .Where(o => !ReferenceEquals(o, p) && Compatible(p, o, history, round, finalRound))
                        .ToList()
                })
                .OrderBy(x => x.Candidates.Count)
                .ThenByDescending(x => x.Player.Points)
                .ThenBy(x => x.Player.StartNumber)
                .First();

            Player a = anchor.Player;
            // A player with no legal opponent means this branch cannot be completed, so the caller
            // moves on to its next choice.
            if (anchor.Candidates.Count == 0) return false;

            ColourPref aPref = GetColourPreference(a, history);
            var ordered = anchor.Candidates
                .Select(b =>
                {
                    // The colour is settled by AllocateColour first, and the penalty then counts
                    // which wishes that colour breaks: an unmet strong or absolute wish costs 4, a
                    // mild one 1.
                    bool aWhite = AllocateColour(a, b, history);
                    ColourPref bPref = GetColourPreference(b, history);
                    int penalty = 0;
                    if (aPref.WantsWhite is not null && aPref.WantsWhite != aWhite)
                        penalty += aPref.Strength >= PrefStrength.Strong ? 4 : 1;
                    // For b the wish is broken when b wants the colour that a receives.
                    if (bPref.WantsWhite is not null && bPref.WantsWhite == aWhite)
                        penalty += bPref.Strength >= PrefStrength.Strong ? 4 : 1;

                    int floatPenalty = 0;
                    // The gap is compared with a tolerance because points are doubles built from
                    // halves.
                    double gap = Math.Abs(a.Points - b.Points);
                    if (gap > 0.0001)
                    {
                        Player up = a.Points > b.Points ? a : b;
                        Player down = ReferenceEquals(up, a) ? b : a;
                        // If the higher-scored player already had more points than its opponent in
                        // the previous round, or the lower-scored one had fewer, the pair costs 2;
                        // the same in the round before that adds 1.
                        if (HadFloat(up, history, round - 1, true) || HadFloat(down, history, round - 1, false)) floatPenalty += 2;
                        if (HadFloat(up, history, round - 2, true) || HadFloat(down, history, round - 2, false)) floatPenalty += 1;
                    }

                    return new { Player = b, AWhite = aWhite, Gap = gap, ColourPenalty = penalty, FloatPenalty = floatPenalty };
                })
                .OrderBy(x => x.Gap)
                .ThenBy(x => x.FloatPenalty)
                .ThenBy(x => x.ColourPenalty)
                .ThenBy(x => x.Player.StartNumber)
                .ToList();

            // Candidates are tried by smallest score gap first, then float penalty, colour penalty
            // and start number, so the first complete matching found favours equal-score games.
            foreach (var c in ordered)
            {
                current.Add(new PairChoice(a, c.Player, c.AWhite));
                List<Player> rest = remaining.Where(p => !ReferenceEquals(p, a) && !ReferenceEquals(p, c.Player)).ToList();
                if (Search(rest)) return true;
                // Removing the last pair restores current before the next candidate is tried.
                current.RemoveAt(current.Count - 1);
            }
            return false;
        }

        Search(players);
        return solved;
    }

    /// <summary>
    /// Decides whether two players may meet at all: a repeat game is never allowed, and two
    /// non-topscorers with absolute wishes for the same colour are kept apart.
    /// </summary>
    private static bool Compatible(Player a, Player b, List<Pairing> history, int round, bool finalRound)
    {
        if (HavePlayed(a, b, history)) return false; // C1: keine Wiederholung.

        ColourPref aPref = GetColourPreference(a, history);
        ColourPref bPref = GetColourPreference(b, history);
        bool topA = IsTopscorer(a, round, finalRound);
        bool topB = IsTopscorer(b, round, finalRound);

        // Dutch C.04: bei gleicher absoluter Farbpräferenz darf das Paar nicht zusammen kommen,
        // außer mindestens einer ist Topscorer. Das verhindert Doppelabsolut-Farben.
        if (!topA && !topB && aPref.Strength == PrefStrength.Absolute && bPref.Strength == PrefStrength.Absolute &&
            aPref.WantsWhite == bPref.WantsWhite)
            return false;

        return true;
    }

    private static bool IsTopscorer(Player p, int round, bool finalRound)
    {
        // Topscorer in der letzten Runde: mehr als 50 % der bisher möglichen Punkte.
        if (!finalRound || round <= 1) return false;
        // In round 7 the maximum so far is 6, so a player needs more than 3 points: 3.5 qualifies
        // and 3 does not.
        double maxScore = round - 1.0;
        return p.Points > maxScore / 2.0;
    }

    /// <summary>
    /// The numeric order matters: Strength &gt;= Strong and the stronger-wins rule in
    /// AllocateColour rely on None &lt; Mild &lt; Strong &lt; Absolute.
    /// </summary>
    private enum PrefStrength
    {
        None = 0,
        Mild = 1,
        Strong = 2,
        Absolute = 3
    }

    private static long[] CandidateCost(List<PairChoice> pairs, List<Pairing> history, int round, bool finalRound)
    {
        long largeTransfers = 0;
        long scoreDifference = 0;
        long colourImbalance = 0;
        long colourPreferenceViolations = 0;
        long recentFloats = 0;
        long secondRecentFloats = 0;
        long floatLoad = 0;
        long startMix = 0;

        foreach (PairChoice pc in pairs)
        {
            double gap = Math.Abs(pc.A.Points - pc.B.Points);
            if (gap > 0.0001) largeTransfers++;
            scoreDifference += (long)Math.Round(gap * 1000.0);

            ColourPref aPref = GetColourPreference(pc.A, history);
            ColourPref bPref = GetColourPreference(pc.B, history);
            bool aOk = aPref.WantsWhite is null || aPref.WantsWhite == pc.AWhite;
            bool bOk = bPref.WantsWhite is null || bPref.WantsWhite == !pc.AWhite;
            if (!aOk) colourImbalance++;
            if (!bOk) colourImbalance++;
            if (!aOk && aPref.Strength >= PrefStrength.Strong) colourPreferenceViolations++;
            if (!bOk && bPref.Strength >= PrefStrength.Strong) colourPreferenceViolations++;

            if (gap > 0.0001)
            {
                Player up = pc.A.Points > pc.B.Points ? pc.A : pc.B;
                Player down = ReferenceEquals(up, pc.A) ? pc.B : pc.A;
                if (HadFloat(up, history, round - 1, true) || HadFloat(down, history, round - 1, false)) recentFloats++;
                if (HadFloat(up, history, round - 2, true) || HadFloat(down, history, round - 2, false)) secondRecentFloats++;
                floatLoad += (long)Math.Round(gap * 1000.0);
            }

            int a = Math.Min(pc.A.StartNumber, pc.B.StartNumber);
            int b = Math.Max(pc.A.StartNumber, pc.B.StartNumber);
            startMix = startMix * 131 + a * 17L + b;
        }

        return [largeTransfers, scoreDifference, colourImbalance, colourPreferenceViolations, recentFloats, secondRecentFloats, floatLoad, startMix];
    }

    private static int CompareCost(long[] a, long[] b)
    {
        for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
        {
            if (a[i] < b[i]) return -1;
            if (a[i] > b[i]) return 1;
        }
        return 0;
    }

    // FIDE-Dutch C.3: absolute Präferenzen, dann Unterschied der absoluten Werte,
    // strong Präferenzen, Alternanz, danach mild Präferenz bzw. ungerade Startnummer-Regel.
    private static bool AllocateColour(Player a, Player b, List<Pairing> history)
    {
        // Returns true when a gets white; each rule below is reached only when the earlier ones
        // gave no decision.
        ColourPref aPref = GetColourPreference(a, history);
        ColourPref bPref = GetColourPreference(b, history);

        // Opposite wishes can both be met, so a simply gets its own.
        if (aPref.WantsWhite is not null && bPref.WantsWhite is not null && aPref.WantsWhite != bPref.WantsWhite)
            return aPref.WantsWhite.Value;

        // Every strength other than None carries a wish, so the stronger side gets its colour; if
        // b is stronger, a takes the opposite of b's wish.
        if (aPref.Strength != bPref.Strength)
            return aPref.Strength > bPref.Strength ? aPref.WantsWhite ?? true : !(bPref.WantsWhite ?? false);

        // Reached with equal strength and matching or absent wishes; between two absolute wishes
        // the larger colour imbalance wins, so a difference of 2 beats one of 1.
        if (aPref.Strength == PrefStrength.Absolute && bPref.Strength == PrefStrength.Absolute &&
            Math.Abs(aPref.Difference) != Math.Abs(bPref.Difference))
            return Math.Abs(aPref.Difference) > Math.Abs(bPref.Difference) ? aPref.WantsWhite ?? true : !(bPref.WantsWhite ?? false);

        // Goes back from the latest round to the last one in which the two had different colours
        // and swaps them: if a was white and b black there, a gets black.
        foreach (int round in history.Select(g => g.Round).Distinct().OrderByDescending(r => r))
        {
            bool? aColour = ColourInRound(a, history, round);
            bool? bColour = ColourInRound(b, history, round);
            if (aColour is not null && bColour is not null && aColour != bColour)
                return !aColour.Value;
        }

        // The higher-ranked player has more points, or equal points and the lower start number,
        // and gets its wish if it has one.
        Player higher = a.Points > b.Points || (Math.Abs(a.Points - b.Points) < 0.0001 && a.StartNumber < b.StartNumber) ? a : b;
        ColourPref higherPref = ReferenceEquals(higher, a) ? aPref : bPref;
        if (higherPref.WantsWhite is not null)
            return ReferenceEquals(higher, a) ? higherPref.WantsWhite.Value : !higherPref.WantsWhite.Value;

        // With no wish on either side, odd start numbers take the colour odd numbers had in round
        // 1 and even numbers the other.
        bool initialWhite = InitialColourForOddTpn(history);
        bool higherWhite = higher.StartNumber % 2 == 1 ? initialWhite : !initialWhite;
        return ReferenceEquals(higher, a) ? higherWhite : !higherWhite;
    }

    /// <summary>
    /// History holds the player's colours in round order, true for white, and Difference is white
    /// games minus black games.
    /// </summary>
    private sealed record ColourPref(bool? WantsWhite, PrefStrength Strength, int Difference, List<bool> History);

    /// <summary>
    /// Builds the wish from the player's played games in round order, ignoring byes. A colour
    /// difference beyond one, or the same colour twice in a row, is absolute; a difference of one
    /// is strong toward the other colour; a balanced record is mild toward the colour not played
    /// last. So W,W gives absolute black, W,B,B absolute white, W,B,W strong black and W,B mild
    /// white.
    /// </summary>
    private static ColourPref GetColourPreference(Player player, List<Pairing> history)
    {
        var colours = history
            .Where(g => !g.IsBye && g.White is not null && g.Black is not null && (ReferenceEquals(g.White, player) || ReferenceEquals(g.Black, player)))
            .OrderBy(g => g.Round)
            .Select(g => ReferenceEquals(g.White, player))
            .ToList();

        // Without games there is no wish, and None is the only strength whose WantsWhite is null.
        if (colours.Count == 0) return new(null, PrefStrength.None, 0, colours);

        int white = colours.Count(x => x);
        int black = colours.Count - white;
        int diff = white - black;
        bool last = colours[^1];
        bool twicePlayedLast = colours.Count >= 2 && colours[^1] == colours[^2];

        if ((diff > 1 || diff < -1) || twicePlayedLast)
        {
            bool want = diff < -1 ? true : diff > 1 ? false : !last;
            return new(want, PrefStrength.Absolute, diff, colours);
        }

        if (diff == 1) return new(false, PrefStrength.Strong, diff, colours);
        if (diff == -1) return new(true, PrefStrength.Strong, diff, colours);
        return new(!last, PrefStrength.Mild, diff, colours);
    }

    /// <summary>
    /// Returns true for white, false for black, and null when the player had no game that round or
    /// only a bye.
    /// </summary>
    private static bool? ColourInRound(Player p, List<Pairing> history, int round)
    {
        Pairing? g = history.FirstOrDefault(x => x.Round == round && !x.IsBye && x.White is not null && x.Black is not null && (ReferenceEquals(x.White, p) || ReferenceEquals(x.Black, p)));
        if (g is null) return null;
        return ReferenceEquals(g.White, p);
    }

    private static bool InitialColourForOddTpn(List<Pairing> history)
    {
        // The first round-1 game that contains an odd start number shows which colour odd numbers
        // received; with two odd numbers, the lower one's colour counts, as in round 1. With no
        // such game, white is assumed.
        foreach (Pairing g in history.Where(g => g.Round == 1 && !g.IsBye && g.White is not null && g.Black is not null))
        {
            // Trace: 5 as white against 3 as black fails this test because 5 is higher, and the
            // next line returns false because 3, the lower odd number, had black.
            if (g.White!.StartNumber % 2 == 1 && (g.Black!.StartNumber % 2 == 0 || g.White.StartNumber < g.Black.StartNumber)) return true;
            if (g.Black!.StartNumber % 2 == 1) return false;
        }
        return true;
    }

    // Downfloat: Spieler hatte vor der Runde mehr Punkte als der Gegner; Upfloat: weniger.
    private static bool HadFloat(Player p, List<Pairing> history, int targetRound, bool down)
    {
        // Round 0 or less has no games, so the lookups for round - 1 and round - 2 early in the
        // event report no float.
        if (targetRound <= 0) return false;
        Pairing? g = history.FirstOrDefault(x => x.Round == targetRound && !x.IsBye && x.White is not null && x.Black is not null && (ReferenceEquals(x.White, p) || ReferenceEquals(x.Black, p)));
        if (g is null) return false;
        Player opp = ReferenceEquals(g.White, p) ? g.Black! : g.White!;
        // Scores come from results before that round, so the float reflects the standings when the
        // game was paired; equal scores count as no float.
        double pScore = ScoreBeforeRound(p, history, targetRound);
        double oScore = ScoreBeforeRound(opp, history, targetRound);
        if (Math.Abs(pScore - oScore) < 0.0001) return false;
        return down ? pScore > oScore : pScore < oScore;
    }

    /// <summary>
    /// Sums points from all entries before round that list the player as white or black: a bye
    /// counts 1, the listed decisive and drawn strings count normally, and anything else, such as
    /// the '–' set by AddPair, counts 0.
    /// </summary>
    public static double ScoreBeforeRound(Player p, List<Pairing> history, int round)
    {
        double s = 0;
        foreach (Pairing g in history.Where(x => x.Round < round && (ReferenceEquals(x.White, p) || ReferenceEquals(x.Black, p))))
        {
            if (g.IsBye) { s += 1; continue; }
            string r = (g.Result ?? "").Trim();
            if (r == "1-0") s += ReferenceEquals(g.White, p) ? 1 : 0;
            else if (r == "0-1") s += ReferenceEquals(g.Black, p) ? 1 : 0;
            else if (r == "½-½" || r == "1/2-1/2") s += 0.5;
        }
        return s;
    }

    private static bool HavePlayed(Player a, Player b, List<Pairing> history) =>
        history.Any(g => !g.IsBye && g.White is not null && g.Black is not null && ((ReferenceEquals(g.White, a) && ReferenceEquals(g.Black, b)) || ReferenceEquals(g.White, b) && ReferenceEquals(g.Black, a)));

    /// <summary>
    /// A bye is stored with the player as White, so only that side is checked.
    /// </summary>
    private static bool HasFullPointBye(Player p, List<Pairing> history) =>
        history.Any(g => g.IsBye && ReferenceEquals(g.White, p));

    /// <summary>
    /// Counts the rounds found anywhere in history in which the player has no real game, so byes
    /// and absences both count.
    /// </summary>
    private static int UnplayedCount(Player p, List<Pairing> history) =>
        history.Select(g => g.Round).Distinct().Count(r => !history.Any(g => g.Round == r && !g.IsBye && (ReferenceEquals(g.White, p) || ReferenceEquals(g.Black, p))));

    private static void ValidateNoRematchesOrThrow(List<Pairing> current, List<Pairing> history, int round)
    {
        foreach (Pairing g in current.Where(g => !g.IsBye && g.White is not null && g.Black is not null))
            if (HavePlayed(g.White!, g.Black!, history))
                throw new InvalidOperationException($"FIDE-Dutch C1 verletzt: {g.White!.Name} und {g.Black!.Name} würden in Runde {round} erneut gegeneinander spielen.");
    }

    /// <summary>
    /// Checks that every entry carries the given round, that no player is placed twice, that the
    /// number of byes equals the active count modulo 2, and that as many players were placed as are
    /// active.
    /// </summary>
    private static void ValidateRoundOrThrow(List<Pairing> pairings, int activePlayerCount, int round)
    {
        var used = new HashSet<Player>();
        int byes = 0;
        foreach (Pairing p in pairings)
        {
            if (p.Round != round) throw new InvalidOperationException($"Ungültige Rundennummer in Runde {round}.");
            if (p.White is null) throw new InvalidOperationException($"Paarung ohne Spieler in Runde {round}.");
            if (!used.Add(p.White)) throw new InvalidOperationException($"{p.White.Name} wurde in Runde {round} mehrfach eingeteilt.");
            if (p.IsBye) { byes++; continue; }
            if (p.Black is null || !used.Add(p.Black)) throw new InvalidOperationException($"Ein Spieler wurde in Runde {round} mehrfach eingeteilt.");
        }
        if (byes != activePlayerCount % 2) throw new InvalidOperationException($"Runde {round}: falsche Anzahl Freilose.");
        if (used.Count != activePlayerCount) throw new InvalidOperationException($"Runde {round}: nicht alle aktiven Spieler wurden genau einmal berücksichtigt.");
    }

    /// <summary>
    /// The order of a and b only matters for the colour flag; the game gets the placeholder result
    /// '–', which ScoreBeforeRound scores as 0 for both sides.
    /// </summary>
    private static void AddPair(List<Pairing> result, Player a, Player b, int round, int board, bool aWhite)
    {
        Player white = aWhite ? a : b;
        Player black = aWhite ? b : a;
        white.WhiteGames++;
        black.BlackGames++;
        result.Add(new Pairing { Board = board, Round = round, White = white, Black = black, Result = "–" });
    }

    /// <summary>
    /// A bye entry uses board 0, the player as White, no Black and the result 'Freilos', and it
    /// raises the player's bye counter.
    /// </summary>
    private static void AddBye(List<Pairing> result, Player bye, int round)
    {
        bye.Byes++;
        result.Add(new Pairing { Board = 0, Round = round, White = bye, Black = null, Result = "Freilos" });
    }

    /// <summary>
    /// One chosen game in the search, with AWhite giving the colour from A's side.
    /// </summary>
    private sealed record PairChoice(Player A, Player B, bool AWhite);
}
