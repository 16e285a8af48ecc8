/*
 * One board's game in a given round, with its result text.
 */
namespace ChessTournamentManager.Models;

public class Pairing
{
    public int Board { get; set; }
    public int Round { get; set; }
    public Player? White { get; set; }
    public Player? Black { get; set; }
    public string Result { get; set; } = "–";
    /// <summary>
    /// A pairing with no Black player counts as a bye for White.
    /// </summary>
    public bool IsBye => Black is null;
}
