/*
 * Calls the instant commission endpoints and checks the per-dealer details they return and the
 * side effects those calls leave behind. The side effects are the rows in the log table and the
 * call lines the outgoing requests leave in the file named by an environment variable. Each test
 * starts from service.Reset().Dispose(), so only the base data and the JSON test data are present.
 * Logged builds the exact log message for an endpoint and history type. Sent pulls one field out
 * of each record sent for calculation.
 */
using System.Net;
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.Persistence;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CommissionEngine.Tests;

/// <summary>
/// Instant commission runs sent to the calculation stand-in. TestData.json: 1001 has an upgrade today and
/// records in March and April 2026, 1002 and 1003 have none, 1004's order has a date that does not parse.
/// </summary>
[Collection("service")]
public class InstantCommissionTests
{
    private readonly ServiceFixture service;

    public InstantCommissionTests(ServiceFixture service)
    {
        this.service = service;
    }

    /// <summary>The messages of the log rows, in order.</summary>
    private List<string> Logs()
    {
        // Resolves CommissionContext in its own scope. ToList runs the query before the scope and
        // its context are disposed. Ordering by ID gives the rows in the order they were written.
        using var scope = service.Factory.Services.CreateScope();
        return scope.ServiceProvider.GetRequiredService<CommissionContext>().Logs.OrderBy(l => l.ID).Select(l => l.Message).ToList();
    }

    private static string Logged(string endPoint, string type)
    {
        // Must match the service's message exactly, including the spaces around the comma.
        return "Calculating Commission/" + endPoint + " , for:?instantCommissionType=" + type;
    }

    private static List<string> Sent(List<CalculationDetails> details, string key)
    {
        // Reads one key from the orderData of each calculated record, in the order the service
        // returned them.
        return details.Select(d => d.orderData[key]).ToList();
    }

    [Fact]
    public async Task ProcessDealersCommissionsTrialsEachMembersRecordsOfTheRangeAndReportsAFailedMember()
    {
        service.Reset().Dispose();

        // With both ends of the range given, records of March and April are sent for trial
        // calculation.
        var members = await service.Call<List<DealerInstantCommissionDetails>>("ProcessDealersCommissions", new { fromDate = new DateTime(2026, 3, 1), toDate = new DateTime(2026, 4, 30) });

        Assert.Equal(4, members.Count);
        // The first three members succeed. Member 1004 fails on its order record but is still
        // returned, at index 3, with IsSuccess false rather than ending the whole call.
        Assert.Equal(new[] { "1001", "1002", "1003" }, members.Where(m => m.IsSuccess).Select(m => m.ChannelCode));
        Assert.False(members[3].IsSuccess);
        Assert.Equal(new[] { "Gold" }, Sent(members[0].Orders.UpgradeHistories, "ToPlan"));
        // 1001's two payments keep their order (20, then 15), and each result's evaluated Amount
        // equals the amount sent.
        Assert.Equal(new[] { "20", "15" }, Sent(members[0].Orders.PaymentHistories, "Amount"));
        Assert.Equal(new[] { 20.0, 15.0 }, members[0].Orders.PaymentHistories.Select(d => d.EvaluationResult.Amount));
        Assert.Equal(new[] { "ORD-1" }, Sent(members[0].Orders.OrderHistories, "OrderID"));
        Assert.Empty(members[1].Orders.PaymentHistories);
        var logs = Logs();
        Assert.Equal(11, logs.Count);
        // Every log row comes from a trial calculation. No notification is logged when a range is
        // given.
        Assert.All(logs, m => Assert.StartsWith("Calculating Commission/TrialCalculation", m));
    }

    [Fact]
    public async Task ProcessInstantCommissionNotifiesEachMembersRecordsFromTheFirstOfThisMonthWhenNoRangeIsGiven()
    {
        service.Reset().Dispose();

        // With no range, only 1001's upgrade from this month is found, so the March and April
        // payments and orders are left out.
        var members = await service.Call<List<DealerInstantCommissionDetails>>("ProcessInstantCommission");

        Assert.Equal(new[] { "Silver" }, Sent(members[0].Orders.UpgradeHistories, "ToPlan"));
        Assert.Empty(members[0].Orders.PaymentHistories);
        Assert.Empty(members[0].Orders.OrderHistories);
        // Without a range the records go to NotifyActivation instead of TrialCalculation.
        Assert.All(Logs(), m => Assert.StartsWith("Calculating Commission/NotifyActivation", m));
    }

    [Fact]
    public async Task ProcessDealerCommissionsIgnoresAHalfRangeAndSendsEachHistoryTypeOnItsOwn()
    {
        service.Reset().Dispose();

        // Only fromDate is given. The result matches the no-range case, with the Silver upgrade of
        // this month and no March payments, so a half range is not applied.
        var dealer = await service.Call<DealerInstantCommissionDetails>("ProcessDealerCommissions", new { ChannelCode = "1001", fromDate = new DateTime(2026, 3, 1) });

        Assert.Equal(new[] { "Silver" }, Sent(dealer.Orders.UpgradeHistories, "ToPlan"));
        Assert.Empty(dealer.Orders.PaymentHistories);
        // One call per history type, in this order, even when a type has no records.
        Assert.Equal(new[] { Logged("TrialCalculation", "UpgradeHistory"), Logged("TrialCalculation", "PaymentHistory"), Logged("TrialCalculation", "OrderHistory") }, Logs());
    }

    [Fact]
    public async Task ProcessDealerTargetOfRangeNotifiesTheDealer()
    {
        service.Reset().Dispose();

        var started = await service.Call<bool>("ProcessDealerTargetOfRange", new { startDate = new DateTime(2026, 3, 1), endDate = new DateTime(2026, 3, 31), dealerCode = "1001" });

        Assert.True(started);
        Assert.Equal(new[] { Logged("NotifyActivation", "DealerTargetOfRange") }, Logs());
    }

    [Fact]
    public async Task ProcessDataListNotifiesTheRecordsInBatchesOfTwenty()
    {
        service.Reset().Dispose();
        // A unique type keeps lines from earlier runs out of the file filter below.
        var type = "Batch" + Guid.NewGuid().ToString("N");
        var records = Enumerable.Range(1, 45).Select(i => new Dictionary<string, string> { ["DealerCode"] = "1001", ["Amount"] = i.ToString() });

        // 45 records are sent in batches of 20: 20, 20 and then the remaining 5.
        var done = await service.Call<bool>("ProcessDataList", new { type, dataList = records });

        Assert.True(done);
        var calls = File.ReadAllLines(Environment.GetEnvironmentVariable("STANDIN_LOG")).Where(l => l.Contains("type=" + type + " "));
        // Each batch leaves one line with its record count and shows that an API key header was
        // set.
        Assert.Equal(new[] { 20, 20, 5 }.Select(n => $"Commission/NotifyActivation type={type} records={n} api-key=set"), calls);
        // One log row per batch, so three for 45 records.
        Assert.Equal(3, Logs().Count);
    }

    [Fact]
    public async Task AMissingExtendedServicesUrlFailsTheDataListTheDealersAndTheDealerTarget()
    {
        service.Reset().Dispose();
        var url = Environment.GetEnvironmentVariable("ExtendedServicesURL");
        // Removed for this test only. The finally block puts it back so the later tests in the
        // collection still reach the service.
        Environment.SetEnvironmentVariable("ExtendedServicesURL", null);
        try
        {
            var list = await service.Post("ProcessDataList", new { type = "NoUrl", dataList = new[] { new Dictionary<string, string> { ["DealerCode"] = "1001" } } });
            var dealer = await service.Post("ProcessDealerCommissions", new { ChannelCode = "1001" });
            var members = await service.Call<List<DealerInstantCommissionDetails>>("ProcessDealersCommissions");

            Assert.Equal(HttpStatusCode.InternalServerError, list.StatusCode);
            // The list call fails with HTTP 500, and the body carries the type name and the
            // service's message word for word.
            Assert.Contains("Error While calculate NoUrl data : ExtendedServicesURL Emvironment variable is NULL", await list.Content.ReadAsStringAsync());
            // The single-dealer call stops on its first history type, UpgradeHistory.
            Assert.Contains("Error While calculate UpgradeHistory data", await dealer.Content.ReadAsStringAsync());
            // The all-members call still answers normally, with each member marked unsuccessful.
            Assert.All(members, m => Assert.False(m.IsSuccess));
            // The target call reports the missing URL as false rather than as an error.
            Assert.False(await service.Call<bool>("ProcessDealerTargetOfRange", new { dealerCode = "1001" }));
            // Nothing was sent, so no calculation was logged.
            Assert.Empty(Logs());
        }
        finally
        {
            Environment.SetEnvironmentVariable("ExtendedServicesURL", url);
        }
    }
}
