/*
 * A flat summary of one commission datum held entirely as strings: distributor, target,
 * achievements, status and total, plus a breakdown by element of names and amounts.
 */
namespace EVBERO.CommissionEngine.Common.DataContract;

public class CommissionSumary
{
    public string CommissionDataID { get; set; }
    public string Code { get; set; }
    public string Distributor { get; set; }
    public string Target { get; set; }
    public string Achievements { get; set; }
    public string Status { get; set; }
    /// <summary>
    /// Has no initializer, so it stays null until something assigns it.
    /// </summary>
    public List<SumaryElementDetails> SumaryElements { get; set; }
    public string TotalCommissionAmount { get; set; }
}

public class SumaryElementDetails
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Amount { get; set; }
}
