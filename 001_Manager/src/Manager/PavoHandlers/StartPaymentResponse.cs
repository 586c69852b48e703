/*
 * Reply shape for StartPayment. StartPaymentAsync uses only TransactionHandle, to advance the
 * sequence, and returns Data as parsed.
 */
namespace Manager.PavoHandlers
{
	public class StartPaymentResponse
	{
		public bool HasAbondon { get; set; }
		public bool HasError { get; set; }
		public string Message { get; set; }
		public TransactionHandle TransactionHandle { get; set; }
		public StartPaymentData Data { get; set; }
	}

    /// <summary>
    /// Payment result fields. isSuccessful is carried separately from the outer HasError and
    /// HasAbondon flags, so a reply can set them independently.
    /// </summary>
    public class StartPaymentData
    {
		public int id																						{ get; set; }
		public string batchNo																				{ get; set; }
		public bool isSuccessful																			{ get; set; }
		public string cardNo																				{ get; set; }
		public string cardReaderSlotText																	{ get; set; }
		public string merchant																				{ get; set; }
		public string createDate																			{ get; set; }
		public string acquirerId																			{ get; set; }
		public string authorizationCode																		{ get; set; }
		public string retrievalReferenceNo																	{ get; set; }
    }
}
