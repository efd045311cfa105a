/*
 * Report kinds numbered 0 to 12, plus delegate types for requesting a core for a POS and for
 * notifying ProcCore of a DetailTypes value.
 */
namespace Libs
{
    using System;

	/// <summary>
	/// Report Type
	/// </summary>
	public enum ReportType
	{
		TicketNumber = 0,
		CanceledTicket = 1,
		Billing = 2,
		TicketMeanTime = 3,
		BillingMean = 4,
		PaymentTimeMean = 5,
		Classification = 6,
		Evaluation = 7,
		RankingOperatorsCustomers = 8,
		OperatorAndCustomer = 9,
		QueryProduct = 10,
		RankingDiff = 11,
		RankingTyping = 12,
	}

    /// <summary>
    /// Both callbacks default to null, so callers may pass only the POS.
    /// </summary>
    public delegate void RequestCoreCreationDelegate(POS pos, Action<System.Drawing.Image> debugCB = null, Action<int> callback = null);
    public delegate void NotifyProcCoreDelegate(POS pos, DetailTypes dtType);

}
