/*
 * Builds sample players with random ratings and surnames, with first names cycling by start
 * number, and returns them sorted strongest first.
 */
using ChessTournamentManager.Models;

namespace ChessTournamentManager.Services;

public static class TestDataService
{
    private static readonly string[] FirstNames =
    {
        "Anna", "Bernd", "Claudia", "Daniel", "Eva", "Frank", "Gisela",
        "Hans", "Iris", "Jan", "Karin", "Lukas", "Maria", "Norbert",
        "Olaf", "Petra", "Ralf", "Sabine", "Thomas", "Uwe", "Vera", "Walter"
    };

    private static readonly string[] LastNames =
    {
        "Müller", "Schmidt", "Schneider", "Fischer", "Weber", "Meyer",
        "Wagner", "Becker", "Schulz", "Hoffmann", "Koch", "Richter",
        "Klein", "Wolf"
    };

    public static List<Player> CreatePlayers(
        int count,
        int minRating = 1200,
        int maxRating = 2200,
        bool includeUnrated = false)
    {
        var random = Random.Shared;
        var players = new List<Player>();

        // A count of zero or less gives an empty list.
        for (var number = 1; number <= count; number++)
        {
            // Next excludes its upper bound, so the added one makes maxRating itself possible;
            // with the defaults ratings run from 1200 to 2200 inclusive.
            int? rating = random.Next(minRating, maxRating + 1);

            // When requested, every fifth start number (5, 10, 15) is left unrated.
            if (includeUnrated && number % 5 == 0)
            {
                rating = null;
            }

            // First names wrap after 22 entries, so player 23 gets the first name again; surnames
            // may repeat, and every third player joins the test club.
            players.Add(new Player
            {
                StartNumber = number,
                Name = $"{FirstNames[(number - 1) % FirstNames.Length]} {LastNames[random.Next(LastNames.Length)]}",
                Rating = rating,
                Club = number % 3 == 0 ? "SC Testverein" : string.Empty
            });
        }

        // Unrated players sort as 0 and land after rated ones; equal ratings keep start number
        // order.
        return players
            .OrderByDescending(p => p.Rating ?? 0)
            .ThenBy(p => p.StartNumber)
            .ToList();
    }
}
