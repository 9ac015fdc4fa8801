/*
 * Magazyn sets up a throwaway store folder for the data services to read, and its static methods
 * unpack and query what a print produces. The constructor points MOTODB_DANE at the folder and
 * writes the issuer and two contractors. ZapiszFakture and Zapisz add documents and settings, Log
 * reads what the services logged, and Dispose clears the variable and deletes the folder. The
 * environment variable is shared by the whole process, so the assembly attribute turns off
 * parallel test runs, and two stores are never live at once.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wydruki.Tests
{
    /// <summary>
    /// A temporary store folder, named by MOTODB_DANE while the test runs, with the issuer written.
    /// </summary>
    internal sealed class Magazyn : IDisposable
    {
        /// <summary>
        /// Only a name under the temp folder; the folder itself comes into being with the
        /// constructor's first Zapisz.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Magazyn()
        {
            // Numbers that the print formats with the current culture then use a dot, as the
            // expected texts such as 20.00 do.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Environment.SetEnvironmentVariable("MOTODB_DANE", Folder);
            Zapisz("filia.json", new { Nazwa = "Moto Filia", Adres = "Łódź, Długa 1", Nip = "111-222-33-44" });
            // Contractor 5 is the buyer of the stored documents; the invoice is expected to show
            // its debt of 150 as 150.00.
            Zapisz("kontrahenci.json", new[]
            {
                new { Id = 5, Nazwa = "Warsztat Kowalski", Adres = "Kraków, Krótka 2", Nip = "555-666-77-88", Zadluzenie = 150m },
                new { Id = 9, Nazwa = "Auto Nowak", Adres = "Gdańsk, Morska 3", Nip = "999-888-77-66", Zadluzenie = 0m }
            });
        }

        public void Zapisz(string plik, object dane)
        {
            var sciezka = Path.Combine(Folder, plik);
            Directory.CreateDirectory(Path.GetDirectoryName(sciezka));
            File.WriteAllText(sciezka, JsonConvert.SerializeObject(dane));
        }

        /// <summary>
        /// Document 7 of a sales kind (F or 6) for contractor 5, with two lines in two deliveries.
        /// </summary>
        public void ZapiszFakture(char rodzaj, string sposob = "N", decimal skonto = 0, string url = null)
        {
            // At no discount the lines come to 2 × 10.00 = 20.00 net at 23% and 3 × 3.33 = 9.99
            // net at 8%. NumerKsefPodQR is set only when a URL is given.
            Zapisz("dokumenty/" + rodzaj + "/7.json", new
            {
                DokspID = 7, KontrID = 5, Numer = "FV 7/2026", DataWystawienia = new DateTime(2026, 12, 1), SposobPrzelicz = sposob,
                SKonto = skonto, FaUrlKsef = url, NumerKsefPodQR = url == null ? null : "KSEF-123", NazwaWaluty = "PLN",
                NazwaKontrahenta = "Warsztat Kowalski", AdresKontrahenta = "Kraków, Krótka 2", NipKontrahenta = "555-666-77-88",
                Uwagi = new[] { new { Tekst = "Płatne przelewem" } },
                DokumentyWZ = new[] { "WZ 1/2026", "WZ 2/2026" },
                Pozycje = new object[]
                {
                    new { Nazwa = "Olej silnikowy", Ilosc = 2m, Cena = 10m, StawkaVat = 23m, Dostawa = "D1", CenaBrutto = 12.30m, CenaDetal = 15m, CenaDetalBrutto = 18.45m },
                    new { Nazwa = "Filtr", Ilosc = 3m, Cena = 3.33m, StawkaVat = 8m, Dostawa = "D2", CenaDetal = 5m, CenaDetalBrutto = 5.40m }
                }
            });
        }

        /// <summary>
        /// File.ReadAllText throws if nothing was ever logged, so a test that expects a log entry
        /// fails here when none was written.
        /// </summary>
        public string Log => File.ReadAllText(Path.Combine(Folder, "bledy.log"));

        public void Dispose()
        {
            // The variable is cleared before the delete, so nothing that runs later is pointed at
            // a folder that no longer exists.
            Environment.SetEnvironmentVariable("MOTODB_DANE", null);
            Directory.Delete(Folder, true);
        }

        public static byte[] Gunzip(byte[] dane)
        {
            using (var gzip = new GZipStream(new MemoryStream(dane), CompressionMode.Decompress))
            using (var wynik = new MemoryStream())
            {
                gzip.CopyTo(wynik);
                return wynik.ToArray();
            }
        }

        /// <summary>
        /// The first four bytes as text: "%PDF" for a PDF.
        /// </summary>
        public static string Naglowek(byte[] dane) => System.Text.Encoding.ASCII.GetString(dane, 0, 4);

        public static HtmlDocument Html(string html)
        {
            var dokument = new HtmlDocument();
            dokument.LoadHtml(html);
            return dokument;
        }

        /// <summary>
        /// GetElementbyId gives null for an id that is not in the page, so a missing id throws here
        /// rather than yielding empty text.
        /// </summary>
        public static string Tekst(string html, string id)
        {
            return HtmlEntity.DeEntitize(Html(html).GetElementbyId(id).InnerText).Trim();
        }

        /// <summary>
        /// The texts of the cells of each body row of a table.
        /// </summary>
        public static List<string> Wiersze(string html, string tabela)
        {
            // Only td cells count, so th header cells are skipped. An empty cell leaves two bars
            // side by side, as in Razem|29.99||5.40|35.39. A table with no body rows makes
            // SelectNodes return null, so the call throws.
            return Html(html).DocumentNode.SelectNodes("//table[@id='" + tabela + "']/tbody/tr")
                .Select(tr => string.Join("|", tr.Elements("td").Select(td => HtmlEntity.DeEntitize(td.InnerText).Trim())))
                .ToList();
        }

        /// <summary>
        /// The ids that the print's style hides, less the KSeF number that the parser adds to every
        /// template and that these documents leave empty.
        /// </summary>
        public static List<string> Ukryte(string html)
        {
            // Matches only the exact form #id {display: none;} with single spaces, and keeps each
            // id as written, so a dot stays escaped, as in f-Uwagi\.Dodatkowe.
            return Regex.Matches(html, @"#(\S+) \{display: none;\}").Cast<System.Text.RegularExpressions.Match>()
                .Select(m => m.Groups[1].Value).Where(id => id != "f-NumerKsefPodQR").OrderBy(id => id).ToList();
        }
    }
}
