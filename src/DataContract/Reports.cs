/*
 * Result shapes for the commission reports: payout rows (failed payouts add a reason), payout
 * totals per status, instant-commission details, dealer summaries, earnings, revenue share with
 * per-element amounts, and the list, payout and target series of a channel member's commission
 * report. Several classes mirror one another. CommissionSummary carries the same figures as
 * GetDealerCommissionDataResult, but with a string CycleDate in place of the nullable RunDateTime.
 * RealTimeCalculationResult and ChannelMemberPerformanc each reuse a subset of CommissionReport's
 * members.
 */
namespace EVBERO.CommissionEngine.BackendAPIs.DataContract;

public class PayoutCommissionReport
{
    /// <summary>
    /// Amount and GrossAmount are strings here, whereas PayoutTransaction stores both as decimals.
    /// </summary>
    public string Amount { get; set; }
    public string GrossAmount { get; set; }
    public string Cycle { get; set; }
    public string Schema { get; set; }
    public DateTime CycleDate { get; set; }
    public string Dealer { get; set; }
    public string Status { get; set; }
    public string DistributionChannel { get; set; }
    public string PaidAs { get; set; }
    public DateTime? PaymentDate { get; set; }
}

public class FailedPayoutCommissionReport
{
    /// <summary>
    /// The payout transaction's ID, together with Reason and ReasonDetails, is what this row adds
    /// to the fields of PayoutCommissionReport.
    /// </summary>
    public long PayoutTransactionID { get; set; }
    public string Amount { get; set; }
    public string GrossAmount { get; set; }
    public string Cycle { get; set; }
    public string Schema { get; set; }
    public DateTime CycleDate { get; set; }
    public string Dealer { get; set; }
    public string Reason { get; set; }
    public string ReasonDetails { get; set; }
    public string DistributionChannel { get; set; }
    public string PaidAs { get; set; }
    public DateTime? PaymentDate { get; set; }
}

public class TotalPayoutCommissions
{
    /// <summary>
    /// Total for one payment status. StatusId is a byte, the same width as
    /// PayoutTransaction.PaymentStatusId and the byte-backed Enums.PaymentStatusEnum.
    /// </summary>
    public decimal Total { get; set; }
    public string Status { get; set; }
    public byte StatusId { get; set; }
}

public class InstantCommissionDetails
{
    public DateTime CycleDate { get; set; }
    public string Dealer { get; set; }
    public DateTime? ActivationDate { get; set; }
    public string IMSI { get; set; }
    /// <summary>
    /// A nullable int, unlike the byte-backed PaymentStatusEnum, so a detail row can carry no
    /// payment status at all.
    /// </summary>
    public int? PaymentStatus { get; set; }
    public string Payload { get; set; }
    public double Guaranteed { get; set; }
    public double TargetExceeded { get; set; }
}

public class CommissionSummary
{
    public string DealerCode { get; set; }
    /// <summary>
    /// A string here, while GetDealerCommissionDataResult carries the same set of figures with a
    /// nullable DateTime RunDateTime.
    /// </summary>
    public string CycleDate { get; set; }
    public int PrepaidCustomerBase { get; set; }
    public int PostpaidCustomerBase { get; set; }
    /// <summary>
    /// Stored as its own field rather than computed from the prepaid and postpaid counts, so
    /// nothing in this class keeps the three consistent.
    /// </summary>
    public int TotalCustomerBase { get; set; }
    /// <summary>
    /// Both targets are nullable decimals, as in DealerCommissionDatum, so a dealer can lack either
    /// target.
    /// </summary>
    public decimal? PrepaidTarget { get; set; }
    public decimal? PostpaidTarget { get; set; }
    /// <summary>
    /// CalculatedAmount is a double while PayoutAmount is a decimal, so comparing them needs a
    /// conversion.
    /// </summary>
    public double CalculatedAmount { get; set; }
    public decimal PayoutAmount { get; set; }
}

/// <summary>A row of the GetInstantCommissionPivotReport function: the columns of the report's details.</summary>
public class GetInstantCommissionPivotReportResult : InstantCommissionDetails
{
}

/// <summary>A row of the GetDealerCommissionData function.</summary>
public class GetDealerCommissionDataResult
{
    public string DealerCode { get; set; }
    public DateTime? RunDateTime { get; set; }
    public int PrepaidCustomerBase { get; set; }
    public int PostpaidCustomerBase { get; set; }
    public int TotalCustomerBase { get; set; }
    public decimal? PrepaidTarget { get; set; }
    public decimal? PostpaidTarget { get; set; }
    public double CalculatedAmount { get; set; }
    public decimal PayoutAmount { get; set; }
}

public class DealerEarningsReportItem
{
    public string DealerCode { get; set; }
    public string Channel { get; set; }
    public double LastMonthTotalCommission { get; set; }
    public double PreviousMonthTotalCommission { get; set; }
    public double PrePreviousMonthTotalCommission { get; set; }
}

public class DealerGeneralReportItem
{
    public string DealerCode { get; set; }
    public string Channel { get; set; }
    /// <summary>
    /// Keyed by string. Each value carries the element's name, amount, volume, payout date and
    /// Order.
    /// </summary>
    public Dictionary<string, EvaluatedElementDetails> ElementAmounts { get; set; }
    public double TotalCommission { get; set; }
}

public class DealerRevenueShareReportItem
{
    public string DealerCode { get; set; }
    public string DealerName { get; set; }
    public string UserName { get; set; }
    public string Channel { get; set; }
    public double TotalCommission { get; set; }
    public Dictionary<string, EvaluatedElementDetails> ElementAmounts { get; set; }
    /// <summary>
    /// These four figures are decimals, unlike the double TotalCommission and the element amounts.
    /// </summary>
    public decimal FI { get; set; }
    public decimal Activation { get; set; }
    public decimal FIMG { get; set; }
    public decimal ActivationMG { get; set; }
}

public class ListCommissionReport
{
    public long Id { get; set; }
    public DateTime Date { get; set; }
    public string Activity { get; set; }
    public double BillAmount { get; set; }
    public string ChannelMemberCode { get; set; }
    public double EarnedCommission { get; set; }
    public int NumberActivity { get; set; }
    public string PlanName { get; set; }
    public double PlanPrice { get; set; }
    public long CycleId { get; set; }
}

public class PayOutListReport
{
    /// <summary>
    /// Date is text in both PayOutListReport and TargetAchievementReport, so these series carry no
    /// DateTime to sort by.
    /// </summary>
    public string Date { get; set; }
    public double Amount { get; set; }
}

public class TargetAchievementReport
{
    public string Date { get; set; }
    /// <summary>
    /// Achievement and Target are whole numbers.
    /// </summary>
    public int Achievement { get; set; }
    public int Target { get; set; }
}

public class CommissionReport
{
    public string Message { get; set; }
    /// <summary>
    /// An int, whereas DueAmount and PayOutAmount are doubles.
    /// </summary>
    public int TotalCommission { get; set; }
    /// <summary>
    /// Like PayOutList and TargetAchievement, this has no initializer and is null until assigned.
    /// </summary>
    public List<ListCommissionReport> Commissions { get; set; }
    public double DueAmount { get; set; }
    public int NumberConnected { get; set; }
    public int NumberPending { get; set; }
    public int NumberReject { get; set; }
    public double PayOutAmount { get; set; }
    public List<PayOutListReport> PayOutList { get; set; }
    public List<TargetAchievementReport> TargetAchievement { get; set; }
}

/// <summary>
/// Carries the message and three amount members of CommissionReport, without its lists and counts.
/// </summary>
public class RealTimeCalculationResult
{
    public string Message { get; set; }
    public int TotalCommission { get; set; }
    public double DueAmount { get; set; }
    public double PayOutAmount { get; set; }
}

/// <summary>
/// Carries CommissionReport's message and its payout and target series, without the amounts.
/// </summary>
public class ChannelMemberPerformanc
{
    public string Message { get; set; }
    public List<PayOutListReport> PayOutList { get; set; }
    public List<TargetAchievementReport> TargetAchievement { get; set; }
}
