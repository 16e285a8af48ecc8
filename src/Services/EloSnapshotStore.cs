using System.Collections.Generic;
using System.Linq;
using ChessTournamentManager.Models;

namespace ChessTournamentManager.Services
{
    /// <summary>
    /// Kleiner In-Memory-Cache für den letzten Elo-Snapshot.
    /// Set speichert Kopien der übergebenen Ergebnisse; For liefert
    /// das Ergebnis zum angegebenen Spieler oder null.
    /// </summary>
    public static class EloSnapshotStore
    {
        /// <summary>
        /// Starts empty, so For returns null for everyone until the first Set.
        /// </summary>
        public static List<EloResult> Latest { get; private set; } = new List<EloResult>();

        /// <summary>
        /// Copies each result so that later changes to the caller's objects do not alter the
        /// snapshot. The Player reference itself is shared, not copied.
        /// </summary>
        public static void Set(IEnumerable<EloResult> results)
        {
            Latest = results
                .Select(r => new EloResult
                {
                    Player = r.Player,
                    OldRating = r.OldRating,
                    Score = r.Score,
                    ExpectedScore = r.ExpectedScore,
                    RatedGames = r.RatedGames,
                    Change = r.Change,
                    NewRating = r.NewRating,
                })
                .ToList();
        }

        /// <summary>
        /// Matches by reference like the calculation. It returns the first match, or null when the
        /// player was not in the snapshot.
        /// </summary>
        public static EloResult? For(Player p) =>
            Latest.FirstOrDefault(r => ReferenceEquals(r.Player, p));
    }
}
