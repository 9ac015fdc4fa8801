using Prints;
using SelroTro.Ogolne.Config;
using SelroTro.Ogolne.Dto.Prints;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Example
{
    /// <summary>
    /// The library's example: Example.exe &lt;kind&gt; &lt;documentId&gt; [variant] builds one print from
    /// the store that MOTODB_DANE names, writes &lt;kind&gt;-&lt;id&gt;.html and .pdf to the current
    /// directory, saves the print and lists that contractor's saved prints of this month.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || !new[] { "F", "6", "W", "}" }.Contains(args[0]) || !int.TryParse(args[1], out int id))
            {
                Console.Error.WriteLine("Użycie: Example.exe <rodzaj: F, 6, W lub }> <idDokumentu> [wariant]");
                return 2;
            }
            string rodzaj = args[0];
            // A variant given on the command line is shown as asked, as in the ERP's real-time print.
            var wydruk = new DocumentAbstractFactory(id, rodzaj, "", args.Length > 2 ? args[2] : "R", args.Length > 2);
            if (wydruk.Error)
            {
                Console.Error.WriteLine("Wydruk " + rodzaj + " " + id + " nie powstał, przyczyna w " + MagazynDanych.Sciezka("bledy.log"));
                return 1;
            }

            string plik = rodzaj + "-" + id;
            wydruk.SaveHtml(Environment.CurrentDirectory, plik + ".html");
            wydruk.SavePdf(Environment.CurrentDirectory, plik + ".pdf");
            wydruk.SaveToDb();
            Console.WriteLine("Wydruk " + rodzaj + " " + id + ": " + plik + ".html, " + plik + ".pdf, zapisany w " + MagazynDanych.Sciezka("wydruki.json"));

            // The contractor of the print just saved, as the stand-in store holds it.
            int kontrahent = MagazynDanych.Czytaj<List<PrintsDTO>>("wydruki.json").Last().ContractorID;
            var teraz = DateTime.Now;
            Console.WriteLine("Zapisane wydruki " + rodzaj + " kontrahenta " + kontrahent + " z " + teraz.ToString("MM.yyyy") + ":");
            foreach (var naglowek in new DocumentReader().GetDocumentsHeaders(kontrahent, rodzaj, teraz.Month, teraz.Year))
            {
                Console.WriteLine("  #" + naglowek.Id + " dokument " + naglowek.DocumentId + " " + naglowek.DocumentName + " " + naglowek.CreatedDate.ToString("yyyy-MM-dd HH:mm"));
            }
            return 0;
        }
    }
}
