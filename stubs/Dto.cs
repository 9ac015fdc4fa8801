// Stand-in for the ERP's common library (SelroTro.Ogolne): the print DTOs that its data layer fills.
// Only the members that the print module and its templates read are here.
using SelroTro.Ogolne.Prints;
using SelroTro.Ogolne.Prints.WartoscPozycja;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>
    /// One saved print.
    /// </summary>
    public class PrintsDTO
    {
        public int Id { get; set; }
        public int UserID { get; set; }
        public int ContractorID { get; set; }
        public int DocumentID { get; set; }
        public char DocumentType { get; set; }
        public int TemplateID { get; set; }
        public DateTime CreatedDate { get; set; }
        public string DocumentName { get; set; }
        public string DocumentText { get; set; }
    }

    /// <summary>
    /// A print template: its HTML and its config as JSON text.
    /// </summary>
    public class PrintTemplateDTO
    {
        public int Id { get; set; }
        public string Config { get; set; }
        public string HtmlTemplateContent { get; set; }
    }

    /// <summary>
    /// Print settings: images (PNG bytes) and the delivery split switch.
    /// </summary>
    public class PrintsSettingsDTO
    {
        public byte[] logo { get; set; }
        public byte[] logoKrd { get; set; }
        public byte[] logoBarCode { get; set; }
        public byte[] logoQRKsef { get; set; }
        public bool WydrukFaBezPodzialuNaDostawy { get; set; }
    }

    public class DocumentAnnotationDTO
    {
        public string Tekst { get; set; }
    }

    /// <summary>
    /// Header of a sales document with its buyer and lines; the sales invoice and the proforma
    /// share it.
    /// </summary>
    public class DokumentNaglowekDTO<TPozycja>
    {
        public int DokspID { get; set; }
        public int KontrID { get; set; }
        public string Numer { get; set; }
        public DateTime DataWystawienia { get; set; }
        public string SposobPrzelicz { get; set; }
        public decimal SKonto { get; set; }
        public string FaUrlKsef { get; set; }
        public string NumerKsefPodQR { get; set; }
        public string NazwaKontrahenta { get; set; }
        public string AdresKontrahenta { get; set; }
        public string NipKontrahenta { get; set; }
        public List<TPozycja> Pozycje { get; set; }
    }

    /// <summary>
    /// A sales document with the contractor's debt.
    /// </summary>
    public class DokumentSPDTO : DokumentNaglowekDTO<DokumentSPPozycjeDTO>
    {
        public decimal Zadluzenie { get; set; }
    }

    /// <summary>
    /// A document line: Cena is the net unit price, StawkaVat the VAT rate in percent.
    /// </summary>
    public class DokumentSPPozycjeDTO
    {
        public string Nazwa { get; set; }
        public decimal Ilosc { get; set; }
        public decimal Cena { get; set; }
        public decimal StawkaVat { get; set; }
        public string Dostawa { get; set; }
        public ClWartoscPozycja WartoscPozycja { get; set; }
    }

    /// <summary>
    /// A bonus invoice as stored.
    /// </summary>
    public class DocumentBIDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal Netto { get; set; }
        public decimal VatRate { get; set; }
        public int TresholdId { get; set; }
    }

    public class ContrahentDTO
    {
        public int Id { get; set; }
        public string Nazwa { get; set; }
        public string Adres { get; set; }
        public string Nip { get; set; }
    }

    /// <summary>
    /// An invoice that a bonus invoice covers; its column names hold "Invoices".
    /// </summary>
    public class InvoiceDTO
    {
        public string InvoicesNumber { get; set; }
        public DateTime InvoicesDate { get; set; }
        public decimal InvoicesNetto { get; set; }
    }
}

namespace SelroTro.Ogolne.Dto.Prints.Documents
{
    /// <summary>
    /// A proforma: the sales header fields plus the currency, with proforma lines.
    /// </summary>
    public class DocumentProformaDTO : SelroTro.Ogolne.Dto.Prints.DokumentNaglowekDTO<DocumentProformaPositionDTO>
    {
        public string NazwaWaluty { get; set; }

        public decimal GetTotalValue()
        {
            return Pozycje.Sum(p => p.WartoscPozycja.WartoscBruttoZeSkontem);
        }

        public string GetTotalValueInWords()
        {
            return new ClWartSlownie(false).WartoscSlownieWaluta(GetTotalValue(), NazwaWaluty);
        }
    }

    public class DocumentProformaPositionDTO : SelroTro.Ogolne.Dto.Prints.DokumentSPPozycjeDTO
    {
        public decimal CenaBrutto { get; set; }
        public decimal CenaDetal { get; set; }
        public decimal CenaDetalBrutto { get; set; }
        public decimal RabatProcentowy { get; set; }
    }

    /// <summary>
    /// A delivery note (WZ) with its receiver and lines; the totals come from the lines.
    /// </summary>
    public class DocumentWzDTO
    {
        public string Numer { get; set; }
        public DateTime DataWystawienia { get; set; }
        public string BarCode { get; set; }
        public string PrintWzType { get; set; }
        public SelroTro.Ogolne.Dto.Prints.ContrahentDTO Receiver { get; set; }
        public List<DocumentWzPositionDTO> Positions { get; set; }

        public decimal TotalAmount { get { return Positions.Sum(p => p.BruttoValue); } }

        public string TotalAmountInWords { get { return new ClWartSlownie(false).WartoscSlownieWaluta(TotalAmount, "PLN"); } }
    }

    /// <summary>
    /// A WZ line, stored with its values as given.
    /// </summary>
    public class DocumentWzPositionDTO
    {
        public string Name { get; set; }
        public decimal Quantity { get; set; }
        public decimal NettoPrice { get; set; }
        public string VatRateMark { get; set; }
        public decimal BruttoValue { get; set; }
        public decimal RetailPrice { get; set; }
    }
}
