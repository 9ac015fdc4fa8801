/*
 * Reads stored printouts through SVPrints and maps them onto the Prints.DTO Document and
 * DocumentHeader types. A single document carries its HTML gzip-compressed and Base64-encoded,
 * while header lists carry no text at all. Both lookups return null when the service returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB.Prints;
using Prints.DTO;


namespace Prints
{
    public class DocumentReader
    {
        SelroTro.MotoDB.Prints.Interfaces.ISVPrints _svWydruki;
        public DocumentReader()
        {
            _svWydruki = new SVPrints();
        }

        public Document GetDocumentByID(int contractorID, int id)
        {
            // The lookup takes the contractor together with the record id.
            var document = _svWydruki.GetByID(contractorID, id);
            if (document != null)
            {
                // Html receives DocumentText after Compress, so a consumer must Base64-decode and
                // gunzip it to get the markup back.
                return new Document
                {
                    ContractorId = document.ContractorID,
                    CreatedDate = document.CreatedDate,
                    DocumentId = document.DocumentID,
                    DocumentName = document.DocumentName,
                    Id = document.Id,
                    DocumentType = document.DocumentType,
                    Html = Compress(document.DocumentText)
                };

            }
            return null;
        }

        public List<DocumentHeader> GetDocumentsHeaders(int contractorID, string type, int month, int year)
        {
            var documentsHeaders = _svWydruki.GetDocumentsHeaders(contractorID, type, month, year);

            if (documentsHeaders != null)
            {
                // Maps each row field by field; no document text is carried over.
                return
                    documentsHeaders.Select(w => new DocumentHeader
                    {
                        ContractorId = w.ContractorID,
                        CreatedDate = w.CreatedDate,
                        DocumentId = w.DocumentID,
                        DocumentName = w.DocumentName,
                        Id = w.Id,
                        DocumentType = w.DocumentType
                    }).ToList();
            }
            return null;

        }

        /// <summary>
        /// Encodes s as UTF-8, gzips the bytes and returns Base64 text. A null s throws
        /// ArgumentNullException from GetBytes.
        /// </summary>
        public string Compress(string s)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(s);

            using (var msi = new System.IO.MemoryStream())
            {
                using (var msw = new System.IO.MemoryStream(bytes))
                using (var gs = new System.IO.Compression.GZipStream(msi, System.IO.Compression.CompressionMode.Compress))
                {
                    msw.CopyTo(gs);
                }
                return Convert.ToBase64String(msi.ToArray());
            }
        }
    }
}
