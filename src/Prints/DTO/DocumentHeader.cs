using System;


namespace Prints.DTO
{
    /// <summary>
    /// Header of a printed document without its content. The same fields as Document minus Html, so
    /// a listing can load ids, date, name and kind without pulling the printed markup.
    /// </summary>
    public class DocumentHeader
    {
        /// <summary>
        /// Key of this print record itself, separate from DocumentId, which points at the source
        /// business document.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// IdKontrahent
        /// </summary>
        public int ContractorId { get; set; }

        /// <summary>
        /// IdDokument
        /// The id itself of the RealizacjaSprzedazy, Zamowienia, etc.
        /// </summary>
        public int DocumentId { get; set; }

        /// <summary>
        /// DataWystawienia
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// NazwaWydruku
        /// </summary>
        public string DocumentName { get; set; }

        /// <summary>
        /// RodzajWydruku
        /// For example
        /// E -> Etykietownica
        /// F -> Fis
        /// D -> DefinicjaUmow
        /// Z -> Zamowienie
        /// R -> Realizacje (Faktura, WZ, WZKoszt, Paragon)
        /// </summary>
        public char DocumentType { get; set; }
    }
}
