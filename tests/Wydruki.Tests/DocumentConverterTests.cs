/*
 * Checks that HtmlToPdfAsByteArray returns gzip-compressed bytes that unpack to a PDF whose page
 * count grows with the text: one page for a heading and one paragraph, two for 120 paragraphs.
 */
using PdfSharp.Pdf.IO;
using Prints;
using System.IO;
using System.Linq;
using Xunit;

namespace Wydruki.Tests
{
    public class DocumentConverterTests
    {
        [Theory]
        [InlineData(1, 1)]
        [InlineData(120, 2)]
        public void HtmlToPdfAsByteArray_GivesGzippedPdfWithAPagePerPageOfText(int akapity, int strony)
        {
            var html = "<html><body><h1>Zażółć gęślą jaźń</h1>"
                + string.Concat(Enumerable.Range(1, akapity).Select(i => "<p>Akapit " + i + "</p>")) + "</body></html>";

            var pdf = Magazyn.Gunzip(DocumentConverter.HtmlToPdfAsByteArray(html));

            Assert.Equal("%PDF", Magazyn.Naglowek(pdf));
            Assert.Equal(strony, PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import).PageCount);
        }
    }
}
