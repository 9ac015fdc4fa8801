/*
 * Declares members for setting data and a template, preparing a document, returning it as HTML,
 * PDF bytes or a PrintsDTO, and saving it to a path.
 */
using SelroTro.Ogolne.Dto.Prints;

namespace Prints
{
    public interface IDocumentFactory
    {
        void SetData();
        void SetTemplate(string templateConfig = "");
        void PrepareDocument();
        string GetHtml();
        byte[] GetPdf();
        PrintsDTO GetWydrukiDTO();
        void SavePdf(string path, string fileName);
         void SaveHtml(string path, string fileName); 
         void SaveBytes(string path, string fileName);

    }
}
