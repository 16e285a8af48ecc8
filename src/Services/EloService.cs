using System;
using System.Collections.Generic;
using System.Linq;
using ChessTournamentManager.Models;

namespace ChessTournamentManager.Services
{
    /// <summary>
    /// E-Bilanz / Soll-Ist-DWZ-Vergleich.
    /// Berechnet für jeden Spieler mit bekanntem Rating eine
    /// erwartete Wertungsveränderung mit dem K-Faktor (Default K=20):
    ///     newRating = oldRating + K × (actualScore - expectedScore)
    /// summiert über alle Partien gegen Gegner, die ebenfalls ein
    /// Rating haben. Bye-Partien, Partien ohne Ergebnis UND Partien
    /// gegen Gegner ohne Rating werden übersprungen.
    /// </summary>
    public static class EloService
    {
        /// <summary>
        /// Berechnet die erwartete Wertungsveränderung pro Spieler anhand
        /// der Pairings.
        ///
        /// Rückgabe: Liste von <see cref="EloResult"/> in Startnummer-Reihenfolge.
        /// Spieler ohne Rating erhalten ``OldRating = null``,
        /// ``Change = null``, ``RatedGames = 0``.
        /// Spieler mit Rating, die in keiner gewerteten Partie vorkommen,
        /// erhalten ``Change = 0``, ``NewRating = OldRating`` und ``RatedGames = 0``.
        ///
        /// kFactor: Default 20. Werte kleiner 1 werden auf 20
        /// gesetzt (Schutz gegen UI-/JSON-Eingabefehler).
        /// </summary>
        public static List<EloResult> Calculate(IEnumerable<Player> players,
                                                IEnumerable<Pairing> pairings,
                                                int kFactor)
        {
            // Zero or negative K would flatten or invert every change.
            if (kFactor < 1) kFactor = 20;

            // Gewertete Partien: keine Bye-Partie.
            // White/Black können null sein bei Bye — wir filtern
            // diese natürlich raus.
            var rated = pairings
                .Where(p => !p.IsBye && p.White != null && p.Black != null)
                .ToList();

            var results = new List<EloResult>();
            foreach (var p in players.OrderBy(p => p.StartNumber))
            {
                // Unrated players still get an entry so the list covers every player in
                // start-number order.
                if (p.Rating is null)
                {
                    // Spieler ohne Rating: keine Berechnung.
                    results.Add(new EloResult { Player = p });
                    continue;
                }

                double sumActual = 0.0;
                double sumExpected = 0.0;
                int ratedGames = 0;

                foreach (var g in rated)
                {
                    // Matching is by reference, so the Player objects in pairings must be the same
                    // instances as those in players. Equal but separate objects are not matched.
                    bool isWhite = ReferenceEquals(g.White, p);
                    bool isBlack = ReferenceEquals(g.Black, p);
                    if (!isWhite && !isBlack) continue;

                    // Games against unrated opponents are skipped for the rated player only. They
                    // add nothing to either sum and do not count in RatedGames.
                    Player opp = isWhite ? g.Black! : g.White!;
                    if (opp is null || opp.Rating is null) continue;

                    double? actual = ActualScore(g.Result, isWhite);
                    // Unparsed results are treated as not played rather than as a loss.
                    if (actual is null) continue; // offene / unbekannte Result-Notation

                    // Erwartungswert:
                    // E = 1 / (1 + 10 ^ ((oppRating - myRating) / 400))
                    double expected = 1.0 / (1.0 + Math.Pow(10.0, (opp.Rating.Value - p.Rating.Value) / 400.0));

                    sumActual += actual.Value;
                    sumExpected += expected;
                    ratedGames++;
                }

                // Sums are taken over the whole tournament before K is applied, so a result counts
                // once per game. Example with K=20, 1600 vs 1400: E = 1/(1+10^(-0.5)) ≈ 0.76; a
                // win gives 20 × (1 − 0.76) ≈ +4.8 and a new rating of 1605.
                double change = kFactor * (sumActual - sumExpected);
                results.Add(new EloResult
                {
                    Player = p,
                    OldRating = p.Rating,
                    Score = sumActual,
                    ExpectedScore = sumExpected,
                    RatedGames = ratedGames,
                    Change = change,
                    NewRating = (int)Math.Round(p.Rating.Value + change, MidpointRounding.AwayFromZero),
                });
            }
            return results;
        }

        /// <summary>
        /// Tatsächlicher Score 0..1 für den angegebenen Spieler aus
        /// der Result-Notation. Bekannte Werte:
        ///   "1-0"        → 1.0 (Weiß siegt)
        ///   "0-1"        → 0.0 (Schwarz siegt)
        ///   "1/2-1/2"    → 0.5 (Remis)
        ///   "½-½"        → 0.5 (Remis, Unicode-Variante)
        ///   "0,5-0,5"    → 0.5 (Remis)
        ///   ""           → null (offen / kein Result)
        /// Andere Notationen (z. B. 1:0) werden nicht geparst und
        /// als offen behandelt.
        /// </summary>
        private static double? ActualScore(string result, bool playerIsWhite)
        {
            // Trim and lower-casing let surrounding spaces and letter case pass. Null becomes
            // empty and therefore unplayed.
            var r = (result ?? string.Empty).Trim().ToLowerInvariant();
            // StartsWith also accepts trailing text after the score, such as an annotation. The
            // draw forms below must match exactly.
            if (r.StartsWith("1-0"))
                return playerIsWhite ? 1.0 : 0.0;
            if (r.StartsWith("0-1"))
                return playerIsWhite ? 0.0 : 1.0;
            if (r == "½-½" || r == "1/2-1/2" || r == "0,5-0,5")
                return 0.5;
            return null;
        }
    }
}
