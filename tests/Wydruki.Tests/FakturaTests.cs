/*
 * Each test writes sales document 7 into a fresh store through Magazyn and builds a
 * DocumentAbstractFactory for it, either by id and kind (plus a variant for proformas) or with the
 * four services handed in. It then checks the HTML by element id, the table rows, the ids that the
 * print's style hides, the error log and the PDF header. The expected figures come from the two
 * lines that ZapiszFakture writes, priced by SVPrintDocumentSp. Two small template services
 * replace SVPrintTemplates, one to reach the missing-template path and one to add an id with a
 * dot.
 */
using Prints;
using SelroTro.MotoDB.Prints;
using SelroTro.MotoDB.Prints.Interfaces;
using SelroTro.Ogolne.Dto.Prints;
using System;
using System.Linq;
using Xunit;

namespace Wydruki.Tests
{
    /// <summary>
    /// Print jobs F (sales invoice) and 6 (proforma).
    /// </summary>
    public class FakturaTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own store folder, and
        /// Dispose removes it.
        /// </summary>
        private readonly Magazyn _magazyn = new Magazyn();

        /// <summary>
        /// Ids that variant D is expected to hide; variant B hides these and the two retail price
        /// columns as well.
        /// </summary>
        private static readonly string[] BezCenDetalu =
        {
            "th_Cena", "th_CenaBrutto", "th_WartoscPozycja__WartoscNettoZeSkontem", "th_SummaryWartoscNettoLubJest",
            "th_WartoscPozycja__WartoscBruttoZeSkontem", "th_SummaryWartoscBruttoLubKorekta", "th_WartoscPozycja__OznaczenieVat",
            "th_WartoscPozycja__WartoscVatZeSkontem", "th_SummaryOznaczenieVat", "th_SummaryWartoscVatLubWinnoByc",
            "th_RabatProcentowy", "f-GetTotalValueInWords_meth", "f-GetTotalValue_meth", "f-NazwaWaluty"
        };

        public void Dispose() => _magazyn.Dispose();

        [Fact]
        public void SalesInvoice_IsFilledFromTheStore()
        {
            // Passing a URL also stores KSEF-123 as the number under the QR code, so both the QR
            // image and that number are expected in the print.
            _magazyn.ZapiszFakture('F', url: "https://ksef.example/faktura/7");

            var wydruk = new DocumentAbstractFactory(7, "F");
            var html = wydruk.GetHtml();

            Assert.False(wydruk.Error);
            Assert.Equal("Moto Filia", Magazyn.Tekst(html, "c-Nazwa"));
            Assert.Equal("FV 7/2026", Magazyn.Tekst(html, "f-Numer"));
            Assert.Equal("Warsztat Kowalski", Magazyn.Tekst(html, "f-NazwaKontrahenta"));
            // Net method with no cash discount: 2 × 10.00 = 20.00 net, 20.00 × 23% = 4.60 VAT, and
            // 20.00 + 4.60 = 24.60 gross.
            Assert.Equal("1|Olej silnikowy|2.00|10.00|20.00|23%|4.60|24.60", Magazyn.Wiersze(html, "tablePos")[0]);
            // Totals of both lines: net 20.00 + 9.99 = 29.99, VAT 4.60 + 0.80 = 5.40, gross 24.60
            // + 10.79 = 35.39; the empty cell is the VAT-rate column, which only the per-rate rows
            // fill.
            Assert.Equal("Razem|29.99||5.40|35.39", Magazyn.Wiersze(html, "tableSummary")[0]);
            Assert.Equal("Płatne przelewem", Magazyn.Tekst(html, "DocumentAnnotations"));
            Assert.Equal("Dokumenty WZ : WZ1/2026, WZ2/2026", Magazyn.Tekst(html, "RelatedDocuments"));
            Assert.Equal("150.00", Magazyn.Tekst(html, "f-Zadluzenie"));
            Assert.StartsWith("data:image/png;base64,", Magazyn.Html(html).GetElementbyId("img_QRKsef").GetAttributeValue("src", ""));
            Assert.Equal("KSEF-123", Magazyn.Tekst(html, "f-NumerKsefPodQR"));
            Assert.Equal("%PDF", Magazyn.Naglowek(wydruk.GetPdf()));
        }

        [Fact]
        public void SalesInvoice_WithServicesHandedIn()
        {
            _magazyn.ZapiszFakture('F');

            // The print built with the services handed in explicitly is expected to match the one
            // built from id and kind alone.
            var wydruk = new DocumentAbstractFactory(7, "F", new SVPrintDocumentSp(), new SVPrints(), new SVPrintTemplates(), new SVPrintSettings());

            Assert.False(wydruk.Error);
            Assert.Equal("FV 7/2026", Magazyn.Tekst(wydruk.GetHtml(), "f-Numer"));
            Assert.Equal("%PDF", Magazyn.Naglowek(wydruk.GetPdf()));
        }

        [Fact]
        public void Proforma_IsFilledWithTotalInWords()
        {
            _magazyn.ZapiszFakture('6');

            var wydruk = new DocumentAbstractFactory(7, "6", "", "R");
            var html = wydruk.GetHtml();

            Assert.False(wydruk.Error);
            Assert.Equal("1|Olej silnikowy|2.00|10.00|12.30|0.00|20.00|23%|4.60|24.60", Magazyn.Wiersze(html, "tablePos")[0]);
            Assert.Equal("35.39", Magazyn.Tekst(html, "f-GetTotalValue_meth"));
            // The total of 35.39 is expected with the whole amount in Polish words, then the
            // currency, then the grosze as a fraction of 100.
            Assert.Equal("trzydzieści pięć PLN 39/100", Magazyn.Tekst(html, "f-GetTotalValueInWords_meth"));
            Assert.Equal("PLN", Magazyn.Tekst(html, "f-NazwaWaluty"));
            Assert.Equal("%PDF", Magazyn.Naglowek(wydruk.GetPdf()));
        }

        [Theory]
        [InlineData("R")]
        [InlineData("B")]
        [InlineData("D")]
        public void ProformaVariant_HidesExactlyItsColumns(string wariant)
        {
            _magazyn.ZapiszFakture('6');
            // R hides only the two retail price columns, B hides those and every id of
            // BezCenDetalu, and D hides BezCenDetalu alone.
            var ukryte = wariant == "R" ? new[] { "th_CenaDetal", "th_CenaDetalBrutto" }
                : wariant == "B" ? BezCenDetalu.Concat(new[] { "th_CenaDetal", "th_CenaDetalBrutto" }).ToArray()
                : BezCenDetalu;

            var html = new DocumentAbstractFactory(7, "6", "", wariant).GetHtml();

            // Both lists are sorted, so the assertion checks the exact set of hidden ids and not
            // their order.
            Assert.Equal(ukryte.OrderBy(id => id), Magazyn.Ukryte(html));
        }

        [Fact]
        public void ProformaVariantW_CancelsAndLogs()
        {
            _magazyn.ZapiszFakture('6');

            // Variant W yields no print: the factory reports Error, and the log holds the
            // cancellation message.
            Assert.True(new DocumentAbstractFactory(7, "6", "", "W").Error);
            Assert.Contains("Anulowanie wydruku", _magazyn.Log);
        }

        /// <summary>
        /// N with 10% discount: 3 × 3.33 × 0.9 = 8.991, which rounds to 8.99 net; 8.99 × 8% =
        /// 0.7192 gives 0.72 VAT, so 9.71 gross. G with no discount rounds the gross unit price
        /// first: 3.33 × 1.08 = 3.5964 becomes 3.60, then 3 × 3.60 = 10.80 gross, 10.80 × 8/108 =
        /// 0.80 VAT and 10.00 net.
        /// </summary>
        [Theory]
        [InlineData("N", 10, "2|Filtr|3.00|3.33|8.99|8%|0.72|9.71")]
        [InlineData("G", 0, "2|Filtr|3.00|3.33|10.00|8%|0.80|10.80")]
        public void LineValues_FollowTheMethodAndCashDiscount(string sposob, int skonto, string wiersz)
        {
            _magazyn.ZapiszFakture('F', sposob, skonto);

            Assert.Equal(wiersz, Magazyn.Wiersze(new DocumentAbstractFactory(7, "F").GetHtml(), "tablePos")[1]);
        }

        /// <summary>
        /// With the split, each delivery gets a row (D1 holds the oil, D2 the filter), followed by
        /// its VAT-rate rows. Without it, only the overall total and one row per VAT rate remain.
        /// </summary>
        [Theory]
        [InlineData(false, "Razem|29.99||5.40|35.39;Dostawa D1|20.00||4.60|24.60;|20.00|23%|4.60|24.60;Dostawa D2|9.99||0.80|10.79;|9.99|8%|0.80|10.79")]
        [InlineData(true, "Razem|29.99||5.40|35.39;|20.00|23%|4.60|24.60;|9.99|8%|0.80|10.79")]
        public void Summary_IsSplitPerDeliveryUnlessSettingsSayNot(bool bezPodzialu, string wiersze)
        {
            _magazyn.ZapiszFakture('F');
            // Overwrites the settings file that SVPrintSettings reads, after the document is
            // stored.
            _magazyn.Zapisz("ustawienia.json", new { WydrukFaBezPodzialuNaDostawy = bezPodzialu });

            Assert.Equal(wiersze, string.Join(";", Magazyn.Wiersze(new DocumentAbstractFactory(7, "F").GetHtml(), "tableSummary")));
        }

        /// <summary>
        /// Returns no template for any kind, so the factory takes its missing-template path.
        /// </summary>
        private class BrakSzablonow : ISVPrintTemplates
        {
            public PrintTemplateDTO GetByType(char rodzaj) => null;
        }

        [Fact]
        public void MissingTemplate_SetsErrorAndLogs()
        {
            _magazyn.ZapiszFakture('F');

            Assert.True(new DocumentAbstractFactory(7, "F", new SVPrintDocumentSp(), new SVPrints(), new BrakSzablonow(), new SVPrintSettings()).Error);
            Assert.Contains("Brak szablonu wydruku dla PDF", _magazyn.Log);
        }

        /// <summary>
        /// Takes the default template and adds, before &lt;/body&gt;, a span whose id contains a
        /// dot.
        /// </summary>
        private class SzablonZKropka : ISVPrintTemplates
        {
            public PrintTemplateDTO GetByType(char rodzaj)
            {
                var szablon = new SVPrintTemplates().GetByType(rodzaj);
                szablon.HtmlTemplateContent = szablon.HtmlTemplateContent.Replace("</body>", "<span id=\"f-Uwagi.Dodatkowe\">uwagi</span></body>");
                return szablon;
            }
        }

        /// <summary>
        /// In a CSS selector an unescaped dot would start a class name, so the hiding rule is
        /// expected to carry the id as f-Uwagi\.Dodatkowe.
        /// </summary>
        [Fact]
        public void HiddenFieldWithADotInItsId_IsHiddenByTheEscapedId()
        {
            _magazyn.ZapiszFakture('F');

            var html = new DocumentAbstractFactory(7, "F", new SVPrintDocumentSp(), new SVPrints(), new SzablonZKropka(), new SVPrintSettings()).GetHtml();

            Assert.Contains(@"f-Uwagi\.Dodatkowe", Magazyn.Ukryte(html));
        }
    }
}
