/*
 * Entities for evaluation output. An EvaluationResult is one element's amount for a dealer,
 * recorded against a cycle transaction, a schema and a master datum. A MasterDatum optionally
 * links an Activation and an EarningCommissionDatum, and collects the evaluation results and
 * dealer figures recorded against it. A DealerCommissionDatum keeps a dealer's customer base,
 * targets, recharges and a SchemaData string for one commission transaction and schema.
 */
namespace EVBERO.CommissionEngine.Domain.OT;

public class EvaluationResult
{
    public long ID { get; set; }
    public long CycleTransactionID { get; set; }
    public virtual CycleTransaction CycleTransaction { get; set; }
    public long SchemaID { get; set; }
    public virtual Schema Schema { get; set; }
    public long ElementID { get; set; }
    public virtual Element Element { get; set; }
    public long MasterDatumID { get; set; }
    public virtual MasterDatum MasterDatum { get; set; }
    public string Dealer { get; set; }
    public long? RequesterID { get; set; }
    /// <summary>
    /// A long, wide enough to hold any StatusEnum value from 1 to 10.
    /// </summary>
    public long StatusID { get; set; }
    public double Amount { get; set; }
    /// <summary>
    /// Nullable, like UpdateDate, so a result that was never changed can leave the earlier amount
    /// unset.
    /// </summary>
    public double? OldAmount { get; set; }
    public DateTime CreationDate { get; set; }
    public DateTime? UpdateDate { get; set; }
    public string UpdatedBy { get; set; }
}

/// <summary>The commission data of one activation.</summary>
public class MasterDatum
{
    public long ID { get; set; }
    /// <summary>
    /// Both links are nullable, so a master datum can lack an activation, an earning, or both.
    /// </summary>
    public long? ActivationID { get; set; }
    public virtual Activation Activation { get; set; }
    public long? EarningCommissionDataID { get; set; }
    public virtual EarningCommissionDatum EarningCommissionData { get; set; }
    public virtual ICollection<EvaluationResult> EvaluationResults { get; set; } = new List<EvaluationResult>();
    public virtual ICollection<DealerCommissionDatum> DealerCommissionData { get; set; } = new List<DealerCommissionDatum>();
}

/// <summary>The monthly earning a master datum brings under a schema.</summary>
public class EarningCommissionDatum
{
    public long ID { get; set; }
    public long SchemaId { get; set; }
    public virtual Schema Schema { get; set; }
    public decimal Amount { get; set; }
}

public class Activation
{
    public long ID { get; set; }
    public DateTime? ActivationDate { get; set; }
    public string ActivatedBy { get; set; }
    /// <summary>
    /// The class IDs are ints, like RequesterDto.RequesterClassId.
    /// </summary>
    public int ActivatedByClassID { get; set; }
    public string SoldTo { get; set; }
    public int SoldToClassID { get; set; }
    public string IMSI { get; set; }
    public string MSISDN { get; set; }
}

/// <summary>A dealer's figures in a cycle transaction and schema.</summary>
public class DealerCommissionDatum
{
    public long ID { get; set; }
    public string DealerCode { get; set; }
    public long MasterDatumID { get; set; }
    public virtual MasterDatum MasterDatum { get; set; }
    /// <summary>
    /// A plain long with no navigation property, unlike MasterDatumID.
    /// </summary>
    public long CommissionTransactionId { get; set; }
    public long SchemaId { get; set; }
    public long StatusID { get; set; }
    public int CustomerBase { get; set; }
    public decimal? PrepaidTarget { get; set; }
    public decimal? PostpaidTarget { get; set; }
    /// <summary>
    /// TotalRecharges is a decimal while AverageRecharges is a double.
    /// </summary>
    public decimal TotalRecharges { get; set; }
    public double AverageRecharges { get; set; }
    /// <summary>
    /// Per the OutputExcelSchem summary, this holds that class as JSON text.
    /// </summary>
    public string SchemaData { get; set; }
}
