/*
 * Views and request or response shapes the backend returns: lookups, dealers, cycles and their
 * schemas, cycle-transaction statuses, per-dealer element amounts, redeem requests, points and
 * instant-commission calculations. The Domain.OT import serves CalculationDetails, which pairs an
 * order's fields, held as string pairs, with an EvaluationResult entity and a list of messages.
 * InstantCommissionOrders groups those details into upgrade, payment and order histories.
 * DealerInstantCommissionDetails wraps the groups for one channel code with a success flag.
 */
using EVBERO.CommissionEngine.Domain.OT;

namespace EVBERO.CommissionEngine.BackendAPIs.DataContract;

public class ResponseResult
{
    /// <summary>
    /// Nothing in this class ties ErrorMessage to IsSuccess; the two are set independently.
    /// </summary>
    public bool IsSuccess { get; set; }
    public string ErrorMessage { get; set; }
}

public class LookupView
{
    public long Id { get; set; }
    public string Name { get; set; }
}

public class ElementView
{
    /// <summary>
    /// Name is an array of strings, not a single name.
    /// </summary>
    public string[] Name { get; set; }
}

public class DealerView
{
    public long ID { get; set; }
    public long DistributorID { get; set; }
    public string Area { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public long RegionID { get; set; }
    public long SegmentID { get; set; }
}

public class CommissionCycleView
{
    public long CommissionCycleId { get; set; }
    public string Name { get; set; }
    public DateTime LastExecutionDate { get; set; }
    /// <summary>
    /// A TimeSpan, so it holds a time of day or a duration rather than a date, unlike the full
    /// DateTime LastExecutionDate.
    /// </summary>
    public TimeSpan ExecutionDate { get; set; }
    public string Status { get; set; }
    /// <summary>
    /// Text here, whereas CommissionCycle.Total is a decimal.
    /// </summary>
    public string CommissionCycleTotal { get; set; }
    public int NumberOfSchemata { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? CreationDate { get; set; }
    public DateTime? UpdatedOn { get; set; }
}

/// <summary>
/// A cycle transaction row of the service, and a row of the CommissionCycles view.
/// </summary>
public class CommissionCycle
{
    /// <summary>
    /// One flat row holds cycle fields (Name, RunDateTime, Count, Total), schema fields and a
    /// dealer's code and amount together.
    /// </summary>
    public long ID { get; set; }
    public string Name { get; set; }
    public DateTime? RunDateTime { get; set; }
    public int Count { get; set; }
    public decimal Total { get; set; }
    public long SchemaID { get; set; }
    public string SchemaName { get; set; }
    public string Region { get; set; }
    public string CalculationSpecificationName { get; set; }
    public string SchemaPayee { get; set; }
    public string DealerCode { get; set; }
    public decimal AmountValue { get; set; }
}

/// <summary>A row of the CycleTransaction_Status view.</summary>
public class CycleTransactionStatus
{
    /// <summary>
    /// StatusID is a long, as in EvaluationResult. It must be cast to read it as a StatusEnum
    /// value.
    /// </summary>
    public long ID { get; set; }
    public long StatusID { get; set; }
}

/// <summary>A row of the CycleTransaction_Schema_Status view.</summary>
public class CycleTransactionSchemaStatus
{
    public long CycleTransactionSchemaId { get; set; }
    public long StatusID { get; set; }
}

public class CommissionSchemaView
{
    /// <summary>
    /// Nullable, so a schema view can exist without any cycle transaction.
    /// </summary>
    public long? CommissionCycleTransactionId { get; set; }
    public long SchemaId { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Regions and Dealers are single strings, while the separate NumberOfMerchants carries a
    /// count.
    /// </summary>
    public string Regions { get; set; }
    public string CalculationSpecification { get; set; }
    public string SchemaPayee { get; set; }
    public string CommissionCycleSchemaStatus { get; set; }
    public string SchemaTotal { get; set; }
    public string Dealers { get; set; }
    public int NumberOfMerchants { get; set; }
    public string Status { get; set; }
    public string Total { get; set; }
    public string BasedOn { get; set; }
    public DateTime? ApplicableFrom { get; set; }
    public DateTime? ApplicableTo { get; set; }
    /// <summary>
    /// A non-nullable int, whereas Schema.PaymentMethod is an int?.
    /// </summary>
    public int PaymentMethod { get; set; }
}

/// <summary>
/// Status is a long and Amount is a double, matching the types of EvaluationResult.StatusID and
/// EvaluationResult.Amount.
/// </summary>
public class DroupingDealers
{
    public string Dealer { get; set; }
    public long CommissionDataID { get; set; }
    public long ElementID { get; set; }
    public long Status { get; set; }
    public double Amount { get; set; }
}

public class CommissionSIMPack
{
    public DateTime? ActivationDate { get; set; }
    public string ActivationDealerCode { get; set; }
    public string DistributedBy { get; set; }
    public string PrimaryImsi { get; set; }
    public string MSISDN { get; set; }
    public string DistributionChannel { get; set; }
    public string SalesChannel { get; set; }
    /// <summary>
    /// Keyed by string, with each value an EvaluatedElementDetails.
    /// </summary>
    public Dictionary<string, EvaluatedElementDetails> ElementAmounts { get; set; }
}

public class EvaluatedElementDetails
{
    /// <summary>
    /// A double, as is EvaluationResult.Amount.
    /// </summary>
    public double Amount { get; set; }
    public string ElementName { get; set; }
    public DateTime PayoutDate { get; set; }
    public int Volume { get; set; }
    public int Order { get; set; }
}

public class CommissionDealerData
{
    public string DealerCode { get; set; }
    public int CustomerBaseCount { get; set; }
    /// <summary>
    /// Both are doubles here, while DealerCommissionDatum stores TotalRecharges as a decimal.
    /// </summary>
    public double TotalRecharges { get; set; }
    public double AverageRecharges { get; set; }
}

public class DealerEarningDetails
{
    public string DealerCode { get; set; }
    public long SchemaID { get; set; }
    public string Schema { get; set; }
    public string Cycle { get; set; }
    public long CycleID { get; set; }
    public double MonthlyEarnings { get; set; }
    public double CommissionAmount { get; set; }
}

public class RedeemRequest
{
    public long ID { get; set; }
    public string DealerCode { get; set; }
    /// <summary>
    /// Same shape as RedeemRequestDto, which the lookup integration returns.
    /// </summary>
    public int Quantity { get; set; }
}

/// <summary>
/// Mirrors PointsInfoDummyData, without its DealerCode.
/// </summary>
public class PointsInfo
{
    public long PointID { get; set; }
    public int AvailablePoints { get; set; }
    /// <summary>
    /// Untyped, so it accepts any value without a cast.
    /// </summary>
    public object ExtensionData { get; set; }
    public string Name { get; set; }
    public int RedeemedPoints { get; set; }
    public int ReservedPoints { get; set; }
    public int TierId { get; set; }
    public int TotalPoint { get; set; }
}

public class DealerDailyReportItem
{
    public string DealerCode { get; set; }
    public int TotalRedeemedPoints { get; set; }
    public int TotalEarnedPoints { get; set; }
    public string Distributor { get; set; }
}

/// <summary>The dealer commission datum's SchemaData JSON.</summary>
public class OutputExcelSchem
{
    /// <summary>
    /// Per its summary, this describes the SchemaData JSON of DealerCommissionDatum.
    /// </summary>
    public string TypeLabels { get; set; }
}

public class CalculationDetails
{
    public Dictionary<string, string> orderData { get; set; }
    public EvaluationResult EvaluationResult { get; set; }
    /// <summary>
    /// Starts as an empty list, so messages can be added without a null check; orderData has no
    /// initializer and starts null.
    /// </summary>
    public List<string> Messages { get; set; } = new List<string>();
}

public class InstantCommissionOrders
{
    /// <summary>
    /// The three lists have no initializers and stay null until assigned.
    /// </summary>
    public List<CalculationDetails> UpgradeHistories { get; set; }
    public List<CalculationDetails> PaymentHistories { get; set; }
    public List<CalculationDetails> OrderHistories { get; set; }
}

public class DealerInstantCommissionDetails
{
    public string ChannelCode { get; set; }
    public bool IsSuccess { get; set; }
    /// <summary>
    /// Starts as an empty InstantCommissionOrders, but the three lists inside it are still null.
    /// </summary>
    public InstantCommissionOrders Orders { get; set; } = new InstantCommissionOrders();
}
