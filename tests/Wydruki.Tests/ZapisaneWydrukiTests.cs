/*
 * Checks that a print built by DocumentAbstractFactory can be stored and read back through
 * DocumentReader, replaced in place, and listed by contractor, kind, month and year. It also
 * checks that the print can be written out as HTML, PDF and byte files. Each test first writes its
 * invoice or saved-print list into a fresh Magazyn store. Saved records keep their HTML as base64
 * of gzip-compressed UTF-8, which the Html helper unpacks so it can be compared with GetHtml.
 */
using Prints;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Wydruki.Tests
{
    /// <summary>
    /// Saved prints (SaveToDb, UpdateDocumentTextDb, DocumentReader) and file output.
    /// </summary>
    public class ZapisaneWydrukiTests : IDisposable
    {
        private readonly Magazyn _magazyn = new Magazyn();

        public void Dispose() => _magazyn.Dispose();

        /// <summary>
        /// The decoding runs in reverse order of storage: base64 first, then gunzip, then UTF-8
        /// text.
        /// </summary>
        private static string Html(Prints.DTO.Document wydruk) => Encoding.UTF8.GetString(Magazyn.Gunzip(Convert.FromBase64String(wydruk.Html)));

        [Fact]
        public void SaveToDb_IsReadBackByDocumentReader()
        {
            _magazyn.ZapiszFakture('F');
            var wydruk = new DocumentAbstractFactory(7, "F");

            wydruk.SaveToDb();
            // The first print saved into an empty store is read back as record 1, asked for on
            // behalf of contractor 5.
            var zapisany = new DocumentReader().GetDocumentByID(5, 1);

            Assert.Equal(7, zapisany.DocumentId);
            Assert.Equal("FV 7/2026", zapisany.DocumentName);
            Assert.Equal(wydruk.GetHtml(), Html(zapisany));
        }

        [Fact]
        public void UpdateDocumentTextDb_ReplacesTheSavedText()
        {
            _magazyn.ZapiszFakture('F');
            new DocumentAbstractFactory(7, "F").SaveToDb();
            // Rewriting the invoice with a different url changes its HTML, so the assertion can
            // tell the updated text apart from the first one.
            _magazyn.ZapiszFakture('F', url: "https://ksef.example/faktura/7");
            var nowy = new DocumentAbstractFactory(7, "F");

            // UpdateDocumentTextDb has to overwrite the existing record rather than add a new one,
            // because the reader still asks for id 1.
            nowy.UpdateDocumentTextDb();

            Assert.Equal(nowy.GetHtml(), Html(new DocumentReader().GetDocumentByID(5, 1)));
        }

        [Fact]
        public void SaveFiles_WriteToPathAndFileName()
        {
            _magazyn.ZapiszFakture('F');
            var wydruk = new DocumentAbstractFactory(7, "F");

            wydruk.SaveHtml(_magazyn.Folder, "f.html");
            wydruk.SavePdf(_magazyn.Folder, "f.pdf");
            // SaveByte also writes PDF content, judged by the header check below.
            wydruk.SaveByte(_magazyn.Folder, "f.bin");

            Assert.Equal(wydruk.GetHtml(), File.ReadAllText(Path.Combine(_magazyn.Folder, "f.html")));
            Assert.Equal("%PDF", Magazyn.Naglowek(File.ReadAllBytes(Path.Combine(_magazyn.Folder, "f.pdf"))));
            Assert.Equal("%PDF", Magazyn.Naglowek(File.ReadAllBytes(Path.Combine(_magazyn.Folder, "f.bin"))));
        }

        [Fact]
        public void GetDocumentByID_OfAnotherContractorsPrint_IsNull()
        {
            _magazyn.ZapiszFakture('F');
            new DocumentAbstractFactory(7, "F").SaveToDb();

            // Record 1 exists but belongs to contractor 5, so asking for it as contractor 9 yields
            // null instead of the print.
            Assert.Null(new DocumentReader().GetDocumentByID(9, 1));
        }

        [Fact]
        public void GetDocumentsHeaders_KeepsOnlyThatContractorKindMonthAndYear()
        {
            // Every row except 1 and 6 differs from the query in exactly one field: contractor,
            // kind, month or year.
            var grudzien = new DateTime(2026, 12, 3);
            _magazyn.Zapisz("wydruki.json", new[]
            {
                new { Id = 1, ContractorID = 5, DocumentID = 70, DocumentType = "F", CreatedDate = grudzien, DocumentName = "FV 70" },
                new { Id = 2, ContractorID = 9, DocumentID = 71, DocumentType = "F", CreatedDate = grudzien, DocumentName = "FV 71" },
                new { Id = 3, ContractorID = 5, DocumentID = 72, DocumentType = "W", CreatedDate = grudzien, DocumentName = "WZ 72" },
                new { Id = 4, ContractorID = 5, DocumentID = 73, DocumentType = "F", CreatedDate = grudzien.AddMonths(-1), DocumentName = "FV 73" },
                new { Id = 5, ContractorID = 5, DocumentID = 74, DocumentType = "F", CreatedDate = grudzien.AddYears(-1), DocumentName = "FV 74" },
                new { Id = 6, ContractorID = 5, DocumentID = 75, DocumentType = "F", CreatedDate = grudzien.AddDays(20), DocumentName = "FV 75" }
            });

            var naglowki = new DocumentReader().GetDocumentsHeaders(5, "F", 12, 2026);

            // Row 6, twenty days after the base day, still falls in the queried month; the headers
            // are expected in Id order.
            Assert.Equal(new[] { "1:70", "6:75" }, naglowki.Select(n => n.Id + ":" + n.DocumentId));
        }
    }
}
