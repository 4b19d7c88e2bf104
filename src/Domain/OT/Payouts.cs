/*
 * Entities for payouts and logging. A PayoutTransaction records a dealer's net and gross amount
 * for a cycle transaction and an optional schema, with a byte payment status and a raw payload.
 * Log rows tie a titled message to a cycle transaction and a schema.
 */
namespace EVBERO.CommissionEngine.Domain.OT;

public class PayoutTransaction
{
    public long ID { get; set; }
    public string DealerCode { get; set; }
    public long? SchemaID { get; set; }
    public virtual Schema Schema { get; set; }
    public long CommissionTransactionID { get; set; }
    public virtual CycleTransaction CommissionTransaction { get; set; }
    public decimal Amount { get; set; }
    public decimal GrossAmount { get; set; }
    /// <summary>
    /// Enums.PaymentStatusEnum is byte-backed, so its values cast directly to this field.
    /// </summary>
    public byte PaymentStatusId { get; set; }
    public string Payload { get; set; }
    public DateTime? LastUpdateDate { get; set; }
}

public class HbborderPaymentHistorySchema
{
    public long ID { get; set; }
    public string Name { get; set; }
    public bool IsValid { get; set; }
}

public class Log
{
    public long ID { get; set; }
    public string Title { get; set; }
    public int LogTypeID { get; set; }
    public long CycleTransactionID { get; set; }
    public long SchemaID { get; set; }
    public string Message { get; set; }
    public DateTime CreationDate { get; set; }
}
