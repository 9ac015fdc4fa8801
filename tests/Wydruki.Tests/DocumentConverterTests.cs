using PdfSharp.Pdf.IO;
using Prints;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace Wydruki.Tests
{
    public class DocumentConverterTests
    {
        private static byte[] Gunzip(byte[] dane)
        {
            using (var gzip = new GZipStream(new MemoryStream(dane), CompressionMode.Decompress))
            using (var wynik = new MemoryStream())
            {
                gzip.CopyTo(wynik);
                return wynik.ToArray();
            }
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(120, 2)]
        public void HtmlToPdfAsByteArray_GivesGzippedPdfWithAPagePerPageOfText(int akapity, int strony)
        {
            var html = "<html><body><h1>Zażółć gęślą jaźń</h1>"
                + string.Concat(Enumerable.Range(1, akapity).Select(i => "<p>Akapit " + i + "</p>")) + "</body></html>";

            var pdf = Gunzip(DocumentConverter.HtmlToPdfAsByteArray(html));

            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            Assert.Equal(strony, PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import).PageCount);
        }
    }
}
