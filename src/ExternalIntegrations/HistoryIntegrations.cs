/*
 * Three history sources, upgrades, payments and orders, each return a dealer's records for a date
 * range by filtering the matching list of the shared data through
 * CommissionDummyData.GetDealerRecords. The filtering runs synchronously before Task.FromResult
 * wraps the result. A missing key or a date that cannot be parsed therefore throws from the call
 * itself rather than when the task is awaited.
 */
using EVBERO.CommissionEngine.DummyData;

namespace EVBERO.CommissionEngine.ExternalIntegrations;

/// <summary>The dealers' upgrade history, from the dummy-data file.</summary>
public static class UpgradeHistoryIntegration
{
    public static Task<List<Dictionary<string, string>>> GetDealerUpgradeHistories(DateTime fromDate, DateTime toDate, string dealerCode)
    {
        // The list is new, but its dictionaries are the shared ones, so editing a returned record
        // changes the loaded data.
        return Task.FromResult(CommissionDummyData.GetDealerRecords(CommissionDummyData.Data.UpgradeHistories, fromDate, toDate, dealerCode));
    }
}

/// <summary>The dealers' payment history, from the dummy-data file.</summary>
public static class PaymentHistoryIntegration
{
    public static Task<List<Dictionary<string, string>>> GetDealerPaymentHistories(DateTime fromDate, DateTime toDate, string dealerCode)
    {
        return Task.FromResult(CommissionDummyData.GetDealerRecords(CommissionDummyData.Data.PaymentHistories, fromDate, toDate, dealerCode));
    }
}

/// <summary>The dealers' order history, from the dummy-data file.</summary>
public static class OrderHistoryIntegration
{
    public static Task<List<Dictionary<string, string>>> GetDealerOrderHistories(DateTime fromDate, DateTime toDate, string dealerCode)
    {
        return Task.FromResult(CommissionDummyData.GetDealerRecords(CommissionDummyData.Data.OrderHistories, fromDate, toDate, dealerCode));
    }
}
