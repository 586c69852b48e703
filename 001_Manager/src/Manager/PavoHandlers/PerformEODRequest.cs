/*
 * Request body for the PerformEOD endpoint. EndOfDayAsync fills a PerformEOD with receipt options
 * plus the shared TransactionHandle.
 */
namespace Manager.PavoHandlers
{
    public class PerformEODRequest
    {
        public PerformEOD PerformEOD { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
    }

    public class PerformEOD
    {
        public AdditionalInfo AdditionalInfo { get; set; }
    }

    /// <summary>
    /// EndOfDayAsync sets every field. The lower-case names are serialized as written, so renaming
    /// one changes the JSON key the device receives.
    /// </summary>
    public class AdditionalInfo
    {
        public bool print { get; set; }
        public bool receiptImage { get; set; }
        public bool useSummary { get; set; }
        public bool customerReceiptImageEnabled { get; set; }
        public bool merchantReceiptImageEnabled { get; set; }
        public string receiptWidth { get; set; }
        public int headUnmaskLength { get; set; }
        public int tailUnmaskLength { get; set; }
    }
}
