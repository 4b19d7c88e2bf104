/*
 * Checks the lookup, points and daily-report endpoints against the in-memory test data, without
 * database seeding. The points ledger is shared and changed by redemption calls. The class
 * therefore serialises it when each test's instance is built, and Dispose puts a copy back after
 * the test, so every test starts from the same figures. Helpers cut responses down to tuples or
 * comma-joined dealer codes, so one Equal checks values and order.
 */
using System.Text.Json;
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.DummyData;
using Xunit;

namespace CommissionEngine.Tests;

/// <summary>
/// Lookups, points and the dealer daily report, from TestData.json (MinimumAmount = 100). The points
/// ledger lives in memory for the whole run, so each test puts back the figures it found.
/// </summary>
[Collection("service")]
public class LookupTests : IDisposable
{
    private readonly ServiceFixture service;
    /// <summary>
    /// Taken before the test runs, because xUnit builds a new instance for every test. Serialising
    /// gives a copy that later changes to the live objects cannot alter.
    /// </summary>
    private readonly string ledger = JsonSerializer.Serialize(CommissionDummyData.Data.Points);

    public LookupTests(ServiceFixture service)
    {
        this.service = service;
    }

    public void Dispose()
    {
        // Replaces the ledger with new objects built from the snapshot instead of editing the
        // existing ones.
        CommissionDummyData.Data.Points = JsonSerializer.Deserialize<List<PointsInfoDummyData>>(ledger);
    }

    private async Task<(int, int, int)> Points(string dealerCode)
    {
        var points = await service.Call<PointsInfo>("GetPointsInfo", new { dealerCode });
        // Returned in the order available, reserved, redeemed.
        return (points.AvailablePoints, points.ReservedPoints, points.RedeemedPoints);
    }

    private async Task<string> Report(object filter)
    {
        var items = await service.Call<List<DealerDailyReportItem>>("GetDealerDailyReport", filter);
        // Joins the dealer codes with commas, so a filter test compares one string.
        return string.Join(",", items.Select(i => i.DealerCode));
    }

    private async Task<List<(long, string)>> Lookup(string method)
    {
        return (await service.Call<List<LookupView>>(method)).Select(x => (x.Id, x.Name)).ToList();
    }

    [Fact]
    public async Task GetRequesterClassesListsTheFilesClasses()
    {
        Assert.Equal(new List<(long, string)> { (1, "Prime Distribution"), (2, "Metro Distribution") }, await Lookup("GetRequesterClasses"));
    }

    [Fact]
    public async Task GetRegionsListsTheFilesRegions()
    {
        Assert.Equal(new List<(long, string)> { (1, "North"), (2, "South") }, await Lookup("GetRegions"));
    }

    [Fact]
    public async Task GetAreasListsTheFilesAreas()
    {
        Assert.Equal(new List<(long, string)> { (1, "Downtown"), (2, "Harbour") }, await Lookup("GetAreas"));
    }

    [Fact]
    public async Task GetRequesterDetailsMapsEveryMemberToADealer()
    {
        var dealers = await service.Call<List<DealerView>>("GetRequesterDetails");

        Assert.Equal(new[] { "1001", "1002", "1003", "1004" }, dealers.Select(d => d.Code));
        // The third dealer, 1003.
        var east = dealers[2];
        Assert.Equal((3L, 20L, "Downtown", "East Kiosk", 1L, 2L), (east.ID, east.DistributorID, east.Area, east.Name, east.RegionID, east.SegmentID));
    }

    [Fact]
    public async Task GetRequestedToRedeemPointsListListsTheFilesRequests()
    {
        var requests = await service.Call<List<RedeemRequest>>("GetRequestedToRedeemPointsList");

        Assert.Equal(new[] { (1L, "1001", 300) }, requests.Select(r => (r.ID, r.DealerCode, r.Quantity)));
    }

    [Fact]
    public async Task GetPointsInfoGivesTheDealersFiguresAndZerosForAnUnknownDealer()
    {
        var north = await service.Call<PointsInfo>("GetPointsInfo", new { dealerCode = "1001" });
        var unknown = await service.Call<PointsInfo>("GetPointsInfo", new { dealerCode = "9999" });

        Assert.Equal((1L, "North Shop", 1, 1500, 1200, 0, 300),
            (north.PointID, north.Name, north.TierId, north.TotalPoint, north.AvailablePoints, north.ReservedPoints, north.RedeemedPoints));
        // An unknown dealer gets zeros and a null name rather than an error.
        Assert.Equal((0L, null, 0, 0, 0, 0, 0),
            (unknown.PointID, unknown.Name, unknown.TierId, unknown.TotalPoint, unknown.AvailablePoints, unknown.ReservedPoints, unknown.RedeemedPoints));
    }

    [Fact]
    public async Task RequestPointRedemptionMovesTheAmountFromAvailableToReserved()
    {
        var response = await service.Call<ResponseResult>("RequestPointRedemption", new { dealerCode = "1002", amount = 300 });

        Assert.True(response.IsSuccess);
        // 1002 starts with 800 available. Requesting 300 leaves 500 available and 300 reserved,
        // with nothing redeemed yet.
        Assert.Equal((500, 300, 0), await Points("1002"));
    }

    [Fact]
    public async Task RequestPointRedemptionRefusesLessThanTheMinimumAndAnAmountThatIsNoMultipleOfIt()
    {
        var below = await service.Call<ResponseResult>("RequestPointRedemption", new { dealerCode = "1002", amount = 50 });
        // 250 is above the minimum of 100 but is not a multiple of it.
        var between = await service.Call<ResponseResult>("RequestPointRedemption", new { dealerCode = "1002", amount = 250 });

        Assert.Equal((false, "Requested points must be more than or equal to 100"), (below.IsSuccess, below.ErrorMessage));
        Assert.Equal((false, "Requested points must be a multiple of 100"), (between.IsSuccess, between.ErrorMessage));
        // Neither refused request touched the ledger.
        Assert.Equal((800, 0, 0), await Points("1002"));
    }

    [Fact]
    public async Task RequestPointRedemptionAnswersFalseBeyondTheAvailablePointsAndForAnUnknownDealer()
    {
        // 1003 has only 250 available, so 300 is refused.
        var beyond = await service.Call<ResponseResult>("RequestPointRedemption", new { dealerCode = "1003", amount = 300 });
        var unknown = await service.Call<ResponseResult>("RequestPointRedemption", new { dealerCode = "9999", amount = 100 });

        // This refusal carries no error message, unlike the minimum checks.
        Assert.Equal((false, null), (beyond.IsSuccess, beyond.ErrorMessage));
        Assert.False(unknown.IsSuccess);
        // The refused request left 1003's figures unchanged.
        Assert.Equal((250, 0, 0), await Points("1003"));
    }

    [Fact]
    public async Task SubmitPointRedemptionTurnsReservedPointsIntoRedeemedOnesThatTheDailyReportShows()
    {
        await service.Call<ResponseResult>("RequestPointRedemption", new { dealerCode = "1002", amount = 300 });

        // Submitting turns the 300 reserved points into redeemed ones, leaving 500 available.
        Assert.True(await service.Call<bool>("SubmitPointRedemption", new { agent = "agent", lstRequest = new[] { new { dealerCode = "1002", quantity = 300 } } }));
        Assert.Equal((500, 0, 300), await Points("1002"));
        var item = Assert.Single(await service.Call<List<DealerDailyReportItem>>("GetDealerDailyReport", new { dealer = "1002", area = "0" }));
        Assert.Equal(300, item.TotalRedeemedPoints);
    }

    [Fact]
    public async Task GetDealerDailyReportGivesEveryMembersPointsAndWithSummaryItsDistributor()
    {
        // With summary set, each item also names the member's distributor. Without it, Distributor
        // stays null.
        var items = await service.Call<List<DealerDailyReportItem>>("GetDealerDailyReport", new { area = "0", summary = true });
        var plain = await service.Call<List<DealerDailyReportItem>>("GetDealerDailyReport", new { area = "0" });

        // Every member is listed, 1004 included with zero points.
        Assert.Equal(new[] { ("1001", 300, 1500, "Prime Distribution"), ("1002", 0, 800, "Prime Distribution"), ("1003", 0, 250, "Metro Distribution"), ("1004", 0, 0, "Metro Distribution") },
            items.Select(i => (i.DealerCode, i.TotalRedeemedPoints, i.TotalEarnedPoints, i.Distributor)));
        Assert.All(plain, i => Assert.Null(i.Distributor));
    }

    [Fact]
    public async Task GetDealerDailyReportFiltersMembersByDealerDistributorAreaRegionAndSegment()
    {
        Assert.Equal("1003", await Report(new { dealer = "1003", area = "0" }));
        // Distributor 20 covers 1003 and 1004, the same pair that the summary rows above name as
        // Metro Distribution.
        Assert.Equal("1003,1004", await Report(new { distributor = "20", area = "0" }));
        // An area name other than "0" keeps the members of that area only.
        Assert.Equal("1002,1004", await Report(new { area = "Harbour" }));
        Assert.Equal("1001,1003", await Report(new { area = "0", regionId = 1 }));
        Assert.Equal("1001,1002", await Report(new { area = "0", segmentId = 1 }));
    }
}
