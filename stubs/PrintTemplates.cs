// Stand-in for the maker's template library (DalraRo.PrintTemplates): the template config entry and
// the markups that the print templates are written with.
using DalraRo.PrintTemplates.Models;
using Newtonsoft.Json;
using SelroTro.Ogolne.Dto.Prints;
using System;
using System.Collections.Generic;

namespace DalraRo.PrintTemplates.Models
{
    /// <summary>
    /// One element of a template: its id, section, whether it is printed and its text.
    /// </summary>
    public class TemplateConfig
    {
        public string Id { get; set; }
        public string Section { get; set; }
        public bool ShowOnDocument { get; set; }
        public string Description { get; set; }
    }
}

namespace DalraRo.PrintTemplates.Logic.Helpers
{
    public static class PrintTemplateHelper
    {
        /// <summary>
        /// The config is a JSON array of TemplateConfig.
        /// </summary>
        public static List<TemplateConfig> DeserializeConfig(string config)
        {
            return JsonConvert.DeserializeObject<List<TemplateConfig>>(config);
        }
    }

    /// <summary>
    /// Ids and separators of the templates: a span id is "alias-Property", a nested property is
    /// joined by "__", a method ends in "_meth"; a table column is "th_" and its property.
    /// </summary>
    public static class TemplateMarkups
    {
        public const char ObjectSeparator = '-';
        public const string PropertySeparator = "__";
        public const string Method = "_meth";
        public const string Iterator = "Lp";
        public const string InvoiceIterator = "InvoicesLp";
        public const string MainTablePosId = "tablePos";
        public const string SummaryTableId = "tableSummary";
        public const string InvoicesTableId = "tableInvoices";
        public const string DocTablePosNodeSelector = "//table[@id='" + MainTablePosId + "']/tbody";
        public const string DocSummaryTableNodeSelector = "//table[@id='" + SummaryTableId + "']/tbody";
        public const string DocTableInvoiceNodeSelector = "//table[@id='" + InvoicesTableId + "']/tbody";
        public const string SectionLabelPrefix = "label_";

        public static string GetImageStyle(string id)
        {
            return id == "img_logo_barcode" ? "width: 300px; height: 60px;" : "max-width: 200px; max-height: 100px;";
        }

        /// <summary>
        /// A data URI of the settings' image for the img id, "" when there is none. The three texts
        /// are the maker's other image sources; every caller passes "" and none is read here.
        /// </summary>
        public static string GetImageSrc(string id, PrintsSettingsDTO settings, string logoUrl, string logoKrdUrl, string barCodeUrl)
        {
            byte[] obraz = id == "img_logo" ? settings.logo
                : id == "img_logo_krd" ? settings.logoKrd
                : id == "img_logo_barcode" ? settings.logoBarCode
                : id == "img_QRKsef" ? settings.logoQRKsef
                : null;
            return obraz == null ? "" : "data:image/png;base64," + Convert.ToBase64String(obraz);
        }
    }
}
