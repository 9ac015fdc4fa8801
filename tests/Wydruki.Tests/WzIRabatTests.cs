/*
 * Checks delivery-note and bonus-invoice prints against JSON data written into a per-test Magazyn
 * store. Each test first writes its document (and, for the bonus invoice, the threshold list),
 * then builds a DocumentAbstractFactory from an id and a kind letter. It then reads the generated
 * HTML by element id through the Magazyn helpers. xUnit creates a new instance for every test, so
 * each test starts from its own store, which Dispose releases. The fourth constructor argument
 * picks a column variant, and the fifth decides whether that variant is honoured.
 */
using Prints;
using System;
using Xunit;

namespace Wydruki.Tests
{
    /// <summary>
    /// Print jobs W (delivery note) and } (bonus invoice).
    /// </summary>
    public class WzIRabatTests : IDisposable
    {
        private readonly Magazyn _magazyn = new Magazyn();

        public void Dispose() => _magazyn.Dispose();

        /// <summary>
        /// The kod default gives the note a barcode value; passing an empty string writes a note
        /// without one, which the barcode test relies on.
        /// </summary>
        private void ZapiszWz(string kod = "WZ000008")
        {
            // Position values are chosen so the brutto values add up exactly: 24.60 + 10.79 =
            // 35.39, the total asserted below.
            _magazyn.Zapisz("dokumenty/W/8.json", new
            {
                Numer = "WZ 8/2026", DataWystawienia = new DateTime(2026, 12, 2), BarCode = kod,
                Receiver = new { Id = 5, Nazwa = "Warsztat Kowalski", Adres = "Kraków, Krótka 2", Nip = "555-666-77-88" },
                Positions = new[]
                {
                    new { Name = "Olej silnikowy", Quantity = 2m, NettoPrice = 10m, VatRateMark = "23%", BruttoValue = 24.60m, RetailPrice = 15m },
                    new { Name = "Filtr", Quantity = 3m, NettoPrice = 3.33m, VatRateMark = "8%", BruttoValue = 10.79m, RetailPrice = 5m }
                }
            });
        }

        private void ZapiszRabat()
        {
            // Threshold row 7 shares the bonus document's id but belongs to contractor 5, while
            // the document's TresholdId 3 points at contractor 9, so the purchaser has to be found
            // through TresholdId and not through the document id.
            _magazyn.Zapisz("progi.json", new[] { new { Id = 7, KontrID = 5 }, new { Id = 3, KontrID = 9 } });
            // The two invoices sum to 600 + 410.5 = 1010.5, the same figure as Netto, which is the
            // base the VAT test works from.
            _magazyn.Zapisz("dokumenty/}/7.json", new
            {
                Id = 7, Name = "FR 7/2026", CreationDate = new DateTime(2026, 12, 3), StartDate = new DateTime(2026, 10, 1),
                EndDate = new DateTime(2026, 11, 30), Netto = 1010.50m, VatRate = 5, TresholdId = 3,
                Faktury = new[]
                {
                    new { InvoicesNumber = "FV 1/2026", InvoicesDate = new DateTime(2026, 10, 5), InvoicesNetto = 600m },
                    new { InvoicesNumber = "FV 2/2026", InvoicesDate = new DateTime(2026, 11, 9), InvoicesNetto = 410.5m }
                }
            });
        }

        [Fact]
        public void DeliveryNote_IsFilledFromTheStore()
        {
            ZapiszWz();

            var wydruk = new DocumentAbstractFactory(8, "W", "", "R", true);
            var html = wydruk.GetHtml();

            Assert.False(wydruk.Error);
            // The seller block is not part of the written note, so its name has to come from
            // elsewhere in the store.
            Assert.Equal("Moto Filia", Magazyn.Tekst(html, "s-Nazwa"));
            Assert.Equal("WZ 8/2026", Magazyn.Tekst(html, "w-Numer"));
            Assert.Equal("Warsztat Kowalski", Magazyn.Tekst(html, "r-Nazwa"));
            // Rows are read as pipe-joined cells: the ordinal first, then quantity and net price
            // formatted with two decimals.
            Assert.Equal("1|Olej silnikowy|2.00|10.00|23%|24.60", Magazyn.Wiersze(html, "tablePos")[0]);
            Assert.Equal("35.39", Magazyn.Tekst(html, "w-TotalAmount"));
            // The amount in words spells out the whole part and gives the fraction as a number
            // over 100.
            Assert.Equal("trzydzieści pięć PLN 39/100", Magazyn.Tekst(html, "w-TotalAmountInWords"));
            Assert.StartsWith("data:image/png;base64,", Magazyn.Html(html).GetElementbyId("img_logo_barcode").GetAttributeValue("src", ""));
            // The PDF is checked only by its leading bytes.
            Assert.Equal("%PDF", Magazyn.Naglowek(wydruk.GetPdf()));
        }

        [Fact]
        public void DeliveryNoteVariant_IsIgnoredUnlessShownInRealTime()
        {
            ZapiszWz();

            // With the fifth argument false, the requested variant B is dropped and only the
            // retail price column stays hidden, which is therefore the default.
            Assert.Equal(new[] { "th_RetailPrice" }, Magazyn.Ukryte(new DocumentAbstractFactory(8, "W", "", "B", false).GetHtml()));
        }

        [Theory]
        [InlineData("B", "th_BruttoValue th_NettoPrice th_RetailPrice th_VatRateMark w-TotalAmount w-TotalAmountInWords")]
        [InlineData("D", "th_BruttoValue th_NettoPrice th_VatRateMark w-TotalAmount w-TotalAmountInWords")]
        public void DeliveryNoteVariant_HidesExactlyItsColumns(string wariant, string ukryte)
        {
            ZapiszWz();

            Assert.Equal(ukryte, string.Join(" ", Magazyn.Ukryte(new DocumentAbstractFactory(8, "W", "", wariant, true).GetHtml())));
        }

        [Fact]
        public void DeliveryNoteVariantW_CancelsAndLogs()
        {
            ZapiszWz();

            // Variant W makes construction itself fail: Error is set without GetHtml being called,
            // and a cancellation line is written to the store log.
            Assert.True(new DocumentAbstractFactory(8, "W", "", "W", true).Error);
            Assert.Contains("Anulowanie wydruku", _magazyn.Log);
        }

        [Fact]
        public void DeliveryNote_WithoutBarCodeHasNoBarcodeImage()
        {
            ZapiszWz("");

            var html = new DocumentAbstractFactory(8, "W").GetHtml();

            // An empty BarCode leaves the image element in place but with an empty src.
            Assert.Equal("", Magazyn.Html(html).GetElementbyId("img_logo_barcode").GetAttributeValue("src", ""));
        }

        [Fact]
        public void BonusInvoice_IsFilledForTheThresholdsPurchaser()
        {
            ZapiszRabat();

            var wydruk = new DocumentAbstractFactory(7, "}");
            var html = wydruk.GetHtml();

            Assert.False(wydruk.Error);
            Assert.Equal("Moto Filia", Magazyn.Tekst(html, "c-Nazwa"));
            Assert.Equal("Auto Nowak", Magazyn.Tekst(html, "f-Nazwa"));
            Assert.Equal("FR 7/2026", Magazyn.Tekst(html, "b-Name"));
            // The period bounds come from StartDate and EndDate, printed in day.month.year form
            // with the r. suffix.
            Assert.Equal("rabat za okres: 01.10.2026 r. - 30.11.2026 r.", Magazyn.Tekst(html, "b-CorrectionBase"));
            Assert.Equal("Kompensata", Magazyn.Tekst(html, "b-Payment"));
            Assert.Equal(new[] { "1|FV 1/2026|2026-10-05|600.00", "2|FV 2/2026|2026-11-09|410.50" }, Magazyn.Wiersze(html, "tableInvoices"));
            Assert.Equal("%PDF", Magazyn.Naglowek(wydruk.GetPdf()));
        }

        [Fact]
        public void BonusInvoice_RoundsVatAwayFromZeroAndPrintsAmountsAsDiscount()
        {
            ZapiszRabat();

            var html = new DocumentAbstractFactory(7, "}").GetHtml();

            // Amounts are printed negated because they are a discount; Netto is printed without
            // padding to two decimals, so 1010.50 shows as -1010.5.
            Assert.Equal("-1010.5", Magazyn.Tekst(html, "b-Netto"));
            Assert.Equal("5%", Magazyn.Tekst(html, "b-VatRate"));
            // 5% of 1010.50 is 50.525, which rounds away from zero to 50.53; banker's rounding
            // would give 50.52 instead.
            Assert.Equal("-50.53", Magazyn.Tekst(html, "b-VatAmount"));
            // 1010.50 + 50.53 = 1061.03, shown negated here but as a positive amount to return in
            // b-Return and in words.
            Assert.Equal("-1061.03", Magazyn.Tekst(html, "b-TotalBrutto"));
            Assert.Equal("1061.03 PLN", Magazyn.Tekst(html, "b-Return"));
            Assert.Equal("tysiąc sześćdziesiąt jeden PLN 03/100", Magazyn.Tekst(html, "b-ReturnInWords"));
        }
    }
}
