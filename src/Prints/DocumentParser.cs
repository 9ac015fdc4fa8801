/*
 * Fills an HTML print template with document data and renders it as HTML or as an A4 PDF. Callers
 * set the template and its config, the data objects under aliases, the row data, the summary,
 * annotations and related numbers. They then call one Prepare method and read the result through
 * GetHtml, GetPdf or a Save method. Preparing reads span ids and table header ids from the
 * template, resolves values by reflection along member paths, writes them into spans and new table
 * rows, and hides disabled or empty fields by appending display-none rules to the template's style
 * element. The template is changed in place, so every step works on the same document.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using DalraRo.PrintTemplates.Logic.Helpers;
using DalraRo.PrintTemplates.Models;
using HtmlAgilityPack;
using SelroTro.Ogolne.Config;
using SelroTro.Ogolne.Dto.Prints;
using SelroTro.Ogolne.Prints.Podsumowanie;
using PdfSharp.Drawing;
using TheArtOfDev.HtmlRenderer.Core;
using TheArtOfDev.HtmlRenderer.Core.Entities;
using TheArtOfDev.HtmlRenderer.PdfSharp;


namespace Prints
{
	/// <summary>
	/// Each Prepare method needs SetHtmlTemplate and SetHtmlTemplateConfig to have been called
	/// first, because most steps read both _htmlTemplate and _templateConfig.
	/// </summary>
	public class DocumentParser
	{
		private HtmlDocument _htmlTemplate;
		private List<TemplateConfig> _templateConfig;
		/// <summary>
		/// Filled by ReadAllIdsFromHtmlTemplate. An id without the object separator gets an empty
		/// key: InsertValuesToTemplate skips it and InsertStaticsElements handles it.
		/// </summary>
		private List<KeyValuePair<string, string>> _htmlTemplateIds; // Key = alias name, Value = property name
		/// <summary>
		/// Keys are header cell ids such as "th_" plus a column name. The row builders pick columns
		/// by whether the key contains "Summary" or "Invoices".
		/// </summary>
		private List<KeyValuePair<string, string>> _tableHeaderCells; // Key = column name, Value = value to show
		/// <summary>
		/// Compared exactly against span and header ids in ShowOnDocument, and hides a field
		/// whatever the config says.
		/// </summary>
		private IEnumerable<string> _excludedFields;
		/// <summary>
		/// Keyed by the alias that forms the first part of a span id.
		/// </summary>
		private Dictionary<string, object> _documentData;
		
		/// <summary>
		/// Each element becomes one table row. SetTableData leaves this null when the object is not
		/// an IEnumerable&lt;object&gt;.
		/// </summary>
		private IEnumerable<object> _tableData;
		
		private ClPodsumowanie _tableSummary;
		private PrintsSettingsDTO _settings;
		/// <summary>
		/// InsertCSS appends this to the first style element only when it is not empty.
		/// </summary>
		private string _cssString = "";
		/// <summary>
		/// Records every display-none rule already written, so each id adds its rules only once.
		/// </summary>
		private List<string> _display_none_styles = new List<string>();
		private IEnumerable<DocumentAnnotationDTO> _annotations;
		private IEnumerable<string> _relatedDocumentNumbers;
		/// <summary>
		/// Read by SaveBytes. A Prepare method fills in a default when SetConfig was not called.
		/// </summary>
		private PdfGenerateConfig _config;

		/// <summary>
		/// Maps summary column names (with "th_" already removed) to member names on the summary
		/// objects. Names not listed pass through TranslateSummaryName unchanged.
		/// </summary>
		private Dictionary<string, string> _summaryNames = new Dictionary<string, string>()
		{
			{"SummaryDescription", "Pkwiu"}, 
			{"SummaryIlosc", "Ilosc"}, 
			{"SummaryWartoscNettoLubJest", "WartoscNettoLubJest"}, 
			{"SummaryOznaczenieVat", "OznaczenieVat"}, 
			{"SummaryWartoscVatLubWinnoByc", "WartoscVatLubWinnoByc"}, 
			{"SummaryWartoscBruttoLubKorekta", "WartoscBruttoLubKorekta"}, 
		};

		/// <summary>
		/// The template, config and settings stay null until their setters run.
		/// </summary>
		public DocumentParser()
		{
			_htmlTemplateIds = new List<KeyValuePair<string, string>>();
			_tableHeaderCells = new List<KeyValuePair<string, string>>();

			_documentData = new Dictionary<string, object>();
			_tableData = new List<object>();
		}

		public void SetExcludedFields(IEnumerable<string> excludedFields)
		{
			_excludedFields = excludedFields;
		}

		/// <summary>
		/// A null template keeps the previous one. A new template must contain at least one table,
		/// because DodajQRCode appends its rows to the last table.
		/// </summary>
		public void SetHtmlTemplate(string htmlTemplate)
		{
			if (htmlTemplate == null) return;
			
			_htmlTemplate = new HtmlDocument();
			_htmlTemplate.LoadHtml(htmlTemplate);


			DodajQRCode();

		}

		/// <summary>
		/// Appends two rows to the last table: one holds the img_QRKsef image, which InsertImages
		/// keeps or removes by config, and one holds a span that later passes through the same id
		/// handling as the other spans.
		/// </summary>
		private void DodajQRCode()
		{
			var lastTable = _htmlTemplate.DocumentNode.SelectNodes("//table").Last();
			var QRtr = _htmlTemplate.CreateElement("tr");
			QRtr.InnerHtml = "\r\n                    <td style=\"vertical-align: top; border: none; padding-right: 35px; padding-top:  10px;\" align=\"left\" ><img class=\"img_QRKsef\" id=\"img_QRKsef\" custom_name=\"QRKsef\" custom_section=\"QRKsef\"></td>";

			lastTable.AppendChild(QRtr);

			QRtr = _htmlTemplate.CreateElement("tr");
			QRtr.InnerHtml = "\r\n\t\t\t\t<tr>\r\n                    <td style=\"border: none;\" colspan=\"2\"><span id=\"f-NumerKsefPodQR\" custom_name=\"Numer KSeF\" custom_section=\"NumerKsef\"></span></td>\r\n                </tr>\r\n                    ";
			lastTable.AppendChild(QRtr);
		}

		/// <summary>
		/// A null or empty config string keeps the previously deserialized config.
		/// </summary>
		public void SetHtmlTemplateConfig(string config)
		{
			if (String.IsNullOrEmpty(config))
			{
				return;
			}

			_templateConfig = PrintTemplateHelper.DeserializeConfig(config);
		}

		public void SetPrintImages(PrintsSettingsDTO settings)
		{
			_settings = settings;
		}
        /// <summary>
        /// Dictionary.Add throws on a duplicate alias, so each alias can be set once per parser.
        /// </summary>
        public void SetDocumentDataObject(string alias, object data)
		{
			_documentData.Add(alias, data);
		}

		public void SetTableData(object tableData)
		{
			_tableData = tableData as IEnumerable<object>;
		}

		public void SetTableSummary(ClPodsumowanie tableSummary)
		{
			_tableSummary = tableSummary;
		}

		public void SetDocumentAnnotation(IEnumerable<DocumentAnnotationDTO> documentAnnotations)
		{
			_annotations = documentAnnotations;
		}

		public void SetDocumentRelatedWZ(IEnumerable<string> relatedDocumentNumbers)
		{
			_relatedDocumentNumbers = relatedDocumentNumbers;
		}

		public void SetConfig(PdfGenerateConfig config)
		{
			_config = config;
		}

		public string GetHtml()
		{
			return _htmlTemplate.DocumentNode.OuterHtml;
		}

		/// <summary>
		/// Renders A4 with a margin of 5 and no page numbers. It ignores _config and returns the
		/// PDF bytes from memory.
		/// </summary>
		public byte[] GetPdf()
		{
			var pdf = PdfGenerator.GeneratePdf(_htmlTemplate.DocumentNode.OuterHtml,
				PdfSharp.PageSize.A4,
				5,
				null, // default css
				delegate (object sender, HtmlStylesheetLoadEventArgs args) { }, // Use for user supplied stylesheets on HTML content
				delegate (object sender, HtmlImageLoadEventArgs args) { } // Use for user supplied images on HTML content
				);

			var m = new MemoryStream();
			pdf.Save(m, false);
			return m.ToArray();
		}

		/// <summary>
		/// Uses _config, so SetConfig or a Prepare method must have run before. Each page gets
		/// "Strona n z N" centred in a band one font height tall, whose top sits two font heights
		/// above the bottom edge. For example, with font height h the band runs from Height-2h to
		/// Height-h.
		/// </summary>
		public void SaveBytes(string path, string fileName)
		{
			var pdf = PdfGenerator.GeneratePdf(_htmlTemplate.DocumentNode.OuterHtml,
				_config
			);// default css

			XFont font = new XFont("Verdana", 8);
			XBrush brush = XBrushes.Black;

			int n = 1;
			foreach (PdfSharp.Pdf.PdfPage page in pdf.Pages)
			{
				PdfSharp.Drawing.XRect rectLower = new PdfSharp.Drawing.XRect(0, page.Height - font.Height * 2, page.Width, font.Height);
				using (XGraphics gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page))
				{
					gfx.DrawString("Strona " + n.ToString() + " z " + pdf.PageCount.ToString(), font, brush, rectLower, XStringFormats.Center);
				}
				n++;

			}

			var m = new MemoryStream();
			pdf.Save(m, false);
			File.WriteAllBytes(Path.Combine(path, fileName), m.ToArray());
		}
		public void SaveHTML(string path, string fileName)
		{
			File.WriteAllText(Path.Combine(path, fileName), _htmlTemplate.DocumentNode.OuterHtml);
		}

		/// <summary>
		/// Builds its own config with the same values as CreateDefaultConfig, ignoring _config,
		/// stamps the same page numbers and saves directly to the path.
		/// </summary>
		public void SavePdf(string path, string fileName)
		{
			var config = new PdfGenerateConfig
			{
				PageSize = PdfSharp.PageSize.A4,
				PageOrientation = PdfSharp.PageOrientation.Portrait,
				MarginTop = 15,
				MarginBottom = 25,
				MarginLeft = 5,
				MarginRight = 5
			};

			var pdf = PdfGenerator.GeneratePdf(_htmlTemplate.DocumentNode.OuterHtml,
				config,
				null, // default css
				delegate (object sender, HtmlStylesheetLoadEventArgs args) { }, // Use for user supplied stylesheets on HTML content
				delegate (object sender, HtmlImageLoadEventArgs args) { } // Use for user supplied images on HTML content
				);

			XFont font = new XFont("Verdana", 8);
			XBrush brush = XBrushes.Black;

			int n = 1;
			foreach (PdfSharp.Pdf.PdfPage page in pdf.Pages)
			{
				PdfSharp.Drawing.XRect rectLower = new PdfSharp.Drawing.XRect(0, page.Height - font.Height * 2, page.Width, font.Height);
				using (XGraphics gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page))
				{
					gfx.DrawString("Strona " + n.ToString() + " z " + pdf.PageCount.ToString(), font, brush, rectLower, XStringFormats.Center);
				}
				n++;

			}


			pdf.Save(Path.Combine(path, fileName));
		}

		/// <summary>
		/// Ids and header cells must be read before any insert step uses them. Header cells of the
		/// main and summary tables share one list, and the row builders split them again by the
		/// "Summary" substring.
		/// </summary>
		public void PrepareDocument()
		{
			if (_htmlTemplate != null)
			{
				ReadAllIdsFromHtmlTemplate();
				ReadAllHeaderCellsFromTable(TemplateMarkups.MainTablePosId);
				ReadAllHeaderCellsFromTable(TemplateMarkups.SummaryTableId);

				InsertValuesToTemplate();
				InsertTablePosRowsToTemplate();
				InsertSummaryToTemplate();
				InsertDocumentAnnotation();
				InsertImages();
				InsertDocumentRelatedNumbers();
				InsertStaticsElements();
				InsertCSS();
				HideShowSectionLabel();
				CreateDefaultConfig();
			}
		}

		/// <summary>
		/// Variant for the bonus invoices table: there is no summary, annotation, image or
		/// related-number step.
		/// </summary>
		public void PrepareBonusInvoicesDocument()
		{
			if (_htmlTemplate != null)
			{
				ReadAllIdsFromHtmlTemplate();
				ReadAllHeaderCellsFromTable(TemplateMarkups.InvoicesTableId);

				InsertValuesToTemplate();
				InsertTableInvoicesRowsToTemplate();
				InsertStaticsElements();
				InsertCSS();
				HideShowSectionLabel();
				CreateDefaultConfig();
			}
		}

		/// <summary>
		/// Variant for WZ documents: the same as PrepareDocument without the summary and annotation
		/// steps.
		/// </summary>
		public void PrepareWzDocument()
		{
			if (_htmlTemplate != null)
			{
				ReadAllIdsFromHtmlTemplate();
				ReadAllHeaderCellsFromTable(TemplateMarkups.MainTablePosId);

				InsertValuesToTemplate();
				InsertTablePosRowsToTemplate();
				InsertImages();
				InsertDocumentRelatedNumbers();
				InsertStaticsElements();
				InsertCSS();
				HideShowSectionLabel();
				CreateDefaultConfig();
			}
		}

		/// <summary>
		/// Sets the same values that SavePdf uses, and only when no config was supplied.
		/// </summary>
		private void CreateDefaultConfig()
		{
			if (_config == null)
			{
				_config = new PdfGenerateConfig
				{
					PageSize = PdfSharp.PageSize.A4,
					PageOrientation = PdfSharp.PageOrientation.Portrait,
					MarginTop = 15,
					MarginBottom = 25,
					MarginLeft = 5,
					MarginRight = 5
				};
			}
		}

		/// <summary>
		/// Visits each span that has an id. An id with exactly two parts becomes an alias and a
		/// member path. Any other count keeps only the first part, under an empty alias.
		/// </summary>
		private void ReadAllIdsFromHtmlTemplate()
		{
			var ids = _htmlTemplate.DocumentNode.SelectNodes("//span/@id");
			foreach (var node in ids)
			{
				var idsParts = node.Id.Split(TemplateMarkups.ObjectSeparator);
				if (idsParts.Count() == 2)
				{
					_htmlTemplateIds.Add(new KeyValuePair<string, string>(idsParts[0], idsParts[1]));
				}
				else
				{
					_htmlTemplateIds.Add(new KeyValuePair<string, string>("", idsParts[0]));
				}
			}
		}

		/// <summary>
		/// A missing table is skipped. A table that is found must have thead, tr and th elements,
		/// because the header row is read without null checks.
		/// </summary>
		private void ReadAllHeaderCellsFromTable(string tableId)
		{
			var table = _htmlTemplate.GetElementbyId(tableId);

			if (table == null) return;
			
			var headerRow = table.SelectSingleNode("thead").SelectSingleNode("tr");
			_tableHeaderCells.AddRange(headerRow.SelectNodes("th").Select(t => new KeyValuePair<string, string>(t.Id, t.InnerText)).ToList());
		}

		/// <summary>
		/// Only the four listed image ids can stay, and only when a config entry with that id has
		/// ShowOnDocument set. Every other image with an id is removed from the document.
		/// </summary>
		private void InsertImages()
		{
			foreach (var imageNode in _htmlTemplate.DocumentNode.SelectNodes("//img/@id"))
			{
				if (imageNode.Id == "img_logo" || imageNode.Id == "img_logo_krd" || imageNode.Id == "img_logo_barcode" ||
				    imageNode.Id == "img_QRKsef")
				{
					var imgConfig = _templateConfig.Where(x => x.Id == imageNode.Id).FirstOrDefault();
					if (imgConfig != null && imgConfig.ShowOnDocument)
					{
						imageNode.SetAttributeValue("style", TemplateMarkups.GetImageStyle(imageNode.Id));
                        imageNode.SetAttributeValue("src", TemplateMarkups.GetImageSrc(imageNode.Id, _settings, "", "", ""));
					}
					else
					{
						imageNode.Remove();
					}
				}
				else
				{
					imageNode.Remove();
				}
			}
		}

		private void InsertCSS()
		{
			// The first style element in document order receives the text.
			if (_cssString != "")
			{
				_htmlTemplate.DocumentNode.SelectNodes("//style")[0].InnerHtml += _cssString;
			}
		}

		/// <summary>
		/// A section label (id SectionLabelPrefix plus the section name) is hidden only when its
		/// section has more than one config entry and none of them is shown. For example, three
		/// entries all set to false hide the label, while one true entry leaves it alone.
		/// </summary>
		private void HideShowSectionLabel()
		{
			var sections = _templateConfig.Select(tc => tc.Section).Distinct().ToList();
			
			foreach (var sectionName in sections)
			{
				var sectionIds = _templateConfig.Where(tc => tc.Section == sectionName);
				if (sectionIds.Count() > 1) // If there is alone element in section there is no need for section label
				{
					var sectionLabel = TemplateMarkups.SectionLabelPrefix + sectionName;
					var sectionHide = sectionIds.Select(tc => tc.ShowOnDocument).All(showOnDoc => !showOnDoc);
					var htmlSectionLabel = _htmlTemplate.GetElementbyId(sectionLabel);
					if (htmlSectionLabel != null)
					{
						if (sectionHide)
						{
							htmlSectionLabel.SetAttributeValue("style", "display: none;");
						}
					}
				}
			}
		} 
		
		/// <summary>
		/// Rebuilds the full span id from alias and path. A shown field with a non-empty value
		/// replaces the span content. A hidden or empty field is hidden by CSS instead. The value
		/// is inserted as HTML, relying on the getters' encoding.
		/// </summary>
		private void InsertValuesToTemplate()
		{
			foreach (var id in _htmlTemplateIds)
			{
				var currentId = String.Format("{0}{1}{2}", id.Key, TemplateMarkups.ObjectSeparator, id.Value);
				if (id.Key == string.Empty)
				{
					continue;
				}

				if (ShowOnDocument(currentId))
				{
					var value = GetValueFromObjectByID(GetDocumentDataObjectByAlias(id.Key), id.Value);
					if (!string.IsNullOrEmpty(value))
					{
						_htmlTemplate.DocumentNode.SelectSingleNode("//span[@id='" + currentId + "']").InnerHtml = value;
					}
					else
					{
						SetStyleDisplayNone(currentId);
					}
				}
				else
				{
					SetStyleDisplayNone(currentId);
				}
			}
		}

		/// <summary>
		/// An unknown alias gives null, which GetValueFromObjectByID turns into "", so the span
		/// ends up hidden.
		/// </summary>
		private object GetDocumentDataObjectByAlias(string alias)
		{
			object value;
			_documentData.TryGetValue(alias, out value);
			return value;
		}

		/// <summary>
		/// Cells carry the header id as their class, so the class rule from SetStyleDisplayNone
		/// hides the whole column. The iterator column shows a 1-based row number, counted over all
		/// rows.
		/// </summary>
		private void InsertTableInvoicesRowsToTemplate()
		{
			var table = _htmlTemplate.DocumentNode.SelectSingleNode(TemplateMarkups.DocTableInvoiceNodeSelector);

			var iterator = 1;
			foreach (var tableRow in _tableData)
			{
				var cellsStringBuilder = new StringBuilder();
				cellsStringBuilder.AppendLine("<tr>");
                // Only header cells whose id contains "Invoices" become columns, in header order.
                foreach (var cell in _tableHeaderCells.Where(tablePos => tablePos.Key.Contains("Invoices")))
                {
					if (ShowOnDocument(cell.Key))
					{
						var columnName = cell.Key.Replace("th_", "");
						if (columnName == TemplateMarkups.InvoiceIterator)
						{
							cellsStringBuilder.AppendLine("<td class=\"" + columnName + "\">" + iterator.ToString() + "</td>");							
						}
						else
						{
							cellsStringBuilder.AppendLine("<td class=\"" + cell.Key + "\">" + GetValueFromObjectByID(tableRow, columnName) + "</td>");
						}
					}
					else
					{
						SetStyleDisplayNone(cell.Key);
					}
				}
				iterator++;
				cellsStringBuilder.AppendLine("</tr>");
				var row = HtmlNode.CreateNode(cellsStringBuilder.ToString());
				table.AppendChild(row);
			}
		}

		/// <summary>
		/// Uses every collected header cell except the summary ones, in header order, so the row
		/// cells line up with the header cells.
		/// </summary>
		private void InsertTablePosRowsToTemplate()
		{
			var table = _htmlTemplate.DocumentNode.SelectSingleNode(TemplateMarkups.DocTablePosNodeSelector);

			var iterator = 1;
			foreach (var tableRow in _tableData)
			{
				var cellsStringBuilder = new StringBuilder();
				cellsStringBuilder.AppendLine("<tr>");
				foreach (var cell in _tableHeaderCells.Where(tablePos => !tablePos.Key.Contains("Summary")))
				{
					if (ShowOnDocument(cell.Key))
					{
						var columnName = cell.Key.Replace("th_", "");

						if (columnName == TemplateMarkups.Iterator)
						{
							cellsStringBuilder.AppendLine("<td class=\"" + columnName + "\">" + iterator.ToString() + "</td>");
						}
						else
						{
							cellsStringBuilder.AppendLine("<td class=\"" + cell.Key + "\">" + GetValueFromObjectByID(tableRow, columnName) + "</td>");
						}
					}
					else
					{
						SetStyleDisplayNone(cell.Key);
					}
				}
				iterator++;
				cellsStringBuilder.AppendLine("</tr>");
				table.AppendChild(HtmlNode.CreateNode(cellsStringBuilder.ToString()));
			}
		}

		/// <summary>
		/// Writes one totals row from SumaCalkowita, then one row per VAT rate from
		/// PodsumowaniePoStawkach. Per-rate rows do not check ShowOnDocument, because the class
		/// rules written by the totals loop already hide those columns.
		/// </summary>
		private void InsertSummaryToTemplate()
		{
			var table = _htmlTemplate.DocumentNode.SelectSingleNode(TemplateMarkups.DocSummaryTableNodeSelector);

			var rowStringBuilder = new StringBuilder();
			rowStringBuilder.AppendLine("<tr>");
			var summaryTableHeaders = _tableHeaderCells.Where(tableSummary => tableSummary.Key.Contains("Summary")).ToList();
			foreach (var header in summaryTableHeaders)
			{
				if (ShowOnDocument(header.Key))
				{
                    string columnName = header.Key.Replace("th_", "");
			        
                    string value= GetValueFromObjectByID(_tableSummary.SumaCalkowita, TranslateSummaryName(columnName));
					rowStringBuilder.AppendLine("<td class=\"" + header.Key + "\">" + value + "</td>");
				}
				else
				{
					SetStyleDisplayNone(header.Key);
				}
			}
			rowStringBuilder.AppendLine("</tr>");
			table.AppendChild(HtmlNode.CreateNode(rowStringBuilder.ToString()));

			// Many rate row
			foreach (Tuple<string, ClPodsumowaniePozycja> position in _tableSummary.PodsumowaniePoStawkach)
			{
				rowStringBuilder.Clear();
				rowStringBuilder.AppendLine("<tr>");

				foreach (var header in summaryTableHeaders)
				{
                    string columnName = header.Key.Replace("th_", "");
                    // For a rate whose label contains "Dostawa", the description cell shows the
                    // encoded label itself instead of a looked-up member.
                    if (columnName == "SummaryDescription" && position.Item1.Contains("Dostawa"))
                    {
                        rowStringBuilder.AppendLine("<td class=\"" + header.Key + "\">" + WebUtility.HtmlEncode(position.Item1) + "</td>");
                        continue;
                    }

				    // The column name is translated first, for example SummaryIlosc becomes Ilosc.
				    string value = GetValueFromObjectByID(position.Item2, TranslateSummaryName(columnName));

                    rowStringBuilder.AppendLine("<td class=\"" + header.Key + "\">" + value + "</td>");
				}
				rowStringBuilder.AppendLine("</tr>");
				table.AppendChild(HtmlNode.CreateNode(rowStringBuilder.ToString()));
			}
		}

		/// <summary>
		/// The template must contain an element with id DocumentAnnotations. Each text is encoded
		/// and followed by &lt;br&gt;, and newlines are then turned into &lt;br&gt; as well, since
		/// encoding keeps them. For example, "a\r\nb" becomes "a&lt;br&gt;b&lt;br&gt;" where
		/// Environment.NewLine is "\r\n".
		/// </summary>
		private void InsertDocumentAnnotation()
		{
			if (_annotations == null) return;

			var annotationNode = _htmlTemplate.GetElementbyId("DocumentAnnotations");

			var annotationConfig = _templateConfig.Where(x => x.Id == annotationNode.Id).FirstOrDefault();
			if (annotationConfig != null && annotationConfig.ShowOnDocument)
			{
				var annotations = _annotations.ToList();
				var annotationValue = "";
				annotations.ForEach(a => { annotationValue += WebUtility.HtmlEncode(a.Tekst) + "<br>"; });
				annotationValue = annotationValue.Replace(Environment.NewLine, "<br>");
				annotationNode.InnerHtml = annotationValue;
			}
		}

		/// <summary>
		/// Handles only alias-less ids named AuthorizedPersonSignature. The span receives the
		/// Description of the matching config entry.
		/// </summary>
		private void InsertStaticsElements()
		{
			// Insert static elements
			var otherIds = _htmlTemplateIds
				.Where(id => String.IsNullOrEmpty(id.Key))
				.Where(id => id.Value == "AuthorizedPersonSignature")
				.Select(i => i.Value).ToList();
			foreach (var otherId in otherIds)
			{
				if (ShowOnDocument(otherId))
				{
					_htmlTemplate.DocumentNode.SelectSingleNode("//span[@id='" + otherId + "']").InnerHtml = _templateConfig
						.Where(cfg => cfg.Id == otherId).FirstOrDefault().Description;
				}
				else
				{
					SetStyleDisplayNone(otherId);
				}
			}
		}

		/// <summary>
		/// Needs an element with id RelatedDocuments. Spaces are removed from each number, which is
		/// then encoded and followed by ", ". TrimEnd strips the trailing separator, so ["WZ 1","WZ
		/// 2"] gives "Dokumenty WZ : WZ1, WZ2", and an empty list gives "Dokumenty WZ :".
		/// </summary>
		private void InsertDocumentRelatedNumbers()
		{
			if (_relatedDocumentNumbers == null) return;

			var wzNode = _htmlTemplate.GetElementbyId("RelatedDocuments");

			var wzConfig = _templateConfig.Where(x => x.Id == wzNode.Id).FirstOrDefault();
			if (wzConfig != null && wzConfig.ShowOnDocument)
			{
				var relatedDocs = "Dokumenty WZ : ";
				_relatedDocumentNumbers.ToList().ForEach(wzNr => { relatedDocs += WebUtility.HtmlEncode(wzNr.Replace(" ", "")) + ", "; });
				relatedDocs = relatedDocs.TrimEnd(',', ' ');
				wzNode.InnerHtml = relatedDocs;
			}

		}

		/// <summary>
		/// Walks a member path segment by segment. For "A", separator, "B", it reads property A (or
		/// field A if there is no such property) and recurses on its value with "B". A null object,
		/// an empty name or an unknown member gives "". A last segment ending in the Method marker
		/// calls a method instead.
		/// </summary>
		private string GetValueFromObjectByID(object obj, string name)
		{
			string value = "";
			if (obj != null && !string.IsNullOrEmpty(name))
			{
				Type objType = obj.GetType();

				var splitName = name.Split(
					new string[] { TemplateMarkups.PropertySeparator },
					StringSplitOptions.None);

				if (splitName.Count() > 1)
				{
					var propA = objType.GetProperty(splitName.First());
					var fieldA = objType.GetField(splitName.First());

					if (propA != null) // Property
					{
						// Rejoins the remaining segments, so a deeper path keeps shrinking by one
						// segment per call.
						value = GetValueFromObjectByID(propA.GetValue(obj, null), string.Join(TemplateMarkups.PropertySeparator, splitName, 1, splitName.Count() - 1));
					}
					else if (fieldA != null)
					{
						value = GetValueFromObjectByID(fieldA.GetValue(obj), string.Join(TemplateMarkups.PropertySeparator, splitName, 1, splitName.Count() - 1));
					}
				}
				else // To jest ostatni element oznaczony jako name: A.B.C; czyli użyj value w przeciwnym razie sprawdź inne elementy
				{
					if (name.EndsWith(TemplateMarkups.Method))
					{
						value = GetValueFromMethod(name.Replace(TemplateMarkups.Method, ""), obj);
					}
					else
					{
						PropertyInfo prop = objType.GetProperty(name);
						FieldInfo field = objType.GetField(name);

						if (prop != null) // Property
						{
							value = GetValueFromProperty(prop, obj);
						}
						else if (field != null) // Field
						{
							value = GetValueFromField(field, obj);
						}
					}
				}
			}

			return value;
		}


		/// <summary>
		/// Dispatch goes by exact type name, so a nullable decimal ("Nullable`1") takes the generic
		/// branch. A decimal prints with two decimals and a dot, so 1234.5 gives "1234.50". A
		/// DateTime prints as yyyy-MM-dd. Other values are HTML-encoded.
		/// </summary>
		private string GetValueFromProperty(PropertyInfo prop, object obj)
		{
			if (prop.PropertyType.Name == "Decimal")
			{
				var value = (decimal)prop.GetValue(obj, null);
				if (prop.GetValue(obj, null) == null)
				{
					return "";
				}
				else
				{
					return value.ToString("F", CultureInfo.InvariantCulture);
				}

			}
			else if (prop.PropertyType.Name == "DateTime")
			{
				var value = (DateTime)prop.GetValue(obj, null);
				if (prop.GetValue(obj, null) == null)
				{
					return "";
				}
				else
				{
					return value.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
				}

			}
			else
			{
				if (prop.GetValue(obj, null) == null)
				{
					return "";
				}
				else
				{
					return WebUtility.HtmlEncode(prop.GetValue(obj, null).ToString());
				}
			}
		}

		/// <summary>
		/// Same formatting rules as GetValueFromProperty, applied to fields.
		/// </summary>
		private string GetValueFromField(FieldInfo field, object obj)
		{
			if (field.FieldType.Name == "Decimal")
			{
				var value = (decimal)field.GetValue(obj);
				if (field.GetValue(obj) == null)
				{
					return "";
				}
				else
				{
					return value.ToString("F", CultureInfo.InvariantCulture);
				}

			}
			else if (field.FieldType.Name == "DateTime")
			{
				var value = (DateTime)field.GetValue(obj);
				if (field.GetValue(obj) == null)
				{
					return "";
				}
				else
				{
					return value.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
				}

			}
			else
			{
				if (field.GetValue(obj) == null)
				{
					return "";
				}
				else
				{
					return WebUtility.HtmlEncode(field.GetValue(obj).ToString());
				}
			}
		}

		/// <summary>
		/// Looks the method up by name among public methods and invokes it without arguments. A
		/// missing method or a null result gives "". CRLF becomes &lt;br&gt; after encoding, so the
		/// breaks stay real tags.
		/// </summary>
		private string GetValueFromMethod(string methodName, object obj)
		{
			var methodInfo = obj.GetType().GetMethod(methodName);
			var value = methodInfo?.Invoke(obj, null);

			if (value == null)
			{
				return "";
			}
			else
			{
				return WebUtility.HtmlEncode(value.ToString()).Replace("\r\n", "<br>");
			}
		}

		/// <summary>
		/// For example, "SummaryOznaczenieVat" gives "OznaczenieVat", and an unmapped name comes
		/// back unchanged.
		/// </summary>
		public string TranslateSummaryName(string name)
		{
			string value = "";
			if (_summaryNames.TryGetValue(name, out value)) return value;

			return name;
		}


		/// <summary>
		/// Excluded ids are hidden first. Otherwise the config entry must match the id with dots
		/// escaped as "\.". A missing entry means hidden, and more than one match makes
		/// SingleOrDefault throw.
		/// </summary>
		private bool ShowOnDocument(string id)
		{
			if (_excludedFields != null && _excludedFields.Contains(id)) return false;

			var configId = _templateConfig.Where(x => x.Id == id.Replace(".", "\\.")).SingleOrDefault();
			return configId != null && configId.ShowOnDocument;
		}

		/// <summary>
		/// The template must hold at most one style element, because SingleOrDefault throws on
		/// more. Replacing the whole content with itself plus the new rule amounts to appending it
		/// on a new line.
		/// </summary>
		private void SetStyles(string style)
		{
			var e = _htmlTemplate.DocumentNode.Descendants("style").SingleOrDefault();
			e.InnerHtml = e.InnerHtml.Replace(e.InnerHtml, e.InnerHtml + Environment.NewLine + style);
		}

		private void SetStyleDisplayNone(string id)
		{
			// A hidden field gets two rules: one by id for the header cell or span, and one by
			// class for the body cells. The body cells carry the header id as their class, so both
			// rules are needed to hide a whole column. A dot in the id is escaped, as in the config,
			// so that the rule does not read it as a class.
			string style_id = String.Format("\t\t{0}{1} {{display: none;}}", "#", id.Replace(".", "\\."));
			string style_class = String.Format("\t\t{0}{1} {{display: none;}}", ".", id.Replace(".", "\\."));

			// Checking only the id rule is enough, because both rules are always added together.
			if (!_display_none_styles.Contains(style_id))
			{
				_display_none_styles.Add(style_id);
				_display_none_styles.Add(style_class);

				SetStyles(style_id);
				SetStyles(style_class);
			}
		}
	}
}
