using EVBERO.CommissionEngine.CalculationSchema.Evaluator;

namespace EVBERO.CommissionEngine.Domain.OT;

public class Element
{
    public long ID { get; set; }
    public string Name { get; set; }
    public string ForeignName { get; set; }
    public string Type { get; set; }
    public int Ordinal { get; set; }
    public bool IsHidden { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public long SchemaId { get; set; }
    public virtual Schema Schema { get; set; }

    /// <summary>The element's channels by name, stored as one JSON column.</summary>
    public Dictionary<string, ChannelData> Channels { get; set; } = new Dictionary<string, ChannelData>();

    /// <summary>Puts trans's items into this element's transactions of the same type.</summary>
    public void UpdateTransactionsItems(ChannelTransaction trans)
    {
        foreach (var transaction in Channels.Values.SelectMany(c => c.Transactions.Values).Where(t => t.Type == trans.Type))
        {
            transaction.Items = trans.Items;
        }
    }
}
