// Stand-in for the ERP's common library (SelroTro.Ogolne): the store's folder setting, print kinds,
// line values, VAT summary, amounts in words and the CODE_128 barcode generator.
using Humanizer;
using Newtonsoft.Json;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Prints.WartoscPozycja;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SelroTro.Ogolne.Config
{
    /// <summary>
    /// The folder of JSON files that stands in for the ERP database: MOTODB_DANE, else "dane" in
    /// the current directory. Files are read afresh at each call.
    /// </summary>
    public static class MagazynDanych
    {
        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("MOTODB_DANE");
                return string.IsNullOrEmpty(folder) ? "dane" : folder;
            }
        }

        public static string Sciezka(params string[] czesci)
        {
            return Path.Combine(Folder, Path.Combine(czesci));
        }

        /// <summary>
        /// Reads a file of the store; a missing file gives the type's default.
        /// </summary>
        public static T Czytaj<T>(params string[] czesci)
        {
            var sciezka = Sciezka(czesci);
            return File.Exists(sciezka) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(sciezka)) : default(T);
        }

        public static void Zapisz(string plik, object dane)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Sciezka(plik), JsonConvert.SerializeObject(dane, Formatting.Indented));
        }
    }
}

namespace SelroTro.Ogolne.Consts
{
    /// <summary>
    /// Proforma print variants: R, B, D and W.
    /// </summary>
    public enum DocumentPrintKind
    {
        PojedynczyRabat,
        BezCen,
        BezRabatu,
        Anulowanie
    }
}

namespace SelroTro.Ogolne
{
    /// <summary>
    /// Stands in for the maker's print-kind dialog: no dialog is shown, the default kind is answered.
    /// </summary>
    public static class FmPrintKind
    {
        public static DocumentPrintKind GetProformaPrintKind()
        {
            return DocumentPrintKind.PojedynczyRabat;
        }
    }
}

namespace SelroTro.Ogolne.Prints.WartoscPozycja
{
    /// <summary>
    /// Values of one document line after the cash discount.
    /// </summary>
    public class ClWartoscPozycja
    {
        public decimal WartoscNettoZeSkontem { get; set; }
        public string OznaczenieVat { get; set; }
        public decimal WartoscVatZeSkontem { get; set; }
        public decimal WartoscBruttoZeSkontem { get; set; }
        public decimal Ilosc { get; set; }
        public string Dostawa { get; set; }
    }
}

namespace SelroTro.Ogolne.Prints.Podsumowanie
{
    public class ClPodsumowaniePozycja
    {
        public string Pkwiu { get; set; }
        public decimal Ilosc { get; set; }
        public decimal WartoscNettoLubJest { get; set; }
        public string OznaczenieVat { get; set; }
        public decimal WartoscVatLubWinnoByc { get; set; }
        public decimal WartoscBruttoLubKorekta { get; set; }
    }

    public class ClPodsumowanie
    {
        public ClPodsumowaniePozycja SumaCalkowita { get; set; }
        public List<Tuple<string, ClPodsumowaniePozycja>> PodsumowaniePoStawkach { get; set; }
    }

    public static class ClFactoryPodsumowanie
    {
        /// <summary>
        /// The total row sums every line; then one row per VAT mark in order of first appearance.
        /// With podzialNaDostawy each delivery gets a "Dostawa ..." row before its own mark rows.
        /// </summary>
        public static ClPodsumowanie DajPodsumowanie(ClWartoscPozycja[] wartosci, bool czyKorekta, bool podzialNaDostawy, bool czyMarza)
        {
            var podsumowanie = new ClPodsumowanie
            {
                SumaCalkowita = Sumuj(wartosci, null),
                PodsumowaniePoStawkach = new List<Tuple<string, ClPodsumowaniePozycja>>()
            };
            podsumowanie.SumaCalkowita.Pkwiu = "Razem";
            foreach (var dostawa in wartosci.GroupBy(w => podzialNaDostawy ? w.Dostawa : null))
            {
                if (!string.IsNullOrEmpty(dostawa.Key))
                {
                    podsumowanie.PodsumowaniePoStawkach.Add(Tuple.Create("Dostawa " + dostawa.Key, Sumuj(dostawa, null)));
                }
                foreach (var stawka in dostawa.GroupBy(w => w.OznaczenieVat))
                {
                    podsumowanie.PodsumowaniePoStawkach.Add(Tuple.Create(stawka.Key, Sumuj(stawka, stawka.Key)));
                }
            }
            return podsumowanie;
        }

        private static ClPodsumowaniePozycja Sumuj(IEnumerable<ClWartoscPozycja> wartosci, string oznaczenieVat)
        {
            return new ClPodsumowaniePozycja
            {
                Ilosc = wartosci.Sum(w => w.Ilosc),
                WartoscNettoLubJest = wartosci.Sum(w => w.WartoscNettoZeSkontem),
                OznaczenieVat = oznaczenieVat,
                WartoscVatLubWinnoByc = wartosci.Sum(w => w.WartoscVatZeSkontem),
                WartoscBruttoLubKorekta = wartosci.Sum(w => w.WartoscBruttoZeSkontem)
            };
        }
    }
}

namespace SelroTro.Ogolne.Prints
{
    /// <summary>
    /// An amount in Polish words: 123.45 PLN gives "sto dwadzieścia trzy PLN 45/100".
    /// </summary>
    public class ClWartSlownie
    {
        public ClWartSlownie(bool czyWielkieLitery)
        {
        }

        public string WartoscSlownieWaluta(decimal wartosc, string waluta)
        {
            long calosc = (long)Math.Truncate(wartosc);
            int grosze = (int)Math.Abs(Math.Round((wartosc - calosc) * 100));
            return string.Format("{0} {1} {2:00}/100", calosc.ToWords(new CultureInfo("pl")), waluta, grosze);
        }
    }
}

namespace SelroTro.Ogolne.KodyKreskowe
{
    public static class CLGeneratorKodowEan128
    {
        /// <summary>
        /// A CODE_128 barcode of the text.
        /// </summary>
        public static Bitmap UtworyObrazKodu(string kod)
        {
            var writer = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 60 }
            };
            return writer.Write(kod);
        }
    }
}
