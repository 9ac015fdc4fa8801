// Stand-in for the ERP's data layer (SelroTro.MotoDB): the print services and the error log, working
// on the JSON files of the folder that MagazynDanych names (README.md, "The store") in place of the
// database.
using Newtonsoft.Json.Linq;
using SelroTro.MotoDB.DanePodmiotu;
using SelroTro.MotoDB.DanePodmiotu.Models;
using SelroTro.MotoDB.Prints.Interfaces;
using SelroTro.MotoDB.Prints.Request;
using SelroTro.Ogolne.Config;
using SelroTro.Ogolne.Dto.Prints;
using SelroTro.Ogolne.Dto.Prints.Documents;
using SelroTro.Ogolne.Prints.WartoscPozycja;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SelroTro.MotoDB
{
    public class SVLog
    {
        /// <summary>
        /// Appends the date, both texts and the exception's message as one line to bledy.log.
        /// </summary>
        public void ZapiszBlad(string miejsce, string opis, Exception ex)
        {
            Directory.CreateDirectory(MagazynDanych.Folder);
            File.AppendAllText(MagazynDanych.Sciezka("bledy.log"),
                string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}{4}", DateTime.Now, miejsce, opis, ex.Message, Environment.NewLine));
        }
    }

    /// <summary>
    /// Source documents (dokumenty/&lt;kind&gt;/&lt;id&gt;.json) and contractors (kontrahenci.json).
    /// </summary>
    internal static class Dokumenty
    {
        public static JObject Czytaj(char rodzaj, int id)
        {
            return MagazynDanych.Czytaj<JObject>("dokumenty", rodzaj.ToString(), id + ".json")
                ?? throw new Exception("Brak dokumentu " + rodzaj + " " + id);
        }

        public static JToken Kontrahent(int id)
        {
            return (MagazynDanych.Czytaj<JArray>("kontrahenci.json") ?? new JArray()).FirstOrDefault(k => (int)k["Id"] == id);
        }
    }
}

namespace SelroTro.MotoDB.DanePodmiotu.Models
{
    public class FiliaDto
    {
        public string Nazwa { get; set; }
        public string Adres { get; set; }
        public string Nip { get; set; }
    }
}

namespace SelroTro.MotoDB.DanePodmiotu
{
    /// <summary>
    /// The issuer of every document (filia.json).
    /// </summary>
    public static class SVDanePodmiotu
    {
        public static FiliaDto GetFilia()
        {
            return MagazynDanych.Czytaj<FiliaDto>("filia.json");
        }
    }
}

namespace SelroTro.MotoDB.Prints.Request
{
    public class DocumentDataRequest
    {
        public int dokspId { get; set; }
        public char rodzaj { get; set; }
    }

    public class DocumentTableDataRequest
    {
        public int dokspId { get; set; }
        public char rodzaj { get; set; }
        public bool czyParagonowa { get; set; }
        public decimal skonto { get; set; }
        public DateTime dataWystawienia { get; set; }
        public bool czyRynkowa { get; set; }
        public bool czyDokumentMm { get; set; }
    }
}

namespace SelroTro.MotoDB.Prints.Interfaces
{
    public interface ISVPrints
    {
        void Insert(PrintsDTO wydruk);
        void UpdateDocTextByDocId(PrintsDTO wydruk);
        PrintsDTO GetByID(int contractorID, int id);
        IEnumerable<PrintsDTO> GetDocumentsHeaders(int contractorID, string type, int month, int year);
    }

    public interface ISVPrintTemplates
    {
        PrintTemplateDTO GetByType(char rodzaj);
    }

    public interface ISVPrintSettings
    {
        PrintsSettingsDTO GetSettings();
    }

    public interface ISVPrintDocuments
    {
        object GetIssuer();
        object GetDocumentData(DocumentDataRequest request);
        IEnumerable<DocumentAnnotationDTO> GetDocumentAnnotation(DocumentDataRequest request, bool tylkoDoWydruku);
        IEnumerable<string> GetDocumentWZs(DocumentDataRequest request);
        decimal ZwrocZadluzenie(int kontrId);
        List<T> GetDocumentTableData<T>(DocumentTableDataRequest request) where T : DokumentSPPozycjeDTO;
    }
}

namespace SelroTro.MotoDB.Prints
{
    /// <summary>
    /// Saved prints (wydruki.json).
    /// </summary>
    public class SVPrints : ISVPrints
    {
        private const string Plik = "wydruki.json";

        private static List<PrintsDTO> Wszystkie()
        {
            return MagazynDanych.Czytaj<List<PrintsDTO>>(Plik) ?? new List<PrintsDTO>();
        }

        public void Insert(PrintsDTO wydruk)
        {
            var wydruki = Wszystkie();
            wydruk.Id = wydruki.Select(w => w.Id).DefaultIfEmpty(0).Max() + 1;
            wydruki.Add(wydruk);
            MagazynDanych.Zapisz(Plik, wydruki);
        }

        public void UpdateDocTextByDocId(PrintsDTO wydruk)
        {
            var wydruki = Wszystkie();
            foreach (var zapisany in wydruki.Where(w => w.DocumentID == wydruk.DocumentID && w.DocumentType == wydruk.DocumentType))
            {
                zapisany.DocumentText = wydruk.DocumentText;
            }
            MagazynDanych.Zapisz(Plik, wydruki);
        }

        public PrintsDTO GetByID(int contractorID, int id)
        {
            return Wszystkie().FirstOrDefault(w => w.Id == id && w.ContractorID == contractorID);
        }

        public IEnumerable<PrintsDTO> GetDocumentsHeaders(int contractorID, string type, int month, int year)
        {
            return Wszystkie().Where(w => w.ContractorID == contractorID && w.DocumentType.ToString() == type
                && w.CreatedDate.Month == month && w.CreatedDate.Year == year).ToList();
        }
    }

    /// <summary>
    /// The default templates, Szablony/&lt;kind&gt;.html and .json beside the assembly; an unknown
    /// kind gives null.
    /// </summary>
    public class SVPrintTemplates : ISVPrintTemplates
    {
        public PrintTemplateDTO GetByType(char rodzaj)
        {
            var modul = new Uri(typeof(SVPrintTemplates).Assembly.CodeBase).LocalPath;
            var folder = Path.Combine(Path.GetDirectoryName(modul), "Szablony");
            var html = Path.Combine(folder, rodzaj + ".html");
            var json = Path.Combine(folder, rodzaj + ".json");
            if (!File.Exists(html) || !File.Exists(json))
            {
                return null;
            }
            var szablon = JObject.Parse(File.ReadAllText(json));
            return new PrintTemplateDTO
            {
                Id = (int)szablon["Id"],
                Config = szablon["Config"].ToString(),
                HtmlTemplateContent = File.ReadAllText(html)
            };
        }
    }

    public class SVPrintSettings : ISVPrintSettings
    {
        public PrintsSettingsDTO GetSettings()
        {
            return MagazynDanych.Czytaj<PrintsSettingsDTO>("ustawienia.json") ?? new PrintsSettingsDTO();
        }
    }

    /// <summary>
    /// Sales documents (kind F); the proforma service shares it.
    /// </summary>
    public class SVPrintDocumentSp : ISVPrintDocuments
    {
        public object GetIssuer()
        {
            return SVDanePodmiotu.GetFilia();
        }

        public virtual object GetDocumentData(DocumentDataRequest request)
        {
            return Dokumenty.Czytaj(request.rodzaj, request.dokspId).ToObject<DokumentSPDTO>();
        }

        public IEnumerable<DocumentAnnotationDTO> GetDocumentAnnotation(DocumentDataRequest request, bool tylkoDoWydruku)
        {
            return Dokumenty.Czytaj(request.rodzaj, request.dokspId)["Uwagi"]?.ToObject<List<DocumentAnnotationDTO>>() ?? new List<DocumentAnnotationDTO>();
        }

        public IEnumerable<string> GetDocumentWZs(DocumentDataRequest request)
        {
            return Dokumenty.Czytaj(request.rodzaj, request.dokspId)["DokumentyWZ"]?.ToObject<List<string>>() ?? new List<string>();
        }

        public decimal ZwrocZadluzenie(int kontrId)
        {
            var kontrahent = Dokumenty.Kontrahent(kontrId);
            return kontrahent == null ? 0 : (decimal)kontrahent["Zadluzenie"];
        }

        /// <summary>
        /// The document's lines with their values after the cash discount: the net method by
        /// default, the gross method when czyParagonowa. Amounts are rounded to 2 places.
        /// </summary>
        public List<T> GetDocumentTableData<T>(DocumentTableDataRequest request) where T : DokumentSPPozycjeDTO
        {
            var pozycje = Dokumenty.Czytaj(request.rodzaj, request.dokspId)["Pozycje"].ToObject<List<T>>();
            decimal poSkoncie = 1 - request.skonto / 100;
            foreach (var pozycja in pozycje)
            {
                decimal netto, vat, brutto;
                if (request.czyParagonowa)
                {
                    brutto = Zaokraglij(pozycja.Ilosc * Zaokraglij(pozycja.Cena * (1 + pozycja.StawkaVat / 100)) * poSkoncie);
                    vat = Zaokraglij(brutto * pozycja.StawkaVat / (100 + pozycja.StawkaVat));
                    netto = brutto - vat;
                }
                else
                {
                    netto = Zaokraglij(pozycja.Ilosc * pozycja.Cena * poSkoncie);
                    vat = Zaokraglij(netto * pozycja.StawkaVat / 100);
                    brutto = netto + vat;
                }
                pozycja.WartoscPozycja = new ClWartoscPozycja
                {
                    WartoscNettoZeSkontem = netto,
                    OznaczenieVat = pozycja.StawkaVat.ToString("0.##", CultureInfo.InvariantCulture) + "%",
                    WartoscVatZeSkontem = vat,
                    WartoscBruttoZeSkontem = brutto,
                    Ilosc = pozycja.Ilosc,
                    Dostawa = pozycja.Dostawa
                };
            }
            return pozycje;
        }

        private static decimal Zaokraglij(decimal wartosc)
        {
            return Math.Round(wartosc, 2, MidpointRounding.AwayFromZero);
        }
    }
}

namespace SelroTro.MotoDB.Prints.Proforma
{
    /// <summary>
    /// Proformas (kind 6): the sales service with the proforma header.
    /// </summary>
    public class SVPrintDocumentProforma : SVPrintDocumentSp
    {
        public override object GetDocumentData(DocumentDataRequest request)
        {
            return Dokumenty.Czytaj(request.rodzaj, request.dokspId).ToObject<DocumentProformaDTO>();
        }
    }
}

namespace SelroTro.MotoDB.Prints.Wz
{
    /// <summary>
    /// Delivery notes (kind W).
    /// </summary>
    public class SVPrintDocumentWz
    {
        public object GetIssuer()
        {
            return SVDanePodmiotu.GetFilia();
        }

        public DocumentWzDTO GetDocumentData(int dokWzId)
        {
            return Dokumenty.Czytaj('W', dokWzId).ToObject<DocumentWzDTO>();
        }
    }
}

namespace SelroTro.MotoDB.Prints.BonusInvoices
{
    /// <summary>
    /// Bonus invoices (kind }); the related invoices are the document's "Faktury".
    /// </summary>
    public class SVPrintDocumentBonusInvoices
    {
        public object GetIssuer()
        {
            return SVDanePodmiotu.GetFilia();
        }

        public DocumentBIDTO GetDocumentData(int id)
        {
            return Dokumenty.Czytaj('}', id).ToObject<DocumentBIDTO>();
        }

        public IEnumerable<InvoiceDTO> GetRelatedDocuments(int id)
        {
            return Dokumenty.Czytaj('}', id)["Faktury"]?.ToObject<List<InvoiceDTO>>() ?? new List<InvoiceDTO>();
        }

        /// <summary>
        /// The contractor that the threshold (progi.json) belongs to.
        /// </summary>
        public ContrahentDTO GetBonusInvoicePurchaser(int tresholdId)
        {
            var prog = (MagazynDanych.Czytaj<JArray>("progi.json") ?? new JArray()).First(p => (int)p["Id"] == tresholdId);
            return Dokumenty.Kontrahent((int)prog["KontrID"]).ToObject<ContrahentDTO>();
        }
    }
}
