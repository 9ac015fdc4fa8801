/*
 * Builds the printout of one bonus invoice, identified by the id given to the constructor, on top
 * of a DocumentParser. SetData loads the issuer, the document, its related invoices and the
 * purchaser. It wraps them in DocumentBI and registers them with the parser under the keys "c",
 * "f" and "b", with the invoices as table rows. SetTemplate loads the template for the '}' kind,
 * and PrepareDocument renders the document; after that, HTML, PDF, saved files or a PrintsDTO
 * record can be taken. GetWydrukiDTO reads both _documentData and _szablonDTO, so SetData and
 * SetTemplate must both have run first.
 */
using SelroTro.MotoDB.DanePodmiotu.Models;
using SelroTro.MotoDB.Prints;
using SelroTro.MotoDB.Prints.BonusInvoices;
using SelroTro.MotoDB.Prints.Interfaces;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Dto.Prints;
using System;
using System.Linq;
using Wydruki.DTO;

namespace Prints
{
    public class BonusInvoicesFactory : IDocumentFactory
    {
        #region prywatne pola

        DocumentParser _documentParser;
        SVPrintDocumentBonusInvoices _svPrintDocument;
        ISVPrintTemplates _svPrintTemplates;
        ISVPrintSettings _svPrintSettings;
        int _dokSpId;
        char _rodzaj;

        /// <summary>
        /// Stays null until SetData runs; GetWydrukiDTO dereferences it.
        /// </summary>
        DocumentBI _documentData;
        PrintTemplateDTO _szablonDTO;
        PrintsSettingsDTO _settingsDTO;

        #endregion prywatne pola

        public BonusInvoicesFactory(int DokSpId)
        {
            _documentParser = new DocumentParser();
            _svPrintDocument = new SVPrintDocumentBonusInvoices();
            _svPrintTemplates = new SVPrintTemplates();
            _svPrintSettings = new SVPrintSettings();

            _dokSpId = DokSpId;
            // The kind passed to GetByType when loading the template, and stored as DocumentType
            // in GetWydrukiDTO.
            _rodzaj = '}';
        }

        public void SetData()
        {
            FiliaDto issuer = (FiliaDto)_svPrintDocument.GetIssuer();
            DocumentBIDTO documentData = _svPrintDocument.GetDocumentData(_dokSpId);
            var invoices = _svPrintDocument.GetRelatedDocuments(_dokSpId).ToList();
            // The purchaser is looked up by the document's TresholdId, so documentData must be
            // loaded first.
            ContrahentDTO purchaser = _svPrintDocument.GetBonusInvoicePurchaser(documentData.TresholdId);

            _documentData = new DocumentBI(documentData, purchaser, invoices);
            _settingsDTO = _svPrintSettings.GetSettings();
            _documentParser.SetDocumentDataObject("c", issuer);
            _documentParser.SetDocumentDataObject("f", _documentData.Purchaser);
            _documentParser.SetDocumentDataObject("b", _documentData);
            // ToList above fixes the invoice set, so DocumentBI and the parser work on the same
            // materialised rows.
            _documentParser.SetTableData(_documentData.Invoices);

            // Must come after GetSettings, because SetPrintImages passes _settingsDTO to the
            // parser.
            SetPrintImages();
        }

        public void SetTemplate(string templateConfig = "")
        {
            // Throws when no template exists for this kind. A non-empty templateConfig replaces
            // the stored Config, but the HTML body always comes from the template.
            _szablonDTO = _svPrintTemplates.GetByType(_rodzaj);
            if (_szablonDTO == null)
                throw new Exception("Brak szablonu wydruku dla PDF");

            if (string.IsNullOrEmpty(templateConfig))
            {
                _documentParser.SetHtmlTemplateConfig(_szablonDTO.Config);
            }
            else
            {
                _documentParser.SetHtmlTemplateConfig(templateConfig);
            }
            _documentParser.SetHtmlTemplate(_szablonDTO.HtmlTemplateContent);
        }

        private void SetPrintImages()
        {
            _documentParser.SetPrintImages(_settingsDTO);
        }

        public void PrepareDocument()
        {
            // Uses the parser's bonus-invoice preparation, which relies on the data and template
            // set earlier.
            _documentParser.PrepareBonusInvoicesDocument();
        }

        public string GetHtml()
        {
            return _documentParser.GetHtml();
        }

        public byte[] GetPdf()
        {
            return _documentParser.GetPdf();
        }

        public void SavePdf(string path, string fileName)
        {
            _documentParser.SavePdf(path, fileName);
        }

        /// <summary>
        /// The contractor is the purchaser and the document id is DocumentBI.Id. DocumentText is
        /// whatever HTML the parser holds at the moment of the call.
        /// </summary>
        public PrintsDTO GetWydrukiDTO()
        {
            return new PrintsDTO()
            {
                UserID = 1,
                ContractorID = _documentData.Purchaser.Id,
                DocumentID = _documentData.Id,
                DocumentType = _rodzaj,
                TemplateID = _szablonDTO.Id,
                CreatedDate = DateTime.Now,
                DocumentName = _documentData.Name,
                DocumentText = _documentParser.GetHtml(),
            };
        }

        public void SaveHtml(string path, string fileName)
        {
            _documentParser.SaveHTML(path, fileName);
        }
        public void SaveBytes(string path, string fileName)
        {
            _documentParser.SaveBytes(path, fileName);
        }
    }
}
