/*
 * Turns HTML into a paginated A4 portrait PDF with a "Strona n z N" footer on every page and
 * returns it GZip-compressed. The file also holds private helpers that compress and decompress
 * byte arrays, strings and streams. HtmlToPdfAsByteArray is the only public method. It renders
 * through HtmlRenderer's PdfGenerator, stamps each page, saves the result to memory and passes the
 * bytes through Compress, so callers receive a gzip stream rather than raw PDF bytes.
 */
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Dto.Prints;
using SelroTro.Ogolne.Dto.Prints.Documents;
using SelroTro.Ogolne.Prints.Podsumowanie;
using System;
using System.Collections.Generic;

namespace Prints
{
    public class DocumentConverter
    {
        public static byte[] HtmlToPdfAsByteArray(string html)
        {
            var config = new TheArtOfDev.HtmlRenderer.PdfSharp.PdfGenerateConfig
            {
                PageSize = PdfSharp.PageSize.A4,
                PageOrientation = PdfSharp.PageOrientation.Portrait,
                MarginLeft = 5,
                MarginRight = 5,
                MarginTop = 15,
                MarginBottom = 25
            };

            PdfSharp.Pdf.PdfDocument document = TheArtOfDev.HtmlRenderer.PdfSharp.PdfGenerator.GeneratePdf(html, config);

            // Stopka z numerem strony
            var font = new PdfSharp.Drawing.XFont("Verdana", 8);
            var brush = PdfSharp.Drawing.XBrushes.Black;
            // The page counter starts at 1, so the first page reads "Strona 1 z N", where N is
            // document.PageCount.
            int n = 1;

            foreach (PdfSharp.Pdf.PdfPage page in document.Pages)
            {
                // The band is one font height tall and spans the full page width, with its top two
                // font heights above the bottom edge. For example, on a page 842 high with a font
                // height of 10, the text is centred between y 822 and 832.
                var rect = new PdfSharp.Drawing.XRect(0, (page.Height - font.Height * 2), page.Width, font.Height);
                // Draws on top of the content already generated; the using block disposes the
                // graphics before the next page is opened.
                using (PdfSharp.Drawing.XGraphics gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page))
                {
                    gfx.DrawString("Strona " + n + " z " + document.PageCount, font, brush, rect, PdfSharp.Drawing.XStringFormats.Center);
                }

                n++;
            }

            var fileStream = new System.IO.MemoryStream();
            // The argument false leaves the MemoryStream open, so ToArray can read it on the next
            // line.
            document.Save(fileStream, false);

            // The returned bytes are gzip-compressed, so a caller must decompress them before
            // treating them as a PDF.
            return Compress(fileStream.ToArray());
        }



        public enum Format
        {
            PDF = 0,
            HTML = 1
        }

        private static byte[] Compress(byte[] data)
        {
            using (var compressedStream = new System.IO.MemoryStream())
            {
                // The GZipStream must be disposed, which happens when this inner using ends,
                // before compressedStream.ToArray runs. Disposing writes the final compressed
                // block and the gzip footer, so reading earlier would give a truncated archive.
                using (var originalFileStream = new System.IO.MemoryStream(data))
                using (var compressor = new System.IO.Compression.GZipStream(compressedStream,
                        System.IO.Compression.CompressionMode.Compress))
                {
                    originalFileStream.CopyTo(compressor);
                }

                return compressedStream.ToArray();
            }
        }

        private static byte[] CompressString(string s, System.Text.Encoding encoding)
        {
            return Compress(encoding.GetBytes(s));
        }

        private static string CompressStringToBase64(string s, System.Text.Encoding encoding)
        {
            // Encodes, gzips and then Base64-encodes, which turns binary output into plain text.
            return Convert.ToBase64String(CompressString(s, encoding));
        }

        private static byte[] Decompress(System.IO.Stream source)
        {
            byte[] data;
            using (var decompressor = new System.IO.Compression.GZipStream(source,
                    System.IO.Compression.CompressionMode.Decompress))
            using (System.IO.MemoryStream destination = new System.IO.MemoryStream())
            {
                // Reads the whole decompressed content into memory. Disposing the GZipStream,
                // created without leaveOpen, also closes source.
                decompressor.CopyTo(destination);
                data = destination.ToArray();
            }
            return data;
        }

        private static byte[] Decompress(byte[] data)
        {
            // Wraps the array in a stream so the stream overload does the work.
            using (var compressedStream = new System.IO.MemoryStream(data))
            {
                return Decompress(compressedStream);
            }

        }

        private static string DecompressString(System.IO.Stream source, System.Text.Encoding encoding)
        {
            return encoding.GetString(Decompress(source));
        }
    }
}
