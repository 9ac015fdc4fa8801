/*
 * Turns a bonus-invoice DTO into display strings for the print template: dates as dd.MM.yyyy, body
 * amounts with a leading minus and the VAT rate with a percent sign. The constructor computes VAT
 * and gross from the net amount, then calls SetUpSecondaryData. That method fills the payment
 * method, the correction period, the return amount and its wording, and calls SetSummary, which
 * copies the body values into the totals. Because every setter is private, body and summary show
 * the same figures once construction ends.
 */
using SelroTro.Ogolne.Dto.Prints;
using SelroTro.Ogolne.Prints;
using System;
using System.Collections.Generic;

namespace Wydruki.DTO
{
    internal class DocumentBI
    {
        private const string CorrectionFormat = "rabat za okres: {0} r. - {1} r.";
        private const string DateFormat = "dd.MM.yyyy";
        private const string PaymentDefaultMethod = "Kompensata";
        private const string VatRateFormat = "{0}%";
        /// <summary>
        /// Prefixes body amounts with a minus, so a net of 100.00 shows as "-100.00" in
        /// current-culture formatting, while Return keeps the gross unsigned.
        /// </summary>
        private const string RabatFormat = "-{0}";
        private const string Currency = "PLN";
        private const string ReturnFormat = "{0} PLN";
        public int Id { get; private set; }
        public ContrahentDTO Purchaser { get; private set; }
        //body
        public string Name { get; private set; }
        public string CreationDate { get; private set; }
        public string StartDate { get; private set; }
        public string EndDate { get; private set; }
        public string Netto { get; private set; }
        public string Brutto { get; private set; }
        public string VatRate { get; private set; }
        public string VatAmount { get; private set; }
        public string Payment { get; private set; }
        //summary
        public string CorrectionBase { get; private set; }
        public string Return { get; private set; }
        public string VatAmountReturn { get; private set; }
        public string ReturnInWords { get; private set; }
        public string Name2 { get; private set; }
        public string TotalNetto { get; private set; }
        public string TotalBrutto { get; private set; }
        public string TotalVatRate { get; private set; }
        public string TotalVatAmount { get; private set; }
        public IEnumerable<InvoiceDTO> Invoices { get; private set; }

        public DocumentBI(DocumentBIDTO documentBIDTO, ContrahentDTO purchaser, IEnumerable<InvoiceDTO> invoices)
        {
            Id = documentBIDTO.Id;
            Purchaser = purchaser;
            Invoices = invoices;
            Name = documentBIDTO.Name;
            CreationDate = documentBIDTO.CreationDate.ToString(DateFormat);
            StartDate = documentBIDTO.StartDate.ToString(DateFormat);
            EndDate = documentBIDTO.EndDate.ToString(DateFormat);
            // VAT is rounded to two places away from zero, so a product of 0.505 becomes 0.51
            // rather than 0.50. Gross is net plus this rounded VAT, so a net of 10.10 with that
            // VAT gives 10.61.
            decimal vatAmount = Math.Round(documentBIDTO.Netto * (documentBIDTO.VatRate / 100), 2, MidpointRounding.AwayFromZero);
            decimal brutto = documentBIDTO.Netto + vatAmount;
            Netto = String.Format(RabatFormat, documentBIDTO.Netto);
            Brutto = String.Format(RabatFormat, brutto);
            VatAmount = String.Format(RabatFormat, vatAmount);
            // The rate is shown as given, with only a percent sign appended.
            VatRate = String.Format(VatRateFormat, documentBIDTO.VatRate);

            SetUpSecondaryData(brutto, vatAmount);
        }
        /// <summary>
        /// Receives the unsigned gross and VAT from the constructor, because the formatted
        /// properties already carry the minus sign.
        /// </summary>
        public void SetUpSecondaryData(decimal brutto, decimal vatAmount)
        {
            Payment = PaymentDefaultMethod;
            // Needs StartDate and EndDate already formatted, which the constructor does before
            // calling this method.
            CorrectionBase = String.Format(CorrectionFormat, StartDate, EndDate);
            SetSummary();
            Name2 = Name;
            // Uses plain ToString, so unlike the body amounts there is no minus sign; a gross of
            // 10.61 becomes "10.61 PLN".
            Return = String.Format(ReturnFormat, brutto.ToString());
            // The wording comes from ClWartSlownie for the unsigned gross amount in PLN.
            ReturnInWords = new ClWartSlownie(false).WartoscSlownieWaluta(brutto, Currency);
            VatAmountReturn = vatAmount.ToString();
        }

        /// <summary>
        /// Must run after Netto, Brutto, VatRate and VatAmount are set, otherwise the totals copy
        /// nulls.
        /// </summary>
        public void SetSummary()
        {
            TotalNetto = Netto;
            TotalBrutto = Brutto;
            TotalVatRate = VatRate;
            TotalVatAmount = VatAmount;
        }
    }
}
