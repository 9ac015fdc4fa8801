/*
 * Picks a document factory from the first character of the document type ('F', '}', 'W' or '6')
 * and runs that factory's data, template and preparation steps once, inside the constructor.
 * Afterwards it passes output calls for HTML, PDF, files and database records on to the same
 * factory. An exception thrown during preparation is logged and recorded in Error, not thrown, so
 * callers should check Error before using the output.
 */
using Wydruki.DocumentFactories;

namespace Prints
{
    public class DocumentAbstractFactory
    {
        IDocumentFactory _documentFactory;
        SelroTro.MotoDB.Prints.Interfaces.ISVPrints _svWydruki;
        /// <summary>
        /// Set to true only when CreateDocument catches an exception. It stays false when
        /// preparation succeeds and when no document type matched.
        /// </summary>
        public bool Error { get; private set; } //informacja o wyjściu poza Try - Catch

        /// <summary>
        /// documentType must not be empty, because its first character is read. Any other first
        /// character leaves no factory chosen, and the null checks in the Save and Update methods
        /// then make them do nothing. rodzajWydruku reaches only the 'W' and '6' factories, and
        /// toShowInRealTime only the 'W' one. temlpateConfig goes to CreateDocument for every type.
        /// </summary>
        public DocumentAbstractFactory(int documentId, string documentType, string temlpateConfig = "", string rodzajWydruku = "R", bool toShowInRealTime = false) {
            if(documentType[0] == 'F') {
                this._documentFactory = new DocumentSpFactory(documentId);
                this._svWydruki = new SelroTro.MotoDB.Prints.SVPrints();
                this.CreateDocument(temlpateConfig);
            }
            else if(documentType[0] == '}') {
                this._documentFactory = new BonusInvoicesFactory(documentId);
                this._svWydruki = new SelroTro.MotoDB.Prints.SVPrints();
                this.CreateDocument(temlpateConfig);
            }
            else if(documentType[0] == 'W') {
                this._documentFactory = new DocumentWzFactory(documentId, rodzajWydruku, toShowInRealTime);
                this._svWydruki = new SelroTro.MotoDB.Prints.SVPrints();
                this.CreateDocument(temlpateConfig);
            }
            else if (documentType[0] == '6') {
                this._documentFactory = new DocumentProformaFactory(documentId, rodzajWydruku);
                this._svWydruki = new SelroTro.MotoDB.Prints.SVPrints();
                this.CreateDocument(temlpateConfig);
            }
        }


        /// <summary>
        /// Same dispatch as the other constructor, but only the 'F' branch uses the passed-in
        /// services. The other branches create their own SVPrints and ignore the injected ones, and
        /// the 'W' factory always gets false for real-time display. No template config is passed,
        /// so CreateDocument uses its empty default.
        /// </summary>
        public DocumentAbstractFactory(int documentId, string documentType, SelroTro.MotoDB.Prints.Interfaces.ISVPrintDocuments svWydrukiDokument, SelroTro.MotoDB.Prints.Interfaces.ISVPrints svWydruki, SelroTro.MotoDB.Prints.Interfaces.ISVPrintTemplates sVWydrukiSzablony, SelroTro.MotoDB.Prints.Interfaces.ISVPrintSettings sVWydrukiUstawienia, string rodzajWydruku = "R") {
            if (documentType[0] == 'F') {
                this._documentFactory = new DocumentSpFactory(documentId, documentType[0], svWydrukiDokument, sVWydrukiSzablony, sVWydrukiUstawienia);
                this._svWydruki = svWydruki;
                this.CreateDocument();
            }
            else if(documentType[0] == '}') {
                this._documentFactory = new BonusInvoicesFactory(documentId);
                this._svWydruki = new SelroTro.MotoDB.Prints.SVPrints();
                this.CreateDocument();
            }
            else if(documentType[0] == 'W') {
                this._documentFactory = new DocumentWzFactory(documentId, rodzajWydruku, false);
                this._svWydruki = new SelroTro.MotoDB.Prints.SVPrints();
                this.CreateDocument();
            }
            else if (documentType[0] == '6') {
                this._documentFactory = new DocumentProformaFactory(documentId, rodzajWydruku);
                this._svWydruki = new SelroTro.MotoDB.Prints.SVPrints();
                this.CreateDocument();
            }
        }

        /// <summary>
        /// The three factory steps run in this order. An exception from any step skips the steps
        /// after it, sets Error and is logged through SVLog.ZapiszBlad under the name
        /// "CreateDocumentPDF"; it is not rethrown.
        /// </summary>
        private void CreateDocument(string templateConfig = "") {
            try {
                this._documentFactory.SetData();
                this._documentFactory.SetTemplate(templateConfig);
                this._documentFactory.PrepareDocument();
            }
            catch (System.Exception ex) {
                this.Error = true;
                new SelroTro.MotoDB.SVLog().ZapiszBlad("CreateDocumentPDF", "", ex);
            }
        }

        /// <summary>
        /// Unlike the Save methods, these two have no null check, so a factory must have been
        /// chosen before they are called.
        /// </summary>
        public string GetHtml() { return this._documentFactory.GetHtml(); }

        public byte[] GetPdf() { return this._documentFactory.GetPdf(); }

        /// <summary>
        /// Builds the print record from the factory's current state and inserts it through
        /// _svWydruki. UpdateDocumentTextDb below sends the same kind of record to update the
        /// stored text by document id.
        /// </summary>
        public void SaveToDb() { if (this._documentFactory != null) { this._svWydruki.Insert(this._documentFactory.GetWydrukiDTO()); } }

        public void UpdateDocumentTextDb() { if (this._documentFactory != null) { this._svWydruki.UpdateDocTextByDocId(this._documentFactory.GetWydrukiDTO()); } }

        public void SavePdf(string path, string fileName) { if (this._documentFactory != null) { this._documentFactory.SavePdf(path, fileName); } }

        public void SaveByte(string path, string fileName) { if (this._documentFactory != null) { this._documentFactory.SaveBytes(path, fileName); } }

        public void SaveHtml(string path, string fileName) {
            if (this._documentFactory != null) { this._documentFactory.SaveHtml(path, fileName); }
        }
    }
}
