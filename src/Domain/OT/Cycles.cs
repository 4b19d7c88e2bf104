/*
 * Entities for commission cycles. A Cycle is run as CycleTransactions, and each run links to
 * Schemas through CycleTransactionSchema rows, which carry a dealer code and a total. A Schema
 * ties together a CalculationSpecification, an optional Cycle and its Elements. Navigation
 * properties are virtual, so lazy-loading proxies can override them if enabled. Collections start
 * empty, so a new entity can be filled without a null check.
 */
namespace EVBERO.CommissionEngine.Domain.OT;

public class Cycle
{
    public long ID { get; set; }
    public string Name { get; set; }
    public long? CycleFrequencyID { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? CreationDate { get; set; }
    public DateTime? UpdatedDate { get; set; }
}

/// <summary>One run of a cycle.</summary>
public class CycleTransaction
{
    public long ID { get; set; }
    public long CycleID { get; set; }
    public virtual Cycle Cycle { get; set; }
    public DateTime? RunDateTime { get; set; }
    public virtual ICollection<CycleTransactionSchema> CycleTransactionSchemas { get; set; } = new List<CycleTransactionSchema>();
    public virtual ICollection<EvaluationResult> EvaluationResults { get; set; } = new List<EvaluationResult>();
}

public class CycleTransactionSchema
{
    public long ID { get; set; }
    /// <summary>
    /// The run ID is nullable while SchemaID is not, so a row can lack a run but always names a
    /// schema.
    /// </summary>
    public long? CycleTransactionID { get; set; }
    public virtual CycleTransaction CycleTransaction { get; set; }
    public long SchemaID { get; set; }
    public virtual Schema Schema { get; set; }
    public string DealerCode { get; set; }
    public decimal Total { get; set; }
}

public class CalculationSpecification
{
    public long ID { get; set; }
    public string Name { get; set; }
    public string SchemaHandlerType { get; set; }
}

public class Schema
{
    public long ID { get; set; }
    public string Name { get; set; }
    public string Region { get; set; }
    public string SchemaPayee { get; set; }
    public string Query { get; set; }
    public string CommissionMeritedClassId { get; set; }
    /// <summary>
    /// Nullable, unlike CommissionSchemaView.PaymentMethod.
    /// </summary>
    public int? PaymentMethod { get; set; }
    /// <summary>
    /// Both bounds are nullable, so a schema's window can be open at either end.
    /// </summary>
    public DateTime? ApplicableFrom { get; set; }
    public DateTime? ApplicableTo { get; set; }
    public long? CalculationSpecificationID { get; set; }
    public virtual CalculationSpecification CalculationSpecification { get; set; }
    public long? CycleID { get; set; }
    public virtual Cycle Cycle { get; set; }
    public virtual ICollection<Element> Elements { get; set; } = new List<Element>();
}
