using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Magazyn()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Environment.SetEnvironmentVariable("MOTODB_DANE", Folder);
            Zapisz("filia.json", new { Nazwa = "Moto Filia", Adres = "Łódź, Długa 1", Nip = "111-222-33-44" });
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

        public string Log => File.ReadAllText(Path.Combine(Folder, "bledy.log"));

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MOTODB_DANE", null);
            Directory.Delete(Folder, true);
        }

        public static HtmlDocument Html(string html)
        {
            var dokument = new HtmlDocument();
            dokument.LoadHtml(html);
            return dokument;
        }

        public static string Tekst(string html, string id)
        {
            return HtmlEntity.DeEntitize(Html(html).GetElementbyId(id).InnerText).Trim();
        }

        /// <summary>
        /// The texts of the cells of each body row of a table.
        /// </summary>
        public static List<string> Wiersze(string html, string tabela)
        {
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
            return Regex.Matches(html, @"#(\S+) \{display: none;\}").Cast<System.Text.RegularExpressions.Match>()
                .Select(m => m.Groups[1].Value).Where(id => id != "f-NumerKsefPodQR").OrderBy(id => id).ToList();
        }
    }
}
