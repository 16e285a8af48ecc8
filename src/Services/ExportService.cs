/*
 * Turns a tournament and its pairings into two export formats: semicolon-separated CSV text and a
 * self-contained HTML fragment meant for pasting into a WordPress page. Each builder reads the
 * pairings into a list once. It then appends sections in a fixed order, most of them guarded by an
 * include flag, and takes the ranking from FideTieBreakService.Calculate, whose order becomes the
 * printed rank. Names and results pass through Csv or H before they are written.
 * WrapAsHtmlDocument can turn the HTML fragment into a standalone page.
 */
using System.Globalization;
using System.Text;

using System.Net;

using ChessTournamentManager.Models;

namespace ChessTournamentManager.Services;

/// <summary>
/// Builds CSV and responsive WordPress HTML exports.
/// </summary>
public static class ExportService
{
    /// <summary>
    /// Writes a header block with the name, the system and the progress (for example
    /// "Runde;3;von;7"), then the optional participants, standings and per-round pairing sections,
    /// each ended by a blank line. The semicolon separator lets the decimal commas produced by the
    /// de-DE number format sit in a field without quoting.
    /// </summary>
    public static string CreateCsv(Tournament tournament, IEnumerable<Pairing> pairings, bool includePlayers, bool includeStandings, bool includePairings, bool showStartNumbers = false)
    {
        // The pairings are enumerated once into a list because the standings and pairing sections
        // each read them again.
        var pairingList = pairings.ToList();
        var builder = new StringBuilder();
        builder.AppendLine($"Turnier;{Csv(tournament.Name)}");
        builder.AppendLine($"System;{Csv(GetTournamentTypeName(tournament.Type))}");
        builder.AppendLine($"Runde;{tournament.CurrentRound};von;{tournament.Rounds}");
        builder.AppendLine();

        if (includePlayers)
        {
            builder.AppendLine("TEILNEHMER");
            // With showStartNumbers the start number becomes an extra first column, in this header
            // and in every row below.
            builder.AppendLine(showStartNumbers ? "Startnummer;Name;ELO/DWZ;Verein;Punkte" : "Name;ELO/DWZ;Verein;Punkte");
            // Participants are listed alphabetically by name, not by rank or start number.
            foreach (var player in tournament.Players.OrderBy(p => p.Name))
            {
                // Points use the "0.0" pattern in de-DE, so 2.5 is written as "2,5". A missing
                // rating leaves the field empty.
                var row = $"{Csv(player.Name)};{player.Rating?.ToString()};{Csv(player.Club)};{player.Points.ToString("0.0", CultureInfo.GetCultureInfo("de-DE"))}";
                builder.AppendLine(showStartNumbers ? $"{player.StartNumber};{row}" : row);
            }
            builder.AppendLine();
        }

        if (includeStandings)
        {
            builder.AppendLine("TABELLE");
            builder.AppendLine(showStartNumbers ? "Rang;Startnummer;Spieler;ELO/DWZ;Punkte" : "Rang;Spieler;ELO/DWZ;Punkte");
            // The order returned here is taken as the ranking: rank just counts up from 1, so
            // players with equal scores still get distinct consecutive ranks.
            var rankedPlayers = FideTieBreakService.Calculate(tournament, pairingList);
            var rank = 1;
            foreach (var row in rankedPlayers)
            {
                var standing = $"{Csv(row.Player.Name)};{row.Player.Rating?.ToString()};{row.Score.ToString("0.0", CultureInfo.GetCultureInfo("de-DE"))}";
                builder.AppendLine(showStartNumbers ? $"{rank++};{row.Player.StartNumber};{standing}" : $"{rank++};{standing}");
            }
            builder.AppendLine();
        }

        if (includePairings)
        {
            // Pairings of round 0 or below are left out. The rest form one block per round, in
            // ascending round order.
            foreach (var group in pairingList.Where(p => p.Round > 0).GroupBy(p => p.Round).OrderBy(g => g.Key))
            {
                builder.AppendLine($"PAARUNGEN RUNDE {group.Key}");
                builder.AppendLine("Brett;Weiß;ELO;Ergebnis;Schwarz;ELO");
                // Byes get int.MaxValue as their sort key, so they come after every real board.
                // Their board column stays empty.
                foreach (var pairing in group.OrderBy(p => p.IsBye ? int.MaxValue : p.Board))
                {
                    var board = pairing.IsBye ? "" : pairing.Board.ToString();
                    // A bye writes "Freilos" into the result column in place of its stored result.
                    // A missing player is written as an empty name.
                    builder.AppendLine($"{board};{Csv(pairing.White?.Name ?? "")};{pairing.White?.Rating?.ToString()};{Csv(pairing.IsBye ? "Freilos" : pairing.Result)};{Csv(pairing.Black?.Name ?? "")};{pairing.Black?.Rating?.ToString()}");
                }
                builder.AppendLine();
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Creates a mobile-friendly, theme-safe HTML fragment for WordPress with standings,
    /// pairings, participants, a cross table and player records, styled by small
    /// self-contained CSS.
    /// </summary>
    public static string CreateResponsiveWordPressHtml(Tournament tournament, IEnumerable<Pairing> pairings, bool includePlayers, bool includeStandings, bool includePairings, bool showStartNumbers = false)
    {
        var pairingList = pairings.ToList();
        // The random 8-hex-character id prefixes every CSS selector and every anchor, so several
        // exported fragments on one page neither restyle each other nor share jump targets.
        var id = "stm-" + Guid.NewGuid().ToString("N")[..8];
        var html = new StringBuilder();
        // The outer div carries both the scoped id and the stm-theme-safe class that the second
        // style block targets.
        html.AppendLine($"<div id=\"{id}\" class=\"stm-turnier stm-theme-safe\">");
        html.AppendLine("<style>");
        // Doubled braces in these interpolated strings emit literal CSS braces. Below 640px the
        // hide-mobile columns disappear and the padding shrinks.
        html.AppendLine($"#{id}{{font-family:Arial,sans-serif;max-width:1100px;margin:1.5rem auto;color:#1f2937}} #{id} h2,#{id} h3{{margin:.4rem 0 1rem}} #{id} .stm-meta{{color:#6b7280;margin-bottom:1.2rem}} #{id} .stm-scroll{{width:100%;overflow-x:auto;-webkit-overflow-scrolling:touch}} #{id} table{{width:100%;border-collapse:collapse;background:#fff}} #{id} th,#{id} td{{padding:.7rem .65rem;border-bottom:1px solid #e5e7eb;text-align:left;white-space:nowrap}} #{id} th{{background:#f3f4f6;font-weight:700}} #{id} .stm-rank{{font-weight:700}} #{id} .stm-result{{font-weight:700;text-align:center}} #{id} .stm-section{{margin:1.5rem 0}} #{id} .stm-bye{{font-style:italic;color:#4b5563}} @media(max-width:640px){{#{id}{{font-size:14px}} #{id} th,#{id} td{{padding:.55rem .45rem}} #{id} .hide-mobile{{display:none}} #{id} h2{{font-size:1.35rem}}}}");
        // The !important colours force a white background and dark text, so the tables stay
        // readable when the surrounding theme sets dark or coloured styles of its own.
        html.AppendLine($"#{id}.stm-theme-safe{{background:#ffffff!important;color:#111827!important;padding:18px;border-radius:10px}} #{id}.stm-theme-safe h2,#{id}.stm-theme-safe h3{{color:#111827!important}} #{id}.stm-theme-safe .stm-meta{{color:#4b5563!important}} #{id}.stm-theme-safe table,#{id}.stm-theme-safe tbody,#{id}.stm-theme-safe tr,#{id}.stm-theme-safe td{{background:#ffffff!important;color:#111827!important}} #{id}.stm-theme-safe th{{background:#f3f4f6!important;color:#111827!important}} #{id}.stm-theme-safe td strong{{color:#111827!important}} #{id}.stm-theme-safe a,#{id}.stm-theme-safe a:link,#{id}.stm-theme-safe a:visited{{color:#1d4ed8!important;text-decoration:none}} #{id}.stm-theme-safe .stm-bye{{color:#4b5563!important}} #{id}.stm-theme-safe .stm-result{{color:#111827!important}}");
        // The first two cross-table columns, place and name, are sticky on the left, so they stay
        // visible while the per-opponent columns scroll sideways.
        html.AppendLine($"#{id} .stm-player-link{{font-weight:700;color:#1d4ed8!important;text-decoration:underline!important;text-underline-offset:2px}} #{id} .stm-nav{{display:flex;gap:.55rem;flex-wrap:wrap;margin:1rem 0 1.4rem}} #{id} .stm-nav a{{display:inline-block;padding:.45rem .7rem;border:1px solid #cbd5e1;border-radius:6px;background:#f8fafc!important;color:#1d4ed8!important;font-weight:700}} #{id} .stm-profile{{border:1px solid #e5e7eb;border-radius:8px;padding:14px;margin:1rem 0;background:#fff!important}} #{id} .stm-profile h4{{margin:0 0 .7rem;color:#111827!important}} #{id} .stm-back{{display:inline-block;margin-top:.7rem;font-size:.92em}} #{id} .stm-cross td,#{id} .stm-cross th{{text-align:center}} #{id} .stm-cross td:first-child,#{id} .stm-cross th:first-child,#{id} .stm-cross td:nth-child(2),#{id} .stm-cross th:nth-child(2){{text-align:left;position:sticky;left:0;background:#fff!important;z-index:1}} #{id} .stm-cross .stm-self{{background:#e5e7eb!important;font-weight:700}} @media(max-width:640px){{#{id} .stm-profile{{padding:10px}}}}");
        html.AppendLine("</style>");
        html.AppendLine($"<h2>♟ {H(tournament.Name)}</h2>");
        // Before the first round, when CurrentRound is 0, the meta line says the tournament has
        // not started instead of showing "Runde 0 von n".
        html.AppendLine($"<div class=\"stm-meta\">{H(GetTournamentTypeName(tournament.Type))} · {tournament.Players.Count} Spieler · {(tournament.CurrentRound == 0 ? "noch nicht gestartet" : $"Runde {tournament.CurrentRound} von {tournament.Rounds}")}</div>");
        // The navigation always links to the standings, cross table and player-record anchors.
        html.AppendLine($"<nav class=\"stm-nav\"><a href=\"#stm-table-{id}\">Tabelle</a><a href=\"#stm-cross-{id}\">Kreuztabelle</a><a href=\"#stm-players-{id}\">Spieler-Bilanzen</a></nav>");

        if (includeStandings)
        {
            html.Append($"<section id=\"stm-table-{id}\" class=\"stm-section\"><h3>Aktuelle Tabelle</h3><div class=\"stm-scroll\"><table><thead><tr><th>Rang</th>");
            if (showStartNumbers) html.Append("<th class=\"hide-mobile\">St.-Nr.</th>");
            html.AppendLine("<th>Spieler</th><th class=\"hide-mobile\">ELO/DWZ</th><th>Punkte</th></tr></thead><tbody>");
            var rankedPlayers = FideTieBreakService.Calculate(tournament, pairingList);
            var rank = 1;
            foreach (var row in rankedPlayers)
            {
                html.Append($"<tr><td class=\"stm-rank\">{rank++}</td>");
                if (showStartNumbers) html.Append($"<td class=\"hide-mobile\">{row.Player.StartNumber}</td>");
                // Each name links to that player's record article further down, keyed by start
                // number. A missing rating shows as a dash.
                html.Append($"<td><a class=\"stm-player-link\" href=\"#stm-player-{id}-{row.Player.StartNumber}\">{H(row.Player.Name)}</a></td><td class=\"hide-mobile\">{row.Player.Rating?.ToString() ?? "–"}</td><td><strong>{row.Score.ToString("0.0", CultureInfo.GetCultureInfo("de-DE"))}</strong></td></tr>");
                html.AppendLine();
            }
            html.AppendLine("</tbody></table></div></section>");
        }

        if (includePairings)
        {
            // Uses the same round filter and bye-last ordering as CreateCsv.
            foreach (var group in pairingList.Where(p => p.Round > 0).GroupBy(p => p.Round).OrderBy(g => g.Key))
            {
                html.Append($"<section class=\"stm-section\"><h3>Runde {group.Key}</h3><div class=\"stm-scroll\"><table><thead><tr><th>Brett</th><th>Weiß</th><th class=\"hide-mobile\">ELO</th><th>Ergebnis</th><th>Schwarz</th><th class=\"hide-mobile\">ELO</th></tr></thead><tbody>");
                html.AppendLine();
                foreach (var pairing in group.OrderBy(p => p.IsBye ? int.MaxValue : p.Board))
                {
                    // A bye row puts the player in the White column and dashes in the board,
                    // opponent and opponent-rating cells.
                    if (pairing.IsBye)
                        html.Append($"<tr class=\"stm-bye\"><td>–</td><td>{H(pairing.White?.Name ?? "")}</td><td class=\"hide-mobile\">{pairing.White?.Rating?.ToString() ?? "–"}</td><td class=\"stm-result\">Freilos</td><td>–</td><td class=\"hide-mobile\">–</td></tr>");
                    else
                        html.Append($"<tr><td>{pairing.Board}</td><td>{H(pairing.White?.Name ?? "")}</td><td class=\"hide-mobile\">{pairing.White?.Rating?.ToString() ?? "–"}</td><td class=\"stm-result\">{H(pairing.Result)}</td><td>{H(pairing.Black?.Name ?? "–")}</td><td class=\"hide-mobile\">{pairing.Black?.Rating?.ToString() ?? "–"}</td></tr>");
                    html.AppendLine();
                }
                html.AppendLine("</tbody></table></div></section>");
            }
        }

        if (includePlayers)
        {
            html.Append("<section class=\"stm-section\"><h3>Teilnehmer</h3><div class=\"stm-scroll\"><table><thead><tr>");
            if (showStartNumbers) html.Append("<th>St.-Nr.</th>");
            html.AppendLine("<th>Spieler</th><th>ELO/DWZ</th><th class=\"hide-mobile\">Verein</th></tr></thead><tbody>");
            // As in the CSV, participants are sorted by name.
            foreach (var player in tournament.Players.OrderBy(p => p.Name))
            {
                html.Append("<tr>"); if (showStartNumbers) html.Append($"<td>{player.StartNumber}</td>");
                html.Append($"<td>{H(player.Name)}</td><td>{player.Rating?.ToString() ?? "–"}</td><td class=\"hide-mobile\">{H(string.IsNullOrWhiteSpace(player.Club) ? "–" : player.Club)}</td></tr>"); html.AppendLine();
            }
            html.AppendLine("</tbody></table></div></section>");
        }

        // The cross table and player records are written whatever the three include flags say,
        // using a ranking computed again here.
        var ranked = FideTieBreakService.Calculate(tournament, pairingList);
        html.AppendLine($"<section id=\"stm-cross-{id}\" class=\"stm-section\"><h3>Kreuztabelle</h3><div class=\"stm-scroll\"><table class=\"stm-cross\"><thead><tr><th>Pl.</th><th>Spieler</th><th>ELO/DWZ</th><th>Gesamtpunkte</th>");
        // Column headings are the ranks 1 to n, so column j refers to the player in row j.
        for (var i = 0; i < ranked.Count; i++) html.Append($"<th>{i + 1}</th>");
        html.AppendLine("</tr></thead><tbody>");
        for (var i = 0; i < ranked.Count; i++)
        {
            var player = ranked[i].Player;
            html.Append($"<tr><td>{i + 1}</td><td><a class=\"stm-player-link\" href=\"#stm-player-{id}-{player.StartNumber}\">{H(player.Name)}</a></td><td>{player.Rating?.ToString() ?? "–"}</td><td><strong>{ranked[i].Score.ToString("0.0", CultureInfo.GetCultureInfo("de-DE"))}</strong></td>");
            for (var j = 0; j < ranked.Count; j++)
            {
                var opponent = ranked[j].Player;
                // The diagonal cell, where a player meets themself, is marked with ×.
                if (player == opponent)
                {
                    html.Append("<td class=\"stm-self\">×</td>");
                    continue;
                }
                // Collects every non-bye game between the two players in either colour, earliest
                // round first. Unlike the sections above, this search does not filter on round.
                var meetings = pairingList.Where(g => !g.IsBye && g.White != null && g.Black != null && ((g.White == player && g.Black == opponent) || (g.Black == player && g.White == opponent))).OrderBy(g => g.Round).ToList();
                if (meetings.Count == 0) { html.Append("<td>·</td>"); continue; }
                var values = new List<string>();
                foreach (var game in meetings)
                {
                    var result = game.Result;
                    // Results are stored from White's side. When the row player had Black, "1-0"
                    // and "0-1" are swapped so the cell reads from the row player's side, and any
                    // other result text is kept as is. A game recorded as 0-1 with the row player
                    // on Black therefore shows 1-0.
                    if (game.Black == player)
                    {
                        if (result == "1-0") result = "0-1";
                        else if (result == "0-1") result = "1-0";
                    }
                    values.Add(H(result));
                }
                // Repeat meetings share one cell, joined by " / ", for example "1-0 / 0-1". Pairs
                // who never met get the "·" cell above.
                html.Append($"<td>{string.Join(" / ", values)}</td>");
            }
            html.AppendLine("</tr>");
        }
        // The back link jumps to the standings anchor of this fragment only.
        html.AppendLine("</tbody></table></div><a class=\"stm-back\" href=\"#stm-table-" + id + "\">↑ Zur Tabelle</a></section>");

        html.AppendLine($"<section id=\"stm-players-{id}\" class=\"stm-section\"><h3>Spieler-Bilanzen</h3>");
        for (var i = 0; i < ranked.Count; i++)
        {
            var player = ranked[i].Player;
            // The article id matches the links from the standings and the cross table, and the
            // heading repeats the player's place from the ranking.
            html.AppendLine($"<article id=\"stm-player-{id}-{player.StartNumber}\" class=\"stm-profile\"><h4>{i + 1}. {H(player.Name)}</h4><div class=\"stm-meta\">ELO/DWZ: {player.Rating?.ToString() ?? "–"} · Punkte: {ranked[i].Score.ToString("0.0", CultureInfo.GetCultureInfo("de-DE"))}</div><div class=\"stm-scroll\"><table><thead><tr><th>Runde</th><th>Farbe</th><th>Gegner</th><th>ELO</th><th>Ergebnis</th></tr></thead><tbody>");
            // Lists every game of round 1 or later in which the player sat on either colour, byes
            // included, in round order.
            foreach (var game in pairingList.Where(g => g.Round > 0 && (g.White == player || g.Black == player)).OrderBy(g => g.Round))
            {
                // A bye has no colour, opponent or rating, so only the round and "Freilos" are
                // filled in.
                if (game.IsBye) { html.AppendLine($"<tr><td>{game.Round}</td><td>–</td><td>Freilos</td><td>–</td><td><strong>Freilos</strong></td></tr>"); continue; }
                var isWhite = game.White == player;
                var opponent = isWhite ? game.Black : game.White;
                var result = game.Result;
                // The same colour flip as in the cross table makes the result read from this
                // player's side.
                if (!isWhite) { if (result == "1-0") result = "0-1"; else if (result == "0-1") result = "1-0"; }
                html.AppendLine($"<tr><td>{game.Round}</td><td>{(isWhite ? "Weiß" : "Schwarz")}</td><td>{H(opponent?.Name ?? "–")}</td><td>{opponent?.Rating?.ToString() ?? "–"}</td><td><strong>{H(result)}</strong></td></tr>");
            }
            html.AppendLine("</tbody></table></div><a class=\"stm-back\" href=\"#stm-table-" + id + "\">↑ Zur Tabelle</a></article>");
        }
        html.AppendLine("</section>");

        html.AppendLine("</div>");
        return html.ToString();
    }

    public static string WrapAsHtmlDocument(string fragment, string title)
    {
        // Adds a German lang attribute, a UTF-8 charset and a mobile viewport. The title is
        // encoded, while the fragment is inserted as it stands because it is already HTML.
        return $"<!doctype html>\r\n<html lang=\"de\">\r\n<head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\"><title>{H(title)}</title></head>\r\n<body>{fragment}</body>\r\n</html>";
    }

    /// <summary>
    /// Gives the German display name used by both exports. Any value not listed falls back to the
    /// enum member's name.
    /// </summary>
    public static string GetTournamentTypeName(TournamentType type) => type switch
    {
        TournamentType.Swiss => "Schweizer System",
        TournamentType.PerformanceGroup => "Leistungsgruppen-System",
        TournamentType.RoundRobin => "Jeder gegen jeden",
        TournamentType.Knockout => "K.-o.-Turnier",
        _ => type.ToString()
    };

    /// <summary>
    /// Encodes characters such as &lt;, &gt; and &amp; so names and results show as text instead of
    /// markup.
    /// </summary>
    private static string H(string value) => WebUtility.HtmlEncode(value);
    /// <summary>
    /// Quotes a field when it contains a semicolon, a double quote or a newline, doubling inner
    /// quotes. For example, Meier; Jan becomes "Meier; Jan" and Club "A" becomes "Club ""A""".
    /// </summary>
    private static string Csv(string value) => value.Contains(';') || value.Contains('"') || value.Contains('\n') ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
}
