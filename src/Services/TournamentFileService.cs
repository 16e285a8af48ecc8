/*
 * Writes a tournament and its pairings to one indented JSON document and reads them back. Save
 * stores each pairing with its players' start numbers instead of the player objects. Load turns
 * those numbers back into references to players in the loaded tournament's own list. Start numbers
 * are therefore the only link between the two, and if two players share a number, Find returns the
 * first of them.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using ChessTournamentManager.Models;

namespace ChessTournamentManager.Services;

/// <summary>
/// Saves and opens tournament files: a <see cref="TournamentFileData"/> as indented JSON.
/// </summary>
public static class TournamentFileService
{
    // Populate fills the get-only Tournament.Players in place.
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate
    };

    public static void Save(string path, Tournament tournament, IEnumerable<Pairing> pairings)
    {
        var data = new TournamentFileData
        {
            Tournament = tournament,
            Pairings = pairings.Select(p => new TournamentPairingData
            {
                Board = p.Board,
                Round = p.Round,
                WhiteStartNumber = p.White?.StartNumber,
                BlackStartNumber = p.Black?.StartNumber,
                Result = p.Result
            }).ToList()
        };
        // Overwrites any existing file at the path.
        File.WriteAllText(path, JsonSerializer.Serialize(data, Options));
    }

    public static (Tournament Tournament, List<Pairing> Pairings) Load(string path)
    {
        var data = JsonSerializer.Deserialize<TournamentFileData>(File.ReadAllText(path), Options);
        // Deserialize returns null for a JSON null document, so this check covers both a null
        // document and a missing Tournament.
        if (data?.Tournament is null)
            throw new InvalidDataException("Die Datei enthält kein Turnier.");

        // Pairings get the loaded tournament's own players, since every service matches by reference.
        Player? Find(int? startNumber) => data.Tournament.Players.FirstOrDefault(p => p.StartNumber == startNumber);
        var pairings = data.Pairings.Select(p => new Pairing
        {
            Board = p.Board,
            Round = p.Round,
            White = Find(p.WhiteStartNumber),
            Black = Find(p.BlackStartNumber),
            Result = p.Result
        }).ToList();
        return (data.Tournament, pairings);
    }
}
