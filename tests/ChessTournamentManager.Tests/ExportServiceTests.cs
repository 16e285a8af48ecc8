/*
 * Played builds a tournament two rounds in with names that contain the CSV separator and HTML
 * markup, and with a bye in each round. The CSV test checks the section headings, the semicolon
 * separator, quoting of fields that contain it, the decimal comma and the bye row. The HTML test
 * checks that names and the title are encoded and that cross-table cells are read from the row
 * player's side.
 */
using ChessTournamentManager.Models;
using ChessTournamentManager.Services;
using static ChessTournamentManager.Tests.TestData;

namespace ChessTournamentManager.Tests;

public class ExportServiceTests
{
    private static (Tournament, List<Pairing>) Played()
    {
        Player a = P(1, 1600, 0.5), b = P(2, 1500, 1.5), c = P(3, null, 1);
        a.Name = "Meier; Max";
        b.Name = "<Tal>";
        var tournament = new Tournament { Name = "Open <2026>", CurrentRound = 2, Rounds = 5 };
        foreach (var p in new[] { a, b, c }) tournament.Players.Add(p);
        // G turns any pairing without a Black player into a "Freilos" bye, so the "" result passed
        // for a in round 2 is ignored.
        return (tournament, [G(1, a, b, "0-1"), G(1, c, null), G(2, b, c, "½-½"), G(2, a, null, "")]);
    }

    [Fact]
    public void CreateCsv_WritesSections_QuotesSeparators_UsesDecimalComma_ShowsByes()
    {
        var (tournament, pairings) = Played();

        var lines = ExportService.CreateCsv(tournament, pairings, true, true, true).Split(Environment.NewLine);

        Assert.Equal("Turnier;Open <2026>", lines[0]);
        Assert.Equal("Runde;2;von;5", lines[2]);
        Assert.Contains("TEILNEHMER", lines);
        Assert.Contains("\"Meier; Max\";1600;;0,5", lines);
        Assert.Contains("TABELLE", lines);
        Assert.Contains("1;<Tal>;1500;1,5", lines);
        Assert.Contains("PAARUNGEN RUNDE 1", lines);
        Assert.Contains("1;\"Meier; Max\";1600;0-1;<Tal>;1500", lines);
        // The bye row for the unrated c has empty rating and opponent fields.
        Assert.Contains(";Spieler 3;;Freilos;;", lines);
    }

    [Fact]
    public void Html_EncodesNames_ReadsCrossTableFromRowPlayer_EncodesTitle()
    {
        var (tournament, pairings) = Played();

        var fragment = ExportService.CreateResponsiveWordPressHtml(tournament, pairings, true, true, true);
        var document = ExportService.WrapAsHtmlDocument(fragment, tournament.Name);

        Assert.Contains("&lt;Tal&gt;", fragment);
        Assert.DoesNotContain("<Tal>", fragment);
        // <Tal> ranks first and won with Black: the row reads 1-0 against Meier.
        var cross = fragment[fragment.IndexOf("<table class=\"stm-cross\">")..];
        // The row of <Tal>, ranked first, has its own cell, then a draw with c (½ as &#189;), then
        // the win against Meier.
        Assert.Contains("<td class=\"stm-self\">×</td><td>&#189;-&#189;</td><td>1-0</td>", cross);
        Assert.Contains("<title>Open &lt;2026&gt;</title>", document);
        Assert.Contains(fragment, document);
    }
}
