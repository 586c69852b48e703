/*
 * Request body for the StartPayment endpoint, built by StartPaymentAsync from the price and the
 * stored device handle.
 */
using System.Collections.Generic;

namespace Manager.PavoHandlers
{
    public class StartPaymentRequest
    {
        public TransactionHandle TransactionHandle { get; set; }
        public Payment Payment { get; set; }
    }

    /// <summary>
    /// StartPaymentAsync fills everything except AdditionalInfo, which stays null. Amount is a
    /// decimal copied from an int price, and SelectedSlots lists the card reader slots the device
    /// may use.
    /// </summary>
    public class Payment
    {
        public decimal Amount { get; set; }
        public int installmentCount { get; set; }
        public decimal puan { get; set; }
        public string CurrencyCode { get; set; }
        public string[] SelectedSlots { get; set; }
        public int CardReadTimeout { get; set; }
        public bool AllowDismissCardRead { get; set; }
        public PaymentAdditionalInfo AdditionalInfo { get; set; }
    }

    /// <summary>
    /// Receipt and slip options, with extra slip lines as name/value pairs in list. Property names
    /// go into the JSON as written.
    /// </summary>
    public class PaymentAdditionalInfo
    {
        public bool print { get; set; }
        public bool receiptImage { get; set; }
        public bool customerReceiptImageEnabled { get; set; }
        public bool merchantReceiptImageEnabled { get; set; }
        public string receiptWidth { get; set; }
        public int headUnmaskLength { get; set; }
        public int tailUnmaskLength { get; set; }
        public string header { get; set; }
        public string footer { get; set; }
        public List<SlipExtraInfo> list { get; set; }
    }

    public class SlipExtraInfo
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
