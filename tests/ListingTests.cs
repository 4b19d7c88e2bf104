/*
 * Seeds several commission cycles and checks what each listing endpoint projects from them.
 * SeedCycles builds the base data. SeedCyclesWithASchemaWithoutResults and
 * SeedCyclesWithAnotherSchemaOnTheSim add to it through service.Extend(), which does not reset.
 * Each assertion joins the fields of a row into one string, so a single Equal compares whole rows
 * and their order. Amounts stored as decimals render with three decimals, and the expected strings
 * depend on that.
 */
using System.Text.Json;
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Domain.OT;
using Xunit;
using static EVBERO.CommissionEngine.Common.DataContract.StatusEnum;

namespace CommissionEngine.Tests;

/// <summary>Cycle, schema, summary and SIM listings.</summary>
[Collection("service")]
public class ListingTests
{
    private readonly ServiceFixture service;

    public ListingTests(ServiceFixture service)
    {
        this.service = service;
    }

    /// <summary>
    /// Run 1: schema 1, 1001 Evaluated 5+10+2 (hidden), 1002 Approved 20; dealer schema 2, 1001
    /// Evaluated 30, dealer data of 1001-1003. Run 2: 1003 Approved 7. Run 3: rows of 1001, 1002.
    /// Runs 4-6 today: 1002 Archived, Refresh, Evaluated.
    /// </summary>
    private void SeedCycles()
    {
        using var seed = service.Reset();
        var run1 = seed.Run("Monthly", new DateTime(2026, 11, 30));
        var run2 = seed.Run("Weekly", new DateTime(2026, 11, 28));
        var run3 = seed.Run("Monthly", new DateTime(2026, 10, 15));
        var schema1 = seed.Schema(1, "Activations");
        // The third argument comes back as the schema's BasedOn, "Dealer". Schema 1, without it,
        // reports "Activation".
        var schema2 = seed.Schema(2, "Prepaid target", "Dealer");
        // Ordinals 2, 1 and 3 put Loyalty before Bonus in the column lists. Fee is hidden, so it
        // is left out of summaries and columns but not out of SIM data.
        var bonus = seed.Element(schema1, "Bonus", 2);
        var loyalty = seed.Element(schema1, "Loyalty", 1);
        var fee = seed.Element(schema1, "Fee", 3, hidden: true);
        var target = seed.Element(schema2, "Target", 1);
        // GetAllElement reports this value as Loyalty's lastUpdate.
        loyalty.ModifiedAt = new DateTime(2026, 11, 5, 14, 30, 0);
        // The cycle totals come from these RunSchema amounts and not from the results. Cycle 1 is
        // 37 + 30 = 67, cycle 3 is 12 + 8 = 20, and a dealer filter on 1002 still shows 37 for
        // cycle 1's row, which has no dealer.
        seed.RunSchema(run1, schema1, 37);
        seed.RunSchema(run1, schema2, 30);
        seed.RunSchema(run2, schema1, 7);
        // These rows carry a dealer code, so a dealer filter on 1002 keeps only the row of 8 for
        // cycle 3.
        seed.RunSchema(run3, schema1, 12, "1001");
        seed.RunSchema(run3, schema1, 8, "1002");
        seed.Save();
        // One master datum shared by three results of 1001 makes them a single SIM with three
        // element amounts.
        var datum = seed.Datum("1001");
        seed.Result(run1, loyalty, "1001", Evaluated, 5, datum);
        seed.Result(run1, bonus, "1001", Evaluated, 10, datum);
        seed.Result(run1, fee, "1001", Evaluated, 2, datum);
        // Gives 1002 an earning of 250, which GetCommissionEarningsDetails reports as
        // MonthlyEarnings.
        seed.Result(run1, bonus, "1002", Approved, 20).MasterDatum.EarningCommissionData = new EarningCommissionDatum { Schema = schema1, Amount = 250 };
        seed.Result(run2, bonus, "1003", Approved, 7);
        seed.Result(run3, bonus, "1001", Evaluated, 12);
        seed.Result(run3, bonus, "1002", Approved, 8);
        // Three runs of today with one 1002 result each. Only the Archived and Refresh ones count
        // as pending cycles.
        foreach (var status in new[] { Archived, Refresh, Evaluated })
        {
            var today = seed.Run("Daily", DateTime.Today.AddHours(10));
            seed.RunSchema(today, schema1, 4);
            seed.Result(today, bonus, "1002", status, 4);
        }
        var targetDatum = seed.Datum("1001");
        seed.Result(run1, target, "1001", Evaluated, 30, targetDatum);
        seed.Save();
        // Set after the first save and stored by the final Save. GetCommissionEarningsDetails then
        // reports this cycle's name, "Monthly", for schema 1.
        schema1.Cycle = run1.Cycle;
        // Dealer 1001 has 120 customers against a target of 100, so it counts as achieved. 1002
        // (40 against 80) and 1003 (10 against 60) do not.
        DealerData(seed, targetDatum, 120, 100);
        DealerData(seed, seed.Datum("1002"), 40, 80);
        DealerData(seed, seed.Datum("1003"), 10, 60);
        // Only the row with IsValid set is listed by GetTotalBillPayment.
        seed.Add(new HbborderPaymentHistorySchema { Name = "Valid", IsValid = true });
        seed.Add(new HbborderPaymentHistorySchema { Name = "Old" });
        seed.Save();
    }

    /// <summary>
    /// Takes the dealer code from the datum's activating dealer and always files the row under
    /// transaction 1 and schema 2. TotalRecharges is twice the customer base, so 120 customers give
    /// 240.
    /// </summary>
    private static void DealerData(Seed seed, MasterDatum datum, int customers, decimal target)
    {
        seed.Add(new DealerCommissionDatum
        {
            DealerCode = datum.Activation.ActivatedBy, MasterDatum = datum, CommissionTransactionId = 1, SchemaId = 2,
            CustomerBase = customers, PrepaidTarget = target, PostpaidTarget = 1, TotalRecharges = customers * 2
        });
    }

    private Task<List<T>> List<T>(string method, object arguments = null) => service.Call<List<T>>(method, arguments);

    /// <summary>
    /// The cycle transaction is fixed at 1. The flag name is spelled as the endpoint expects.
    /// </summary>
    private Task<List<CommissionSumary>> Summary(long schemaId, bool includeNonAchived = false) =>
        List<CommissionSumary>("GetCommissionSummary", new { schemaId, commissionCycleTransactionId = 1, includeNonAchived });

    /// <summary>
    /// The window covers runs 1 to 3 but not today's runs. With approvalStatus 0 the first test
    /// below gets all three cycles.
    /// </summary>
    private Task<List<CommissionCycleView>> Cycles(int approvalStatus, string dealerCode = null)
    {
        return List<CommissionCycleView>("GetCommissionCycles", new
        {
            dateFrom = new DateTime(2026, 10, 1), dateTo = new DateTime(2026, 11, 30), approvalStatus, dealerCode, area = "0"
        });
    }

    [Fact]
    public async Task GetCommissionCyclesGivesSchemataTotalAndSharedStatusOrPartial()
    {
        SeedCycles();

        var cycles = await Cycles(0);

        // Cycle 1 mixes Evaluated and Approved results, so it shows Partial. Cycle 2 has only
        // Approved results, so it shows that shared status.
        Assert.Equal(new[] { "1 Monthly 2 67.000 Partial", "2 Weekly 1 7.000 Approved", "3 Monthly 2 20.000 Partial" },
            cycles.Select(c => $"{c.CommissionCycleId} {c.Name} {c.NumberOfSchemata} {c.CommissionCycleTotal} {c.Status}"));
    }

    [Fact]
    public async Task GetCommissionCyclesKeepsOnlyCyclesOfTheApprovalStatus()
    {
        SeedCycles();

        Assert.Equal(new long[] { 2 }, (await Cycles((int)Approved)).Select(c => c.CommissionCycleId));
        Assert.Equal(new long[] { 1, 3 }, (await Cycles((int)Partial)).Select(c => c.CommissionCycleId));
    }

    [Fact]
    public async Task GetCommissionCyclesDealerFilterKeepsThatDealersCyclesAndRows()
    {
        SeedCycles();

        // Dealer 1003 has results only in run 2.
        var weekly = await Cycles(0, "1003");
        var harbour = await Cycles(0, "1002");

        Assert.Equal(new long[] { 2 }, weekly.Select(c => c.CommissionCycleId));
        // For 1002, each cycle counts one schema. Cycle 3 keeps only 1002's own row of 8.
        Assert.Equal(new[] { "1 1 37.000", "3 1 8.000" }, harbour.Select(c => $"{c.CommissionCycleId} {c.NumberOfSchemata} {c.CommissionCycleTotal}"));
    }

    /// <summary>Adds rows of a schema without results to run 1 and to a run of today.</summary>
    private void SeedCyclesWithASchemaWithoutResults()
    {
        SeedCycles();
        using var seed = service.Extend();
        var schema = seed.Schema(3, "No results");
        // The key is a long, hence 1L.
        seed.RunSchema(seed.Db.CycleTransactions.Find(1L), schema, 0);
        seed.RunSchema(seed.Run("Daily", DateTime.Today.AddHours(11)), schema, 0);
        seed.Save();
    }

    [Fact]
    public async Task GetPendingCommissionCyclesListsOnlyArchivedAndRefreshCycles()
    {
        SeedCyclesWithASchemaWithoutResults();

        var cycles = await List<CommissionCycleView>("GetPendingCommissionCycles");

        // Only the Archived and Refresh runs of today are listed, each with one schema at 4. The
        // new schema without results is not counted, and its run of today does not appear.
        Assert.Equal(new[] { "Archived 4.000 1 10:00:00", "Refresh 4.000 1 10:00:00" },
            cycles.Select(c => $"{c.Status} {c.CommissionCycleTotal} {c.NumberOfSchemata} {c.ExecutionDate}"));
    }

    [Fact]
    public async Task GetAllSchemasPerCommissionCycleSumsEachSchemasDealers()
    {
        SeedCycles();

        var schemas = await List<CommissionSchemaView>("GetAllSchemasPerCommissionCycle", new { commissionCycleId = 1 });

        // Dealers lists each dealer with a result under the schema, comma separated.
        Assert.Equal(new[] { "Activations North Activation rules Partial 37.000 1001,1002", "Prepaid target North Dealer rules Evaluated 30.000 1001" },
            schemas.Select(s => $"{s.Name} {s.Regions} {s.CalculationSpecification} {s.CommissionCycleSchemaStatus} {s.SchemaTotal} {s.Dealers}"));
    }

    [Fact]
    public async Task GetCommissionCycleSchemasFollowsADealerSchemaWithItsNonAchivedRow()
    {
        SeedCyclesWithASchemaWithoutResults();

        var schemas = await List<CommissionSchemaView>("GetCommissionCycleSchemas", new { commissionCycleId = 1, includeNonAchived = true });

        // includeNonAchived adds a second row for the dealer schema with the two non-achieved
        // dealers (1002 and 1003) and a total of 0. Schema 3, which has no results, is not listed.
        Assert.Equal(new[] { "1 Partial 2 37.000 Activation", "2 Evaluated 1 30.000 Dealer", "2 Non Achived 2 0.000 Dealer" },
            schemas.OrderBy(s => s.SchemaId).Select(s => $"{s.SchemaId} {s.Status} {s.NumberOfMerchants} {s.Total} {s.BasedOn}"));
        // Adds a dealer-specific row for 1001 under schema 2, a target result for 1002 and more
        // dealer data for 1001, so the dealer-filtered call below has rows to count.
        using (var seed = service.Extend())
        {
            var target = seed.Db.Elements.First(e => e.Name == "Target");
            seed.RunSchema(seed.Db.CycleTransactions.Find(1L), target.Schema, 30, "1001");
            seed.Result(seed.Db.CycleTransactions.Find(1L), target, "1002", Evaluated, 3);
            DealerData(seed, seed.Datum("1001"), 5, 50);
            seed.Save();
        }
        var dealer = await List<CommissionSchemaView>("GetCommissionCycleSchemas", new { commissionCycleId = 1, dealerCode = "1001", includeNonAchived = true });
        Assert.Equal(new[] { "Evaluated 2", "Non Achived 1" }, dealer.Select(s => $"{s.Status} {s.NumberOfMerchants}"));
    }

    [Fact]
    public async Task GetCommissionSummaryGivesEachDealersVisibleElementsStatusAndTotal()
    {
        SeedCycles();

        var summary = await Summary(1);

        // Each dealer gets one amount per visible element in the same order, with 0 where it has
        // no result. 1002 has only a Bonus result, and hidden Fee is left out of 1001's total: 10
        // + 5 = 15 rather than 17.
        Assert.Equal(new[] { "1001 Evaluated 10,5 15", "1002 Approved 20,0 20" },
            summary.Select(s => $"{s.Code} {s.Status} {string.Join(",", s.SumaryElements.Select(e => e.Amount))} {s.TotalCommissionAmount}"));
    }

    [Fact]
    public async Task GetCommissionSummaryGivesTargetsOfAchievedAndNonAchievedDealers()
    {
        SeedCycles();

        var achieved = await Summary(2);
        var nonAchieved = await Summary(2, true);

        // The achieved row shows target 100, achievements 120 and the result amount of 30.
        Assert.Equal(new[] { "1001 100 120 30" }, achieved.Select(s => $"{s.Code} {s.Target} {s.Achievements} {s.TotalCommissionAmount}"));
        // Non-achieved rows have a total of 0 and an empty status, hence the trailing space.
        Assert.Equal(new[] { "1002 80 40 0 ", "1003 60 10 0 " },
            nonAchieved.Select(s => $"{s.Code} {s.Target} {s.Achievements} {s.TotalCommissionAmount} {s.Status}"));
    }

    [Fact]
    public async Task GetCommissionSummaryColumnsOrdersElementsByOrdinalAndDropsThemForNonAchieved()
    {
        SeedCycles();

        var columns = await service.Call<ElementView>("GetCommissionSummaryColumns", new { schemaId = 1 });
        var nonAchieved = await service.Call<ElementView>("GetCommissionSummaryColumns", new { schemaId = 2, includeNonAchived = true });

        // Visible elements follow their ordinals, and Fee is absent. For non-achieved rows, the
        // Status and element columns are dropped.
        Assert.Equal(new[] { "Code", "Status", "Distributor", "Loyalty", "Bonus", "Total Commission Amount" }, columns.Name);
        Assert.Equal(new[] { "Code", "Distributor", "Total Commission Amount" }, nonAchieved.Name);
    }

    [Fact]
    public async Task GetCommissionSummaryDetailsColumnsStartsWithTheAccount()
    {
        SeedCycles();

        var columns = await service.Call<ElementView>("GetCommissionSummaryDetailsColumns", new { schemaId = 1 });

        Assert.Equal(new[] { "Account No", "Loyalty", "Bonus" }, columns.Name);
    }

    /// <summary>Gives the SIM of 1001's run 1 results a result of another schema with a shared element name.</summary>
    private void SeedCyclesWithAnotherSchemaOnTheSim()
    {
        SeedCycles();
        using var seed = service.Extend();
        // Dealer 1001's run 1 result of schema 1, whose master datum is the shared SIM.
        var result = seed.Db.EvaluationResults.First(r => r.Dealer == "1001" && r.CycleTransactionID == 1 && r.SchemaID == 1);
        // A schema 3 element also named "Bonus" on the same SIM, with amount 40.
        seed.Result(result.CycleTransaction, seed.Element(seed.Schema(3, "Bonus plan"), "Bonus", 1), "1001", Evaluated, 40, result.MasterDatum);
        seed.Save();
    }

    [Fact]
    public async Task GetCommissionDataGivesTheDealersSimsWithAllAmounts()
    {
        SeedCyclesWithAnotherSchemaOnTheSim();

        var sims = await List<CommissionSIMPack>("GetCommissionData", new { commissionCycle = 1, schemaId = 1, dealer = "1001" });

        // Only schema 1's amounts are given, hidden Fee included. Schema 3's Bonus of 40 neither
        // replaces nor adds to the entry of the same name.
        Assert.Equal(new[] { "Loyalty 5", "Bonus 10", "Fee 2" }, Assert.Single(sims).ElementAmounts.Select(e => $"{e.Key} {e.Value.Amount}"));
    }

    [Fact]
    public async Task GetCommissionSimsPackGivesEveryDealersSims()
    {
        SeedCyclesWithAnotherSchemaOnTheSim();

        var sims = await List<CommissionSIMPack>("GetCommissionSimsPack", new { commissionCycle = 1, schemaId = 1 });

        // 1001's SIM has three schema 1 amounts, and 1002's single result gives one.
        Assert.Equal(new[] { "1001 Sub Dealer 3", "1002 Sub Dealer 1" }, sims.Select(s => $"{s.ActivationDealerCode} {s.SalesChannel} {s.ElementAmounts.Count}"));
    }

    [Fact]
    public async Task GetDealerCommissionDetailsListsAchievedDealersOrAllWithNonAchieved()
    {
        SeedCycles();

        var achieved = await List<CommissionDealerData>("GetDealerCommissionDetails", new { commissionCycleTransactionID = 1, schemaID = 2 });
        var all = await List<CommissionDealerData>("GetDealerCommissionDetails", new { commissionCycleTransactionID = 1, schemaID = 2, includeNonAchived = true });

        // Without the flag only the achieved dealer is listed, with 240 recharges (120 × 2).
        Assert.Equal(new[] { "1001 120 240" }, achieved.Select(d => $"{d.DealerCode} {d.CustomerBaseCount} {d.TotalRecharges}"));
        // Sorted here because the order of the full list is not asserted.
        Assert.Equal(new[] { "1001", "1002", "1003" }, all.Select(d => d.DealerCode).Order());
    }

    [Fact]
    public async Task GetCommissionEarningsDetailsGivesTheDealersEarningAndCommission()
    {
        SeedCycles();

        var details = await List<DealerEarningDetails>("GetCommissionEarningsDetails", new { schemaId = 1, commissionCycleTransactionId = 1, dealerCode = "1002" });

        // The earning comes from the seeded earning data (250) and the commission from 1002's
        // result (20).
        Assert.Equal(new[] { "1002 Activations Monthly 250 20" }, details.Select(d => $"{d.DealerCode} {d.Schema} {d.Cycle} {d.MonthlyEarnings} {d.CommissionAmount}"));
    }

    [Fact]
    public async Task GetAllSchemasListsEverySchema()
    {
        SeedCycles();

        var schemas = await List<LookupView>("GetAllSchemas");

        Assert.Equal(new[] { "1 Activations", "2 Prepaid target" }, schemas.Select(s => $"{s.Id} {s.Name}").Order());
    }

    [Fact]
    public async Task GetAllElementListsAllOrFindsOneByForeignNameOrId()
    {
        SeedCycles();

        var all = await service.Call<JsonElement>("GetAllElement");
        // The name searched for differs from the element's own name and is still expected to find
        // the Loyalty element.
        var byName = await service.Call<JsonElement>("GetAllElement", new { name = "Loyalty tax" });
        // Looks up the fourth entry by its value and expects the same JSON back.
        var byId = await service.Call<JsonElement>("GetAllElement", new { id = all[3].GetProperty("value").GetInt64() });

        Assert.Equal(4, all.GetArrayLength());
        Assert.Equal("Loyalty 05/11/2026 14:30:00", $"{byName.GetProperty("label")} {byName.GetProperty("lastUpdate")}");
        Assert.Equal(all[3].GetRawText(), byId.GetRawText());
    }

    [Fact]
    public async Task GetTotalBillPaymentListsOnlyValidSchemas()
    {
        SeedCycles();

        var schemas = await List<HbborderPaymentHistorySchema>("GetTotalBillPayment");

        Assert.Equal("Valid", Assert.Single(schemas).Name);
    }
}
