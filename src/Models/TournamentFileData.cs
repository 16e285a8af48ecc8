/*
 * Saved form of a tournament: players travel inside the tournament, while pairings point to them
 * by start number instead of by object.
 */
namespace ChessTournamentManager.Models;

public sealed class TournamentFileData
{
    public string FileFormat { get; set; } = "Schachturnier-Manager";
    public int FormatVersion { get; set; } = 3;

    public Tournament Tournament { get; set; } = null!;
    public List<TournamentPairingData> Pairings { get; set; } = new();
}

public sealed class TournamentPairingData
{
    public int Board { get; set; }
    public int Round { get; set; }
    /// <summary>
    /// Null means no player in that seat, as with Black in a bye.
    /// </summary>
    public int? WhiteStartNumber { get; set; }
    public int? BlackStartNumber { get; set; }
    public string Result { get; set; } = "–";
}
