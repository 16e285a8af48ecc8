/*
 * Carries one player's rating outcome for display; ChangeText shows a dash for players without an
 * old rating, else the change signed to one decimal, so -2 gives -2.0.
 */
using ChessTournamentManager.Models;

namespace ChessTournamentManager.Services;

public sealed class EloResult
{
    public Player Player { get; init; } = null!;
    public int? OldRating { get; init; }
    public double Score { get; init; }
    public double ExpectedScore { get; init; }
    public int RatedGames { get; init; }
    public double Change { get; init; }
    public int? NewRating { get; init; }

    public string PlayerName => Player.Name;
    public string ChangeText => OldRating == null ? "–" : $"{Change:+0.0;-0.0;0.0}";
}
