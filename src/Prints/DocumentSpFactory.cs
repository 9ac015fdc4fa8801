/*
 * Builds the print of one document identified by _dokSpId and _rodzaj. SetData loads, through
 * ISVPrintDocuments, the issuer, the document header, annotations, related document numbers, the
 * Zadluzenie value and the positions. It then computes a summary and passes all of it, with the
 * print settings and images, to a DocumentParser. SetTemplate loads the template for _rodzaj and
 * its config, and PrepareDocument lets the parser combine them. HTML, PDF, file output and the
 * PrintsDTO record are all read back from the parser, so those three steps must run first.
 */
using SelroTro.MotoDB.DanePodmiotu.Models;
using SelroTro.MotoDB.Prints;
using SelroTro.MotoDB.Prints.Interfaces;
using SelroTro.MotoDB.Prints.Request;
using SelroTro.Ogolne.Dto.Prints;
using SelroTro.Ogolne.Prints;
using SelroTro.Ogolne.Prints.Podsumowanie;
using SelroTro.Ogolne.Prints.WartoscPozycja;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prints {
    public class DocumentSpFactory : IDocumentFactory {
        private readonly DocumentParser _documentParser;

        private readonly ISVPrintDocuments _svPrintDocument;
        private readonly ISVPrintTemplates _svPrintTemplates;
        private readonly ISVPrintSettings _svPrintSettings;

        /// <summary>
        /// Together these form the request for every data call, and _rodzaj also selects the
        /// template in SetTemplate.
        /// </summary>
        private readonly int _dokSpId;
        private readonly char _rodzaj;

        /// <summary>
        /// Filled by SetData. GetWydrukiDTO reads its KontrID, DokspID and Numer, so it is null
        /// until SetData has run.
        /// </summary>
        DokumentSPDTO _documentData;
        private List<DokumentSPPozycjeDTO> _documentPozycje;
        /// <summary>
        /// Filled by SetTemplate; GetWydrukiDTO takes its Id.
        /// </summary>
        PrintTemplateDTO _szablonDTO;
        private IEnumerable<DocumentAnnotationDTO> _documentAnnotation;
        private IEnumerable<string> _relatedDocumentsNumbers;

        PrintsSettingsDTO _settingsDTO;

        /// <summary>
        /// Creates its own services and fixes the document type to 'F'.
        /// </summary>
        public DocumentSpFactory(int DokSpId) {
            this._documentParser = new DocumentParser();
            this._svPrintDocument = new SVPrintDocumentSp();
            this._svPrintTemplates = new SVPrintTemplates();
            this._svPrintSettings = new SVPrintSettings();
            this._dokSpId = DokSpId;
            this._rodzaj = 'F';
        }

        /// <summary>
        /// Uses the services and document type passed in, so the data, template and settings
        /// sources can be replaced by other implementations.
        /// </summary>
        public DocumentSpFactory(int DokSpId, char Rodzaj, ISVPrintDocuments svWydrukiDokument, ISVPrintTemplates svWydrukiSzablony, ISVPrintSettings svWydrukiUstawienia) {
            this._documentParser = new DocumentParser();
            this._svPrintDocument = svWydrukiDokument;
            this._svPrintTemplates = svWydrukiSzablony;
            this._svPrintSettings = svWydrukiUstawienia;
            this._dokSpId = DokSpId;
            this._rodzaj = Rodzaj;
        }

        /// <summary>
        /// Ustawia dane dokumentu i pozycji
        /// </summary>
        public void SetData() {
            // The issuer is cast to FiliaDto and the document data to DokumentSPDTO. A service
            // that returns another type makes these casts throw InvalidCastException.
            FiliaDto issuerData = (FiliaDto)this._svPrintDocument.GetIssuer();
            DocumentDataRequest request = new DocumentDataRequest() {
                dokspId = this._dokSpId,
                rodzaj = this._rodzaj,
            };
            this._documentData = (DokumentSPDTO)this._svPrintDocument.GetDocumentData(request);
            this._documentAnnotation = this._svPrintDocument.GetDocumentAnnotation(request, false);
            this._relatedDocumentsNumbers = this._svPrintDocument.GetDocumentWZs(request);

            // Needs the KontrID of the document loaded above, so it must come after
            // GetDocumentData.
            this._documentData.Zadluzenie = this._svPrintDocument.ZwrocZadluzenie(this._documentData.KontrID);
            

            // The position request uses DokspID from the loaded document, not _dokSpId. When
            // SposobPrzelicz is "G", both czyParagonowa and czyRynkowa are true; otherwise both
            // are false. czyDokumentMm is always false here.
            DocumentTableDataRequest pozRequest = new DocumentTableDataRequest() {
                dokspId = this._documentData.DokspID,
                rodzaj = this._rodzaj,
                czyParagonowa = this._documentData.SposobPrzelicz == "G" ? true : false,
                skonto = this._documentData.SKonto,
                dataWystawienia = this._documentData.DataWystawienia,
                czyRynkowa = this._documentData.SposobPrzelicz == "G" ? true : false,
                czyDokumentMm = false
            };
            this._documentData.Pozycje = this._svPrintDocument.GetDocumentTableData<DokumentSPPozycjeDTO>(pozRequest);
            
            // Settings are loaded before the QR image is added, and SetPrintImages runs last, so
            // the parser receives settings that already include logoQRKsef.
            this._settingsDTO = this._svPrintSettings.GetSettings();
            // When FaUrlKsef is null or empty, no QR image is generated and logoQRKsef keeps the
            // value the settings service returned.
            if (!string.IsNullOrEmpty(this._documentData.FaUrlKsef))
            {
                this._settingsDTO.logoQRKsef = GenerujQRCode(this._documentData.FaUrlKsef);
            }
            // The summary is built from each position's WartoscPozycja. The third argument is the
            // negation of WydrukFaBezPodzialuNaDostawy, so when that setting is true the argument
            // is false.
            ClPodsumowanie podsumowanie = ClFactoryPodsumowanie.DajPodsumowanie(this._documentData.Pozycje.Select(x => x.WartoscPozycja).ToArray(), false, !this._settingsDTO.WydrukFaBezPodzialuNaDostawy, false);



            // The issuer is registered under the key "c" and the document under "f". Positions,
            // summary, annotations and related numbers are given to the parser as separate inputs.
            this._documentParser.SetDocumentDataObject("c", issuerData);
            this._documentParser.SetDocumentDataObject("f", this._documentData);
            this._documentParser.SetTableData(this._documentData.Pozycje);
            this._documentParser.SetTableSummary(podsumowanie);
            this._documentParser.SetDocumentAnnotation(this._documentAnnotation);
            this._documentParser.SetDocumentRelatedWZ(this._relatedDocumentsNumbers);
            this.SetPrintImages();
        }

        /// <summary>
        /// Encodes the URL with the library's default error-correction level and returns PNG bytes.
        /// Each module is drawn as 4 by 4 pixels, so a symbol 25 modules wide is 100 pixels across
        /// before any border.
        /// </summary>
        public static byte[] GenerujQRCode(string url)
        {
            using (var qrGenerator = new QRCodeGenerator())
            {
                var qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Default);
                var qrCode = new PngByteQRCode(qrCodeData);
                return qrCode.GetGraphic(pixelsPerModule: 4);
            }
        }
        

        /// <summary>
        /// Ustawia szablon wydruku do wypełnienia danymi dokumentu
        /// </summary>
        public void SetTemplate(string templateConfig = "") {
            // The template depends only on _rodzaj, not on the loaded data. A missing template
            // throws; DocumentAbstractFactory.CreateDocument catches that exception and sets
            // Error.
            this._szablonDTO = this._svPrintTemplates.GetByType(this._rodzaj);

            if (this._szablonDTO == null) { throw new Exception("Brak szablonu wydruku dla PDF"); }

            // A non-empty templateConfig overrides the template's own Config.
            if (string.IsNullOrEmpty(templateConfig)) { this._documentParser.SetHtmlTemplateConfig(this._szablonDTO.Config); } else { this._documentParser.SetHtmlTemplateConfig(templateConfig); }
            this._documentParser.SetHtmlTemplate(this._szablonDTO.HtmlTemplateContent);
        }

        private void SetPrintImages() {
            this._documentParser.SetPrintImages(this._settingsDTO);
        }

        public void PrepareDocument() {
            this._documentParser.PrepareDocument();
        }

        public string GetHtml() { return this._documentParser.GetHtml(); }

        public byte[] GetPdf() { return this._documentParser.GetPdf(); }

        public void SavePdf(string path, string fileName) { this._documentParser.SavePdf(path, fileName); }

        /// <summary>
        /// UserID is always 1 and CreatedDate uses local time. DocumentText is the parser's current
        /// HTML, so it holds the prepared document only after PrepareDocument has run.
        /// </summary>
        public PrintsDTO GetWydrukiDTO() {
            return new PrintsDTO() {
                UserID = 1,
                ContractorID = this._documentData.KontrID,
                DocumentID = this._documentData.DokspID,
                DocumentType = this._rodzaj,
                TemplateID = this._szablonDTO.Id,
                CreatedDate = DateTime.Now,
                DocumentName = this._documentData.Numer,
                DocumentText = this._documentParser.GetHtml()

            };
        }

        public void SaveHtml(string path, string fileName) { this._documentParser.SaveHTML(path, fileName); }

        public void SaveBytes(string path, string fileName) { this._documentParser.SaveBytes(path, fileName); }
    }
}
