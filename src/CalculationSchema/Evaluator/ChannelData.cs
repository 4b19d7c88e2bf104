/*
 * Holds an element's data per channel as loosely typed maps: values looked up by key, and
 * transactions whose items each carry a free-form property bag.
 */
namespace EVBERO.CommissionEngine.CalculationSchema.Evaluator;

/// <summary>One channel of an element: its values and its transactions by key.</summary>
public class ChannelData
{
    public Dictionary<string, dynamic> Values { get; set; } = new Dictionary<string, dynamic>();
    public Dictionary<string, ChannelTransaction> Transactions { get; set; } = new Dictionary<string, ChannelTransaction>();

    public dynamic GetValue(string key)
    {
        // A missing key gives null rather than throwing, so callers must null-check the dynamic
        // result.
        return Values.TryGetValue(key, out var value) ? value : null;
    }
}

public class ChannelTransaction
{
    public string Type { get; set; }
    public List<TransactionItem> Items { get; set; } = new List<TransactionItem>();
}

public class TransactionItem
{
    public Dictionary<string, dynamic> Properties { get; set; } = new Dictionary<string, dynamic>();
}
