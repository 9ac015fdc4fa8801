/*
 * Builds a proforma printout. SetData loads the issuer, the proforma header and its annotations,
 * then picks which price fields to hide from the print variant. It fetches the positions with
 * pricing flags taken from the header and builds a summary table from the position values. It then
 * registers the header under "f" and the issuer under "c" with a DocumentParser, along with rows,
 * summary, annotations and images. SetTemplate loads the template for the document kind,
 * PrepareDocument renders, and the remaining methods return or save HTML, PDF or a PrintsDTO
 * record. The injecting constructor leaves the variant unset, so nothing is hidden.
 */
using SelroTro.MotoDB.DanePodmiotu;
using SelroTro.MotoDB.DanePodmiotu.Models;
using SelroTro.MotoDB.Prints;
using SelroTro.MotoDB.Prints.Interfaces;
using SelroTro.MotoDB.Prints.Proforma;
using SelroTro.MotoDB.Prints.Request;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Dto.Prints;
using SelroTro.Ogolne.Dto.Prints.Documents;
using SelroTro.Ogolne.Prints;
using SelroTro.Ogolne.Prints.Podsumowanie;
using Prints;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Wydruki.DocumentFactories
{
    public class DocumentProformaFactory : IDocumentFactory
    {
        #region prywatne pola

        private DocumentParser _documentParser;
        private ISVPrintDocuments _svPrintDocument;
        private ISVPrintTemplates _svPrintTemplates;
        private ISVPrintSettings _svPrintSettings;
        private int _dokSpId;
        private char _rodzaj;
        /// <summary>
        /// The variant string read by ExcludedPriceFromProforma; it stays null when the injecting
        /// constructor is used.
        /// </summary>
        private string _rodzajWydruku;

        private DocumentProformaDTO _documentData;
        private List<DocumentProformaPositionDTO> _documentPozycje;
        private PrintTemplateDTO _szablonDTO;
        private IEnumerable<DocumentAnnotationDTO> _documentAnnotation;
        private PrintsSettingsDTO _settingsDTO;

        #endregion prywatne pola

        #region konstruktory

        /// <summary>
        /// Importowany dokument proforma
        /// </summary>
        /// <param name="DokSpId">Identyfikator dokumentu</param>
        /// <param name="rodzajWydruku">
        /// Możliwe wartości:
        /// R - Pojedyńczy rabat,
        /// B - Bez cen,
        /// D - Bez Rabatu,
        /// W - Anulowanie wydruku
        /// </param>
        public DocumentProformaFactory(int DokSpId, string rodzajWydruku)
        {
            _documentParser = new DocumentParser();
            _svPrintDocument = new SVPrintDocumentProforma();
            _svPrintTemplates = new SVPrintTemplates();
            _svPrintSettings = new SVPrintSettings();
            _dokSpId = DokSpId;
            // The fixed kind used for the template lookup, both service requests and DocumentType
            // in GetWydrukiDTO.
            _rodzaj = '6';
            _rodzajWydruku = rodzajWydruku;
        }

        /// <summary>
        /// Konstruktor wstrzykujący interfejsy, przydatny gdy wydruk zależy od statusu dokumentu (np. przypis w dokumencie SEDNO)
        /// </summary>
        /// <param name="DokSpId"></param>
        /// <param name="Rodzaj"></param>
        /// <param name="svWydrukiDokument"></param>
        /// <param name="svWydrukiSzablony"></param>
        /// <param name="svWydrukiUstawienia"></param>
        public DocumentProformaFactory(int DokSpId, char Rodzaj,
                                       ISVPrintDocuments svWydrukiDokument,
                                        ISVPrintTemplates svWydrukiSzablony,
                                        ISVPrintSettings svWydrukiUstawienia)
        {
            // Only the parser is created here. The services and the kind come from the caller, and
            // SetData calls the services directly, so they must not be null.
            _documentParser = new DocumentParser();
            _svPrintDocument = svWydrukiDokument;
            _svPrintTemplates = svWydrukiSzablony;
            _svPrintSettings = svWydrukiUstawienia;

            _dokSpId = DokSpId;
            _rodzaj = Rodzaj;
        }

        #endregion konstruktory

        #region publiczne metody

        public void SetData()
        {
            // The cast to FiliaDto throws InvalidCastException if the service returns another
            // type.
            var issuer = (FiliaDto)_svPrintDocument.GetIssuer();

            var request = new DocumentDataRequest
            {
                dokspId = _dokSpId,
                rodzaj = _rodzaj
            };

            // The service returns a general type; this factory needs the proforma DTO and fails on
            // the cast otherwise.
            _documentData = (DocumentProformaDTO)_svPrintDocument.GetDocumentData(request);
            // Annotations use the same request as the header, so they refer to the constructor's
            // id and kind.
            _documentAnnotation = _svPrintDocument.GetDocumentAnnotation(request, false);

            // Runs before the positions and settings are loaded, so variant "W" aborts SetData
            // before the parser receives any data.
            ExcludedPriceFromProforma();

            // Positions are requested by the header's DokspID rather than the constructor id, with
            // the header's SKonto and issue date. A SposobPrzelicz of "G" sets both czyParagonowa
            // and czyRynkowa, any other value clears both, and czyDokumentMm is always false.
            var pozRequest = new DocumentTableDataRequest
            {
                dokspId = _documentData.DokspID,
                rodzaj = _rodzaj,
                czyParagonowa = _documentData.SposobPrzelicz == "G" ? true : false,
                skonto = _documentData.SKonto,
                dataWystawienia = _documentData.DataWystawienia,
                czyRynkowa = _documentData.SposobPrzelicz == "G" ? true : false,
                czyDokumentMm = false
            };
            _documentData.Pozycje = _svPrintDocument.GetDocumentTableData<DocumentProformaPositionDTO>(pozRequest);
            // The settings are needed both for the summary below and for SetPrintImages at the
            // end.
            _settingsDTO = _svPrintSettings.GetSettings();

            #region Tabela podsumowania

            // The summary is built from each position's WartoscPozycja. The third argument is the
            // negation of WydrukFaBezPodzialuNaDostawy, so a false setting passes true.
            ClPodsumowanie podsumowanie = ClFactoryPodsumowanie.DajPodsumowanie(_documentData.Pozycje.Select(x => x.WartoscPozycja).ToArray(),
                                                                          false,
                                                                          !_settingsDTO.WydrukFaBezPodzialuNaDostawy,
                                                                          false);

            #endregion Tabela podsumowania
            _documentParser.SetDocumentDataObject("c", issuer);
            _documentParser.SetDocumentDataObject("f", _documentData);
            _documentParser.SetTableData(_documentData.Pozycje);
            // The summary goes to the parser separately from the position rows.
            _documentParser.SetTableSummary(podsumowanie);

            _documentParser.SetDocumentAnnotation(_documentAnnotation);
            SetPrintImages();
        }

        /// <summary>
        /// Maps the variant to template ids the parser leaves out. "B" hides all sixteen listed
        /// ids, and "D" hides the same ids except th_CenaDetal and th_CenaDetalBrutto. "R" hides
        /// only those two, "W" throws, and any other value, including null, hides nothing.
        /// </summary>
        private void ExcludedPriceFromProforma()
        {
            switch (_rodzajWydruku)
            {
                case "B": // bez cen
                    {
                        _documentParser.SetExcludedFields
                            (new List<string>()
                                {
                                "th_Cena",
                                "th_CenaBrutto",
                                "th_WartoscPozycja__WartoscNettoZeSkontem",
                                "th_SummaryWartoscNettoLubJest",
                                "th_CenaDetalBrutto",
                                "th_WartoscPozycja__WartoscBruttoZeSkontem",
                                "th_SummaryWartoscBruttoLubKorekta",
                                "th_WartoscPozycja__OznaczenieVat",
                                "th_WartoscPozycja__WartoscVatZeSkontem",
                                "th_SummaryOznaczenieVat",
                                "th_SummaryWartoscVatLubWinnoByc",
                                "th_RabatProcentowy",
                                "f-GetTotalValueInWords_meth",
                                "f-GetTotalValue_meth",
                                "th_CenaDetal",
                                "f-NazwaWaluty"
                                });
                        break;
                    }
                case "R":
                    {
                        _documentParser.SetExcludedFields
                            (new List<string>()
                                {
                                "th_CenaDetal",
                                "th_CenaDetalBrutto"
                                });
                        break;
                    }
                case "D":
                    {
                        _documentParser.SetExcludedFields
                            (new List<string>()
                                {
                                "th_Cena",
                                "th_CenaBrutto",
                                "th_WartoscPozycja__WartoscNettoZeSkontem",
                                "th_SummaryWartoscNettoLubJest",
                                "th_WartoscPozycja__WartoscBruttoZeSkontem",
                                "th_SummaryWartoscBruttoLubKorekta",
                                "th_WartoscPozycja__OznaczenieVat",
                                "th_WartoscPozycja__WartoscVatZeSkontem",
                                "th_SummaryOznaczenieVat",
                                "th_SummaryWartoscVatLubWinnoByc",
                                "th_RabatProcentowy",
                                "f-GetTotalValueInWords_meth",
                                "f-GetTotalValue_meth",
                                "f-NazwaWaluty"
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

        private DocumentPrintKind SetDocumentPrintKindProforma()
        {
            return FmPrintKind.GetProformaPrintKind();
        }

        public void SetTemplate(string templateConfig = "")
        {
            // Throws when no template exists for _rodzaj. A non-empty templateConfig overrides the
            // stored Config, while the HTML always comes from the template.
            _szablonDTO = _svPrintTemplates.GetByType(_rodzaj);
            if (_szablonDTO == null)
            {
                throw new Exception("Brak szablonu wydruku dla PDF");
            }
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
            // Uses the parser's general preparation, unlike the bonus-invoice and WZ factories,
            // and relies on SetData and SetTemplate having run.
            _documentParser.PrepareDocument();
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
        /// The contractor and document ids come from the loaded header (KontrID, DokspID) and the
        /// name from its Numer. CreatedDate is local time from DateTime.Now, and DocumentText is
        /// the parser's HTML at the moment of the call.
        /// </summary>
        public PrintsDTO GetWydrukiDTO()
        {
            return new PrintsDTO()
            {
                UserID = 1,
                ContractorID = _documentData.KontrID,
                DocumentID = _documentData.DokspID,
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

        #endregion publiczne metody
    }
}
