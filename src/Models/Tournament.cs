/*
 * Holds a tournament's settings and player list; the observable collection lets bound views react
 * when players are added or removed.
 */
using System.Collections.ObjectModel;

namespace ChessTournamentManager.Models;

public class Tournament
{
    public string Name { get; set; } = "Neues Turnier";
    public string Location { get; set; } = string.Empty;
    public string Director { get; set; } = string.Empty;
    public DateTime StartDate { get; set; } = DateTime.Today;
    /// <summary>
    /// Planned number of rounds, five by default.
    /// </summary>
    public int Rounds { get; set; } = 5;
    public TournamentType Type { get; set; } = TournamentType.Swiss;
    public bool ReturnRound { get; set; }
    /// <summary>
    /// Stays zero until a round is set.
    /// </summary>
    public int CurrentRound { get; set; }
    public ObservableCollection<Player> Players { get; } = new();
}

/// <summary>
/// Pairing systems a tournament can use; Swiss is the default.
/// </summary>
public enum TournamentType
{
    Swiss,
    PerformanceGroup,
    RoundRobin,
    Knockout
}
