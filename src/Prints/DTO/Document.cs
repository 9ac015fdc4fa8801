using System;

namespace Prints.DTO
{
    /// <summary>
    /// Full printed document: the DocumentHeader fields plus the rendered Html. The two classes
    /// share no base type, so a field added to one must be added to the other by hand.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// PK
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

        /// <summary>
        /// Wydruk
        /// </summary>
        public string Html { get; set; }
    }
}
