/*
 * Stores a participant's identity, rating, score and colour and bye counts, plus activity flags
 * that combine into a German status label.
 */
namespace ChessTournamentManager.Models;

public class Player
{
    public int StartNumber { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Null marks an unrated player.
    /// </summary>
    public int? Rating { get; set; }
    public string Club { get; set; } = string.Empty;
    public double Points { get; set; }
    public int WhiteGames { get; set; }
    public int BlackGames { get; set; }
    public int Byes { get; set; }
    public bool IsActive { get; set; } = true;
    public bool IsLateEntry { get; set; }
    public int JoinedRound { get; set; } = 1;

    /// <summary>
    /// Late entry wins over the active flag, so a late entrant shows the late-entry text with its
    /// joined round even when inactive.
    /// </summary>
    public string Status => IsLateEntry
        ? $"Später eingestiegen (Runde {JoinedRound})"
        : IsActive
            ? "Aktiv"
            : "Inaktiv";
}
