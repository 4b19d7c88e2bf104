/*
 * Drives the commission service's report endpoints end to end through ServiceFixture, seeding rows
 * with Seed before each test and comparing each answer as text. Three seeders each reset the
 * database: SeedPayouts for the payout reports, SeedStoredReports for the instant and summary
 * reports, and SeedDealerReports for the dealer general, revenue share and earnings reports. Some
 * tests then extend the seeded rows. Rows turns any result list into one ordinally sorted string,
 * so assertions don't depend on the order the service returns rows in. The commission report tests
 * at the end seed nothing of their own.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.CalculationSchema.Evaluator;
using EVBERO.CommissionEngine.Domain.OT;
using Xunit;
using static EVBERO.CommissionEngine.BackendAPIs.DataContract.ReportGroupTypeEnum;
using static EVBERO.CommissionEngine.Common.DataContract.Enums;
using static EVBERO.CommissionEngine.Common.DataContract.Enums.PaymentStatusEnum;
using static EVBERO.CommissionEngine.Common.DataContract.StatusEnum;

namespace CommissionEngine.Tests;

/// <summary>The payout, dealer and commission reports.</summary>
[Collection("service")]
public class ReportTests
{
    /// <summary>
    /// One fixture instance is shared by every test in the "service" collection, so database state
    /// carries over between tests unless a seeder resets it.
    /// </summary>
    private readonly ServiceFixture service;

    public ReportTests(ServiceFixture service)
    {
        this.service = service;
    }

    /// <summary>
    /// Throws on any non-success status, because ServiceFixture.Call ensures success before
    /// deserializing.
    /// </summary>
    private Task<List<T>> Get<T>(string method, object arguments = null)
        => service.Call<List<T>>(method, arguments);

    /// <summary>
    /// Sorting with the ordinal comparer makes the string independent of row order. An empty list
    /// gives "", which the no-match assertions compare against.
    /// </summary>
    private static string Rows<T>(IEnumerable<T> rows, Func<T, string> text)
        => string.Join(" | ", rows.Select(text).Order(StringComparer.Ordinal));

    /// <summary>
    /// Builds four payouts over three runs: 1001 10.5 Waiting on a 10 March monthly run, 1002 20
    /// Paid and 1001 5 Failed on the 20 March run, and 1003 7 Failed on a 5 April run. The resubmit
    /// test expects the 5 Failed payout to have ID 3.
    /// </summary>
    private void SeedPayouts()
    {
        using var seed = service.Reset();
        // The 20 March run is shared by two payouts and given frequency 2, which the
        // cycleFrequencyId filter picks out.
        var march20 = seed.Run("Weekly", new DateTime(2026, 3, 20, 9, 0, 0), 2);
        var prepaid = seed.Schema(1, "Prepaid");
        var postpaid = seed.Schema(2, "Postpaid");
        (postpaid.Query, postpaid.CommissionMeritedClassId, postpaid.PaymentMethod) = ("requester in (12)", "4", 1);
        Payout(seed, seed.Run("Monthly", new DateTime(2026, 3, 10, 14, 0, 0)), prepaid, "1001", 10.5m, Waiting);
        Payout(seed, march20, prepaid, "1002", 20, Paid);
        Payout(seed, march20, postpaid, "1001", 5, Failed, "closed");
        Payout(seed, seed.Run("Monthly", new DateTime(2026, 4, 5)), prepaid, "1003", 7, Failed);
        seed.Save();
    }

    private static void Payout(Seed seed, CycleTransaction run, Schema schema, string dealer, decimal amount, PaymentStatusEnum status, string payload = null)
        => seed.Add(new PayoutTransaction { CommissionTransaction = run, Schema = schema, DealerCode = dealer, Amount = amount, PaymentStatusId = (byte)status, Payload = payload });

    /// <summary>
    /// area is always "0". Zero for the numeric filters and null for the strings leave those
    /// filters off, as Filter() with no arguments returns all four payouts.
    /// </summary>
    private static object Filter(string dateTo = null, string dealer = null, int paymentStatus = 0, int requesterId = 0, int cycleFrequencyId = 0, string distributor = null)
        => new { dateTo, distributor, area = "0", dealer, paymentStatus, requesterId, cycleFrequencyId };

    /// <summary>
    /// Amounts come back with three decimals, e.g. 10.5 as "10.500".
    /// </summary>
    private async Task<string> Payouts(object filter)
        => Rows(await Get<PayoutCommissionReport>("GetPayout", filter), r => r.Dealer + " " + r.Amount);

    private async Task<string> Totals(object filter)
        => Rows(await Get<TotalPayoutCommissions>("GetTotalPayout", filter), t => t.Status + " " + t.Total);

    [Fact]
    public async Task GetPayoutFiltersByDealerStatusFrequencyAndLookup()
    {
        SeedPayouts();

        // Dealer 1001 with paymentStatus 3 must match exactly one payout, the Failed postpaid 5.
        // Assert.Single fails on zero or several.
        var row = Assert.Single(await Get<PayoutCommissionReport>("GetPayout", Filter(dealer: "1001", paymentStatus: 3)));

        Assert.Equal(("1", "Postpaid", "Failed", "Authorized CSA", "BANK_TRANSFER"), (row.Cycle, row.Schema, row.Status, row.DistributionChannel, row.PaidAs));
        // Only the 20 March run has frequency 2, so just its two payouts are expected.
        Assert.Equal("1001 5.000 | 1002 20.000", await Payouts(Filter(cycleFrequencyId: 2)));
        Assert.Equal("1003 7.000", await Payouts(Filter(distributor: "20")));
    }

    [Fact]
    public async Task GetFailedPayoutCommissionReportListsFailedPayoutsToTheEndOfDateTo()
    {
        SeedPayouts();
        using (var seed = service.Extend())
        {
            var march15 = seed.Run("Daily", new DateTime(2026, 3, 15));
            var bonus = seed.Schema(3, "Bonus");
            bonus.PaymentMethod = null;
            Payout(seed, march15, bonus, "1002", 2, Failed);
            Payout(seed, march15, null, "1002", 3, Failed);
            seed.Save();
        }

        // dateTo 2026-03-20 takes in the 15 and 20 March runs but not the April failure of 1003.
        var rows = await Get<FailedPayoutCommissionReport>("GetFailedPayoutCommissionReport", Filter("2026-03-20"));

        // Payout 3 brings its payload as ReasonDetails and the postpaid method as PaidAs. Payout 5
        // uses the Bonus schema with no payment method, which leaves both trailing fields empty.
        // Payout 6 has no schema and is expected to be absent.
        Assert.Equal("3 Weekly Failed closed BANK_TRANSFER | 5 Daily Failed  ", Rows(rows, r => $"{r.PayoutTransactionID} {r.Cycle} {r.Reason} {r.ReasonDetails} {r.PaidAs}"));
        Assert.Empty(await Get<FailedPayoutCommissionReport>("GetFailedPayoutCommissionReport", Filter(requesterId: 1)));
        // The schemaless 3 of dealer 1002 is missing from both the list and the totals, while the
        // Bonus payout of 2 is counted as Failed.
        Assert.Equal("1002 2.000 | 1002 20.000", await Payouts(Filter(dealer: "1002")));
        Assert.Equal("Failed 2 | Paid 20", await Totals(Filter(dealer: "1002")));
    }

    [Fact]
    public async Task GetPayoutAndGetTotalPayoutRunDateToTheEndOfItsDay()
    {
        SeedPayouts();

        // The 09:00 run on 20 March falls inside dateTo 2026-03-20, and the April payout of 7 does
        // not. Totals per status are 5 Failed, 20 Paid and 10.5 Waiting.
        Assert.Equal("1001 10.500 | 1001 5.000 | 1002 20.000", await Payouts(Filter("2026-03-20")));
        Assert.Equal("Failed 5 | Paid 20 | Waiting 10.5", await Totals(Filter("2026-03-20")));
    }

    [Fact]
    public async Task PayoutReportsMatchTheRequesterAsAWholeNumberInTheSchemaQueryOrAllForZero()
    {
        SeedPayouts();

        // Requester 12 is named only by the postpaid query, so only its payout of 5 returns.
        // Requester 1 must not match the 12 in that query, nor anything in "requester in (2,3)".
        Assert.Equal("1001 5.000", await Payouts(Filter(requesterId: 12)));
        Assert.Equal("", await Payouts(Filter(requesterId: 1)));
        // Zero turns the requester filter off, returning all four payouts.
        Assert.Equal("1001 10.500 | 1001 5.000 | 1002 20.000 | 1003 7.000", await Payouts(Filter()));
        Assert.Equal("", await Totals(Filter(requesterId: 1)));
    }

    [Fact]
    public async Task ResubmitPayoutCommissionPutsThePayoutBackToWaiting()
    {
        SeedPayouts();

        // Payout 3 is the 5 Failed postpaid one. After resubmission its 5 joins the 10.5 Waiting
        // to give 15.5, leaving only the 7 of 1003 as Failed.
        var response = await service.Call<ResponseResult>("ResubmitPayoutCommission", new { payoutTransactionID = 3 });

        Assert.True(response.IsSuccess);
        Assert.Equal("Failed 7 | Paid 20 | Waiting 15.5", await Totals(Filter()));
    }

    [Fact]
    public async Task PayoutTwinNamesAnswerAsTheirFullReports()
    {
        SeedPayouts();

        foreach (var (twin, full) in new[] { ("GetPayoutCommissions", "GetPayout"), ("GetTotalPayoutCommissionsByStatus", "GetTotalPayout"), ("GetFailedPayoutCommissions", "GetFailedPayoutCommissionReport") })
        {
            // Comparing raw JSON text means each twin must match its full report field for field
            // and in the same order, not just in content.
            Assert.Equal((await service.Call<JsonElement>(full, Filter())).GetRawText(), (await service.Call<JsonElement>(twin, Filter())).GetRawText());
        }
    }

    /// <summary>
    /// Puts five evaluation results on two daily runs of schema 3. For 1001 on 10 March there are
    /// 10 Guaranteed and 2 TargetExceeded sharing one activation datum, plus 5 Guaranteed on its
    /// own datum; 1002 has 4 that day and 1001 has 3 on 20 March. Only the 10 March run has
    /// payouts, 17 and 4, both Paid.
    /// </summary>
    private void SeedStoredReports()
    {
        using var seed = service.Reset();
        var march10 = seed.Run("Daily", new DateTime(2026, 3, 10, 14, 0, 0));
        var march20 = seed.Run("Daily", new DateTime(2026, 3, 20, 9, 0, 0));
        var prepaid = seed.Schema(3, "Prepaid");
        var guaranteed = seed.Element(prepaid, "Guaranteed", 1);
        var activation = seed.Datum("1001");
        seed.Result(march10, guaranteed, "1001", Approved, 10, activation);
        seed.Result(march10, seed.Element(prepaid, "TargetExceeded", 2), "1001", Approved, 2, activation);
        seed.Result(march10, guaranteed, "1001", Approved, 5);
        seed.Result(march10, guaranteed, "1002", Approved, 4);
        seed.Result(march20, guaranteed, "1001", Approved, 3);
        Payout(seed, march10, prepaid, "1001", 17, Paid);
        Payout(seed, march10, prepaid, "1002", 4, Paid);
        seed.Save();
        // Dealer commission data need run.ID, which the first Save assigns, so they are added
        // afterwards and saved again. Customer bases are 30 and 8 on 10 March, and 5 for 1001 on
        // 20 March.
        foreach (var (run, dealer, customerBase) in new[] { (march10, "1001", 30), (march10, "1002", 8), (march20, "1001", 5) })
        {
            seed.Add(new DealerCommissionDatum { DealerCode = dealer, MasterDatum = seed.Datum(dealer), CommissionTransactionId = run.ID, SchemaId = 3, CustomerBase = customerBase });
        }
        seed.Save();
    }

    /// <summary>
    /// dateFrom is fixed at 1 March. Each row shows day, dealer, Guaranteed+TargetExceeded and
    /// payment status.
    /// </summary>
    private async Task<string> Instant(string dateTo, string dealerCode, ReportGroupTypeEnum groupType)
        => Rows(await Get<InstantCommissionDetails>("GetInstantCommissionReport", new { dateFrom = "2026-03-01", dateTo, dealerCode, groupType }),
            r => $"{r.CycleDate:dd/MM} {r.Dealer} {r.Guaranteed}+{r.TargetExceeded} {r.PaymentStatus}");

    private async Task<string> Summary(string dealerCode, ReportGroupTypeEnum groupType)
        => Rows(await Get<CommissionSummary>("GetCommissionSummaryReport", new { dateFrom = "2026-03-01", dateTo = "2026-03-20", dealerCode, groupType }),
            r => $"{r.CycleDate} {r.DealerCode} {r.TotalCustomerBase} {r.CalculatedAmount} {r.PayoutAmount}");

    [Fact]
    public async Task GetInstantCommissionReportGivesWholeDaysMergedPerGroupingType()
    {
        SeedStoredReports();

        // DealerDate is expected to merge the 10 and 2 that share the activation datum into 10+2
        // and keep the 5 on its own row. The 20 March row has no payout, so its status is empty.
        Assert.Equal("10/03 1001 10+2 2 | 10/03 1001 5+0 2 | 20/03 1001 3+0 ", await Instant("2026-03-20", "1001", DealerDate));
        // dateTo 2026-03-10 still takes in the 14:00 run, and DateDealerStatus merges 1001's 10
        // and 5 into 15+2.
        Assert.Equal("10/03 1001 15+2 2 | 10/03 1002 4+0 2", await Instant("2026-03-10", null, DateDealerStatus));
        // DateStatus drops the dealer and merges all of 10 March: 10+5+4 gives 19 Guaranteed.
        Assert.Equal("10/03  19+2 2", await Instant("2026-03-10", null, DateStatus));
    }

    [Fact]
    public async Task GetCommissionSummaryReportGivesFiguresPerDealerOrPerDay()
    {
        SeedStoredReports();

        // Columns are date, dealer, customer base, calculated and payout. For 1001 on 10 March
        // that is 30, 10+2+5=17 and the Paid 17; on 20 March it is 5, 3 and 0 with no payout.
        Assert.Equal("2026-03-10 1001 30 17 17 | 2026-03-20 1001 5 3 0", await Summary("1001", ReportGroupTypeEnum.DateOnly));
        // DateTotalSummary sums dealers per day: 30+8=38 customers, and 17+4=21 both calculated
        // and paid.
        Assert.Equal("2026-03-10  38 21 21 | 2026-03-20  5 3 0", await Summary(null, DateTotalSummary));
    }

    /// <summary>
    /// Builds dates in the current year, so the runs below move with the year the tests run in.
    /// </summary>
    private static DateTime Day(int month, int day)
        => new DateTime(DateTime.Now.Year, month, day);

    /// <summary>
    /// Every item carries the same transaction date; only type and value differ.
    /// </summary>
    private static TransactionItem Item(string type, double value)
        => new TransactionItem { Properties = { ["type"] = type, ["value"] = value, ["transactionDate"] = "2026-06-01" } };

    /// <summary>
    /// Seeds results for schemas 7 General, 9 Plan and 13 Earnings, then revenue channel data on
    /// schema 8 for the June run.
    /// </summary>
    private void SeedDealerReports()
    {
        using var seed = service.Reset();
        // Runs are indexed 0 to 6: 10 Jan, 15 Feb, 10 Mar, 20 Mar, 5 Apr and 10 Jun of this year,
        // and 10 Dec of the year before.
        var runs = new[] { Day(1, 10), Day(2, 15), Day(3, 10), Day(3, 20), Day(4, 5), Day(6, 10), Day(1, 10).AddMonths(-1) }.Select(d => seed.Run("Monthly", d)).ToArray();
        var general = seed.Schema(7, "General");
        var activation = seed.Element(general, "Activation", 1);
        var recharge = seed.Element(general, "Recharge", 2);
        seed.Element(general, "Loyalty", 3);
        var plan = seed.Schema(9, "Plan");
        var earning = seed.Element(seed.Schema(13, "Earnings"), "Earning", 1);
        // Tuples are run index, element, dealer and amount. The earnings spread 1001 over January
        // to April and 1002 over January and the December before it.
        foreach (var (run, element, dealer, amount) in new[] { (2, activation, "1001", 1.2344), (2, activation, "1001", 2.0001), (2, recharge, "1001", 3), (2, recharge, "1002", 4),
            (2, seed.Element(plan, "FI", 1), "1001", 5), (2, seed.Element(plan, "MG", 2), "1003", 2), (4, earning, "1001", 6), (3, earning, "1001", 1), (2, earning, "1001", 2), (1, earning, "1001", 4),
            (0, earning, "1001", 8), (0, earning, "1002", 5), (6, earning, "1002", 7) })
        {
            // int.Parse(dealer) - 999 gives class 2 for 1001, 3 for 1002 and 4 for 1003, so each
            // dealer lands in its own channel.
            seed.Result(runs[run], element, dealer, Approved, amount, seed.Datum(dealer, int.Parse(dealer) - 999));
        }
        var revenue = seed.Element(seed.Schema(8, "Revenue"), "Revenue", 1);
        // For 1001 there are two FI items, 1 and 3, whose sum passes one, and an Activation item
        // of 0.5.
        var fcp = new ChannelTransaction { Type = "FCP", Items = { Item("FI", 1), Item("Activation", 0.5), Item("FI", 3) } };
        revenue.Channels["FCP"] = new ChannelData { Transactions = { ["fcp"] = fcp } };
        var harbour = seed.Element(revenue.Schema, "Harbour revenue", 2);
        harbour.Channels["FCP"] = new ChannelData { Transactions = { ["fcp"] = new ChannelTransaction { Type = "FCP", Items = { Item("FI", 0.25) } } } };
        // Both revenue results go on the June run. The Harbour result's datum has class 3, which
        // the channel filter later selects.
        var data = new[] { seed.Result(runs[5], revenue, "1001", Approved, 9).MasterDatum, seed.Result(runs[5], harbour, "1002", Approved, 2, seed.Datum("1002", 3)).MasterDatum };
        seed.Save();
        foreach (var datum in data)
        {
            // SchemaData names FI and Activation as the type labels. These rows also need
            // runs[5].ID, which the previous Save assigned.
            seed.Add(new DealerCommissionDatum { MasterDatum = datum, CommissionTransactionId = runs[5].ID, StatusID = 1, SchemaData = "{\"TypeLabels\":\"FI,Activation\"}" });
        }
        seed.Save();
    }

    /// <summary>
    /// Shows each element as amount x volume in the dictionary's order, e.g. "3x1" for one recharge
    /// of 3.
    /// </summary>
    private static string Elements(Dictionary<string, EvaluatedElementDetails> amounts)
        => string.Join(",", amounts.Values.Select(e => $"{e.Amount}x{e.Volume}"));

    [Fact]
    public async Task GetDealersGeneralReportSumsElementsPerDealerWithZeroForMissingOnes()
    {
        SeedDealerReports();

        var rows = await Get<DealerGeneralReportItem>("GetDealersGeneralReport", new { fromDate = Day(3, 1), toDate = Day(3, 20) });

        // For 1001, activation sums 1.2344+2.0001 and shows as 3.234 over two results, recharge as
        // 3 over one, and Loyalty, which has no result, as 0x0. The total is 6.234; 1002 has only
        // its recharge of 4.
        Assert.Equal("1001 Sub Dealer 3.234x2,3x1,0x0 6.234 | 1002 Franchise Shop 0x0,4x1,0x0 4", Rows(rows, r => $"{r.DealerCode} {r.Channel} {Elements(r.ElementAmounts)} {r.TotalCommission}"));
    }

    [Fact]
    public async Task GetDealerRevenueShareReportAddsTheDealersUserName()
    {
        SeedDealerReports();

        var rows = await Get<DealerRevenueShareReportItem>("GetDealerRevenueShareReport");

        // Plan elements are FI and MG: 1001 has 5 under FI and nothing under MG, and 1003 the
        // reverse with 2. 1002 has no plan result and is absent.
        Assert.Equal("1001 north.shop Sub Dealer 5x1,0x0 | 1003  Authorized CSA 0x0,2x1", Rows(rows, r => $"{r.DealerCode} {r.UserName} {r.Channel} {Elements(r.ElementAmounts)}"));
    }

    [Fact]
    public async Task GetDealerEarningsReportItemAsyncSumsThreeMonthsUpToTheLatestRun()
    {
        SeedDealerReports();

        var rows = await Get<DealerEarningsReportItem>("GetDealerEarningsReportItemAsync");

        // Columns count back from each dealer's latest earning month. For 1001 that is April 6,
        // March 1+2=3 and February 4, with January's 8 left out; for 1002 it is January 5, the
        // previous December 7 and November 0.
        Assert.Equal("1001 Sub Dealer 6 3 4 | 1002 Franchise Shop 5 7 0", Rows(rows, r => $"{r.DealerCode} {r.Channel} {r.LastMonthTotalCommission} {r.PreviousMonthTotalCommission} {r.PrePreviousMonthTotalCommission}"));
    }

    [Fact]
    public async Task GetDealerRevenueShareAsyncSumsEachDealersLabelledChannelItemsUpToOne()
    {
        SeedDealerReports();

        var rows = await Get<DealerRevenueShareReportItem>("GetDealerRevenueShareAsync");
        var channel = await Get<DealerRevenueShareReportItem>("GetDealerRevenueShareAsync", new { channel = 3 });

        // 1001's FI items 1 and 3 sum to 4 and are reported as 1, with Activation at 0.5. 1002 has
        // only its FI of 0.25.
        Assert.Equal("1001 North Shop 1 0.5 | 1002 Harbour Shop 0.25 0", Rows(rows, r => $"{r.DealerCode} {r.DealerName} {r.FI} {r.Activation}"));
        // Channel 3 keeps only 1002, whose revenue datum has class 3.
        Assert.Equal("1002", Assert.Single(channel).DealerCode);
    }

    [Fact]
    public async Task DealerReportsPassAFailureOnInsteadOfNull()
    {
        SeedDealerReports();
        using (var seed = service.Extend())
        {
            // Adds Activation and FI results on data with no Activation, and an Earning result for
            // dealer 1099, which no other seeded row has.
            var run = seed.Db.CycleTransactions.First();
            seed.Result(run, seed.Db.Elements.First(e => e.Name == "Activation"), "1003", Approved, 1, seed.Add(new MasterDatum()));
            seed.Result(run, seed.Db.Elements.First(e => e.Name == "FI"), "1002", Approved, 1, seed.Add(new MasterDatum()));
            seed.Result(run, seed.Db.Elements.First(e => e.Name == "Earning"), "1099", Approved, 1);
            seed.Save();
        }

        foreach (var method in new[] { "GetDealersGeneralReport", "GetDealerRevenueShareReport", "GetDealerEarningsReportItemAsync" })
        {
            // Each report is expected to answer 500 rather than a success carrying nulls. Post is
            // used because Call would throw on that status.
            Assert.Equal(HttpStatusCode.InternalServerError, (await service.Post(method)).StatusCode);
        }
    }

    /// <summary>
    /// Argument names such as dateform are sent as written; member defaults to "0001".
    /// </summary>
    private Task<T> Report<T>(string method, string from, string to, string member = "0001")
        => service.Call<T>(method, new { dateform = from, dateto = to, channelMemberCode = member });

    /// <summary>
    /// Pairs payout and target rows by position and keeps only days with a positive amount.
    /// </summary>
    private static string Days(List<PayOutListReport> payouts, List<TargetAchievementReport> targets)
        => Rows(payouts.Zip(targets).Where(p => p.First.Amount > 0), p => $"{p.First.Date} {p.First.Amount} {p.Second.Achievement}");

    [Fact]
    public async Task GetCommissionReportGivesDayRowsInOneMonthAndARowForEachMonthTouchedUnderAnyCulture()
    {
        var days = await Report<CommissionReport>("GetCommissionReport", "2022-07-01", "2022-07-31");
        CommissionReport months;
        // The month request runs with en-GB as the default culture for new threads. The finally
        // block restores the previous default so later tests aren't affected.
        var culture = CultureInfo.DefaultThreadCurrentCulture;
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-GB");
        try
        {
            months = await Report<CommissionReport>("GetCommissionReport", "2022-06-14", "2022-08-11");
        }
        finally
        {
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }

        // A July range gives one row per day, 31 in all.
        Assert.Equal(31, days.PayOutList.Count);
        Assert.Equal("14/07/2022 1 1 | 18/07/2022 1.5 1", Days(days.PayOutList, days.TargetAchievement));
        // 14 June to 11 August touches three months and yields one row for each, dated on the
        // 14th.
        Assert.Equal("14/06/2022 2 1 | 14/07/2022 2.5 2 | 14/08/2022 1 1", Days(months.PayOutList, months.TargetAchievement));
    }

    [Fact]
    public async Task RealTimeCalculationAndChannelMemberPerformancGiveTheReportsFiguresAndMessages()
    {
        var result = await Report<RealTimeCalculationResult>("RealTimeCalculation", "2022-06-14", "2022-08-16");
        var perf = await Report<ChannelMemberPerformanc>("GetChannelMemberPerformanc", "2022-07-13", "2022-07-15");

        // A successful calculation carries a null message. Member 0009, and a September range with
        // no reports, get each endpoint's own message.
        Assert.Equal((null, 5, 7.0, 7.0), (result.Message, result.TotalCommission, result.DueAmount, result.PayOutAmount));
        Assert.Equal("14/07/2022 1 1", Days(perf.PayOutList, perf.TargetAchievement));
        Assert.Equal("Channel Member Code don't have any commission reports", (await Report<RealTimeCalculationResult>("RealTimeCalculation", "2022-06-14", "2022-08-16", "0009")).Message);
        Assert.Equal("Channel Member Code is Not Having any commission reports", (await Report<ChannelMemberPerformanc>("GetChannelMemberPerformanc", "2022-09-01", "2022-09-03")).Message);
    }
}
