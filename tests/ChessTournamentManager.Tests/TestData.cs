/*
 * P makes a player named after its start number. G makes a pairing and, when black is null, a bye
 * on board 0 with result "Freilos", whatever result is passed; its default "–" marks an open game.
 * Meet compares players by reference, in either colour.
 */
using ChessTournamentManager.Models;

namespace ChessTournamentManager.Tests;

/// <summary>
/// Builds players and pairings for the tests.
/// </summary>
internal static class TestData
{
    public static Player P(int startNumber, int? rating = null, double points = 0) =>
        new() { StartNumber = startNumber, Name = $"Spieler {startNumber}", Rating = rating, Points = points };

    public static Pairing G(int round, Player white, Player? black, string result = "–") =>
        new() { Round = round, Board = black is null ? 0 : 1, White = white, Black = black, Result = black is null ? "Freilos" : result };

    public static bool Meet(Pairing g, Player a, Player b) =>
        (g.White == a && g.Black == b) || (g.White == b && g.Black == a);
}
