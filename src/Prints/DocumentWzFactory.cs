/*
 * Builds the printout of one WZ document. SetData loads the document, the issuer, the settings and
 * a barcode image, then chooses which price fields to hide. It registers the document under "w",
 * the issuer under "s", the receiver under "r" and the positions as table rows with a
 * DocumentParser. SetTemplate loads the template for kind 'W', and PrepareDocument renders it for
 * HTML, PDF or file output. The print variant is "R" unless the factory was built with
 * toShowInRealTime, in which case the caller's rodzajWydruku is used and "W" aborts with an
 * exception.
 */
using SelroTro.MotoDB.DanePodmiotu.Models;
using SelroTro.MotoDB.Prints;
using SelroTro.MotoDB.Prints.Wz;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Dto.Prints;
using SelroTro.Ogolne.Dto.Prints.Documents;
using SelroTro.Ogolne.KodyKreskowe;
using SelroTro.MotoDB.Prints.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Prints
{
    public class DocumentWzFactory : IDocumentFactory
    {
        #region prywatne pola

        DocumentParser _documentParser;
        SVPrintDocumentWz _svPrintDocument;
        ISVPrintTemplates _svPrintTemplates;
        ISVPrintSettings _svPrintSettings;
        /// <summary>
        /// When this is false, the rodzajWydruku argument is ignored and SetData always uses
        /// variant "R".
        /// </summary>
        bool _toShowInRealTime;
        int _dokWzId;
        char _rodzaj;
        string _rodzajWydruku;

        DocumentWzDTO _documentData;
        PrintTemplateDTO _szablonDTO;
        PrintsSettingsDTO _settingsDTO;

        #endregion prywatne pola

        public DocumentWzFactory(int dokWzId, string rodzajWydruku, bool toShowInRealTime = false)
        {
            _documentParser = new DocumentParser();
            _svPrintDocument = new SVPrintDocumentWz();
            _svPrintTemplates = new SVPrintTemplates();
            _svPrintSettings = new SVPrintSettings();
            _toShowInRealTime = toShowInRealTime;
            _dokWzId = dokWzId;
            _rodzaj = 'W';
            _rodzajWydruku = rodzajWydruku;
        }

        /// <summary>
        /// Returns null for a null or empty code, so no barcode image is set. Otherwise it draws
        /// the code with CLGeneratorKodowEan128, converts the bitmap to bytes with ImageConverter
        /// and disposes the bitmap afterwards.
        /// </summary>
        private byte[] GetBarCodeImage(string barCode)
        {
            if (string.IsNullOrEmpty(barCode))
                return null;
            ImageConverter converter = new ImageConverter();
            using (Bitmap image = CLGeneratorKodowEan128.UtworyObrazKodu(barCode))
            {
                return (byte[])converter.ConvertTo(image, typeof(byte[]));
            }
        }

        public void SetData()
        {
            // Loaded first, because the barcode below and every later step read _documentData.
            _documentData = _svPrintDocument.GetDocumentData(_dokWzId);
            var issuer = (FiliaDto)_svPrintDocument.GetIssuer();
            _settingsDTO = _svPrintSettings.GetSettings();
            // The barcode bytes travel on the settings object, so they reach the parser through
            // SetPrintImages at the end of SetData.
            _settingsDTO.logoBarCode = GetBarCodeImage(_documentData.BarCode);

            // Variant "R" is the default; only a real-time factory replaces it with the caller's
            // value, which may be anything, including null.
            _documentData.PrintWzType = "R";
            if (_toShowInRealTime == true)
                _documentData.PrintWzType = _rodzajWydruku;
            // Runs before any data is handed to the parser, so variant "W" throws here and leaves
            // the parser without document data.
            ExcludedPriceFromWz(_documentData.PrintWzType);
            _documentParser.SetDocumentDataObject("w", _documentData);
            _documentParser.SetDocumentDataObject("s", issuer);
            _documentParser.SetDocumentDataObject("r", _documentData.Receiver);
            _documentParser.SetTableData(_documentData.Positions);

            SetPrintImages();
        }

        /// <summary>
        /// Maps the variant to field ids the parser leaves out. "B" hides all six listed ids, and
        /// "D" hides the same ids except th_RetailPrice. "R" hides only th_RetailPrice, "W" throws,
        /// and any other value hides nothing.
        /// </summary>
        private void ExcludedPriceFromWz(string printWzType)
        {
            switch (printWzType)
            {
                case "B": // bez cen
                    {
                        _documentParser.SetExcludedFields
                            (new List<string>()
                                {
                                "th_RetailPrice",
                                "th_BruttoValue",
                                "th_VatRateMark",
                                "th_NettoPrice",
                                "w-TotalAmountInWords",
                                "w-TotalAmount"
                                });
                        break;
                    }
                case "R":
                    {
                        _documentParser.SetExcludedFields
                            (new List<string>()
                                {
                                "th_RetailPrice"
                                });
                        break;
                    }
                case "D":
                    {
                        _documentParser.SetExcludedFields
                            (new List<string>()
                                {
                                "th_BruttoValue",
                                "th_VatRateMark",
                                "th_NettoPrice",
                                "w-TotalAmountInWords",
                                "w-TotalAmount"
                                });
                        break;
                    }
                case "W":
                    {
                        // This is a plain Exception, the same type SetTemplate throws for a
                        // missing template, so callers can tell the two apart only by message.
                        throw new Exception("Anulowanie wydruku");
                    }
                default:
                    {
                        break;
                    }
            }
        }

        public void SetTemplate(string templateConfig = "")
        {
            // Throws when no template is stored for kind 'W'. A non-empty templateConfig overrides
            // the stored Config, while the HTML always comes from the template.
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
            // Uses the parser's WZ-specific preparation, which needs SetData and SetTemplate to
            // have run.
            _documentParser.PrepareWzDocument();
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
        /// The document id is the constructor's id and the contractor is the receiver. This needs
        /// SetData, for Receiver and Numer, and SetTemplate, for the template id.
        /// </summary>
        public PrintsDTO GetWydrukiDTO()
        {
            return new PrintsDTO()
            {
                UserID = 1,
                ContractorID = _documentData.Receiver.Id,
                DocumentID = _dokWzId,
                DocumentType = _rodzaj,
                TemplateID = _szablonDTO.Id,
                CreatedDate = DateTime.Now,
                DocumentName = _documentData.Numer,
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
