// Stand-in for the HTML renderer TheArtOfDev.HtmlRenderer (HtmlRenderer.PdfSharp), which no registry
// serves here. It renders nothing but text: one line per block, table row or <br>, a row's cells side
// by side, wrapped to the page width within the margins, new pages as needed. <style> and <script>
// text and elements hidden by display: none (inline, or a #id / .class rule of the document's
// <style>, a dot in the name escaped) are left out; images are not drawn. Fonts come from DejaVu
// (fonts-dejavu-core).
using HtmlAgilityPack;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TheArtOfDev.HtmlRenderer.Core;
using TheArtOfDev.HtmlRenderer.Core.Entities;

namespace TheArtOfDev.HtmlRenderer.Core
{
    public class CssData
    {
    }
}

namespace TheArtOfDev.HtmlRenderer.Core.Entities
{
    public class HtmlStylesheetLoadEventArgs : EventArgs
    {
    }

    public class HtmlImageLoadEventArgs : EventArgs
    {
    }
}

namespace TheArtOfDev.HtmlRenderer.PdfSharp
{
    /// <summary>
    /// Page size, orientation and margins in points.
    /// </summary>
    public class PdfGenerateConfig
    {
        public PageSize PageSize { get; set; }
        public PageOrientation PageOrientation { get; set; }
        public int MarginLeft { get; set; }
        public int MarginRight { get; set; }
        public int MarginTop { get; set; }
        public int MarginBottom { get; set; }
    }

    public static class PdfGenerator
    {
        private static readonly HashSet<string> Bloki = new HashSet<string>
        {
            "html", "body", "div", "p", "h1", "h2", "h3", "h4", "h5", "h6", "table", "thead", "tbody", "ul", "ol", "li"
        };
        private static readonly HashSet<string> Pominiete = new HashSet<string> { "head", "style", "script", "title" };
        private static readonly Regex DisplayNone = new Regex(@"display\s*:\s*none", RegexOptions.IgnoreCase);
        private static readonly Regex RegulaCss = new Regex(@"(?<![^\s{};])([#.](?:\\\.|[^\s{},.\\])+)\s*\{([^}]*)\}");

        static PdfGenerator()
        {
            GlobalFontSettings.FontResolver = new DejaVuFontResolver();
        }

        public static PdfDocument GeneratePdf(string html, PageSize pageSize, int margin = 20, CssData cssData = null,
            EventHandler<HtmlStylesheetLoadEventArgs> stylesheetLoad = null, EventHandler<HtmlImageLoadEventArgs> imageLoad = null)
        {
            var config = new PdfGenerateConfig { PageSize = pageSize, MarginLeft = margin, MarginRight = margin, MarginTop = margin, MarginBottom = margin };
            return GeneratePdf(html, config, cssData, stylesheetLoad, imageLoad);
        }

        /// <summary>
        /// cssData, stylesheetLoad and imageLoad are never used in this stub, unlike HtmlRenderer,
        /// which applies the given CSS and raises the two events to load stylesheets and images.
        /// </summary>
        public static PdfDocument GeneratePdf(string html, PdfGenerateConfig config, CssData cssData = null,
            EventHandler<HtmlStylesheetLoadEventArgs> stylesheetLoad = null, EventHandler<HtmlImageLoadEventArgs> imageLoad = null)
        {
            var dokument = new HtmlDocument();
            dokument.LoadHtml(html);
            var ukryte = new HashSet<string>();
            foreach (var styl in dokument.DocumentNode.Descendants("style"))
            {
                foreach (Match regula in RegulaCss.Matches(styl.InnerText))
                {
                    if (DisplayNone.IsMatch(regula.Groups[2].Value))
                    {
                        ukryte.Add(regula.Groups[1].Value.Replace("\\.", "."));
                    }
                }
            }
            var linie = new List<string>();
            var linia = new StringBuilder();
            Zbierz(dokument.DocumentNode, ukryte, linie, linia);
            Zamknij(linie, linia);
            return Rysuj(linie, config);
        }

        /// <summary>
        /// Gathers the visible text of the node's children into lines.
        /// </summary>
        private static void Zbierz(HtmlNode wezel, HashSet<string> ukryte, List<string> linie, StringBuilder linia)
        {
            foreach (var dziecko in wezel.ChildNodes)
            {
                if (dziecko.NodeType == HtmlNodeType.Text)
                {
                    linia.Append(HtmlEntity.DeEntitize(dziecko.InnerText));
                }
                else if (dziecko.NodeType == HtmlNodeType.Element && !Pominiete.Contains(dziecko.Name) && !Ukryty(dziecko, ukryte))
                {
                    if (dziecko.Name == "br")
                    {
                        Zamknij(linie, linia);
                    }
                    else if (dziecko.Name == "tr")
                    {
                        Zamknij(linie, linia);
                        var komorki = dziecko.ChildNodes
                            .Where(k => (k.Name == "td" || k.Name == "th") && !Ukryty(k, ukryte))
                            .Select(k =>
                            {
                                var tekst = new List<string>();
                                var czesc = new StringBuilder();
                                Zbierz(k, ukryte, tekst, czesc);
                                Zamknij(tekst, czesc);
                                return string.Join(" ", tekst);
                            });
                        linia.Append(string.Join("   ", komorki));
                        Zamknij(linie, linia);
                    }
                    else if (Bloki.Contains(dziecko.Name))
                    {
                        Zamknij(linie, linia);
                        Zbierz(dziecko, ukryte, linie, linia);
                        Zamknij(linie, linia);
                    }
                    else
                    {
                        Zbierz(dziecko, ukryte, linie, linia);
                    }
                }
            }
        }

        private static bool Ukryty(HtmlNode wezel, HashSet<string> ukryte)
        {
            return DisplayNone.IsMatch(wezel.GetAttributeValue("style", ""))
                || ukryte.Contains("#" + wezel.Id)
                || wezel.GetClasses().Any(klasa => ukryte.Contains("." + klasa));
        }

        private static void Zamknij(List<string> linie, StringBuilder linia)
        {
            var tekst = Regex.Replace(linia.ToString(), @"\s+", " ").Trim();
            if (tekst.Length > 0)
            {
                linie.Add(tekst);
            }
            linia.Clear();
        }

        private static PdfDocument Rysuj(List<string> linie, PdfGenerateConfig config)
        {
            var pdf = new PdfDocument();
            // Every piece of text gets this one 9-point regular face, whatever the tags or CSS
            // say, unlike HtmlRenderer, which sizes and styles text from CSS (larger headings,
            // bold and so on).
            var font = new XFont("DejaVu Sans", 9);
            double wysokosc = font.GetHeight();
            PdfPage strona = null;
            XGraphics gfx = null;
            double y = 0;
            Action nowaStrona = () =>
            {
                gfx?.Dispose();
                strona = pdf.AddPage();
                strona.Size = config.PageSize;
                strona.Orientation = config.PageOrientation;
                gfx = XGraphics.FromPdfPage(strona);
                y = config.MarginTop;
            };
            nowaStrona();
            double szerokosc = strona.Width.Point - config.MarginLeft - config.MarginRight;
            foreach (var wiersz in linie.SelectMany(l => Zawin(gfx, font, l, szerokosc)).ToList())
            {
                if (y + wysokosc > strona.Height.Point - config.MarginBottom)
                {
                    nowaStrona();
                }
                gfx.DrawString(wiersz, font, XBrushes.Black, config.MarginLeft, y, XStringFormats.TopLeft);
                y += wysokosc;
            }
            gfx.Dispose();
            return pdf;
        }

        private static IEnumerable<string> Zawin(XGraphics gfx, XFont font, string linia, double szerokosc)
        {
            var wiersz = "";
            foreach (var slowo in linia.Split(' '))
            {
                var proba = wiersz.Length == 0 ? slowo : wiersz + " " + slowo;
                if (wiersz.Length > 0 && gfx.MeasureString(proba, font).Width > szerokosc)
                {
                    yield return wiersz;
                    proba = slowo;
                }
                wiersz = proba;
            }
            yield return wiersz;
        }
    }

    /// <summary>
    /// Answers every font family with DejaVu Sans (bold: DejaVu Sans Bold).
    /// </summary>
    internal class DejaVuFontResolver : IFontResolver
    {
        private const string Folder = "/usr/share/fonts/truetype/dejavu/";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? "DejaVuSans-Bold" : "DejaVuSans");
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Folder + faceName + ".ttf");
        }
    }
}
