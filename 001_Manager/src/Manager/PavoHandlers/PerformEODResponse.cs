/*
 * Reply shape for PerformEOD. EndOfDayAsync reads TransactionHandle to advance the sequence and
 * returns Data to the caller as parsed.
 */
namespace Manager.PavoHandlers
{
    public class PerformEODResponse
    {
        public bool HasAbondon { get; set; }
        public bool HasError { get; set; }
        public string Message { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
        public PerformEODData Data { get; set; }
    }

    public class PerformEODData
    {
        public string gunSonu { get; set; }
        public string eodImage { get; set; }
    }
}
