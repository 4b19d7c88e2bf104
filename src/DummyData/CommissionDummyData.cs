/*
 * Serves channel members, lookups, points, users and dealer histories from one JSON file. The file
 * is read and deserialized once, on the first access to Data, and every later call shares that
 * same object graph. Changes to it, such as points ledger updates, live only for the life of the
 * process and are never written back. Ledger reads and updates take a single lock, so a
 * reservation's check and subtraction cannot interleave with another ledger call.
 */
using System.Globalization;
using EVBERO.CommissionEngine.DummyData.ProfileIntegration;
using Newtonsoft.Json;

namespace EVBERO.CommissionEngine.DummyData;

/// <summary>
/// The data that stands in for the operator's other systems (channel members, lookups, points,
/// users and the dealers' histories), loaded once from the JSON file at DummyDataPath, or from
/// DummyData.json beside this code when that variable is unset. Points are a ledger kept in memory.
/// </summary>
public static class CommissionDummyData
{
    private static readonly Lazy<DummyDataFile> data = new Lazy<DummyDataFile>(() =>
    {
        // An empty variable counts as unset and falls back to the default path.
        var path = Environment.GetEnvironmentVariable("DummyDataPath");
        if (string.IsNullOrEmpty(path))
        {
            path = Path.Combine(AppContext.BaseDirectory, "DummyData", "DummyData.json");
        }
        // Lazy's default mode runs this factory once even under concurrent first access. If the
        // read or parse throws, the exception is cached and every later access to Data rethrows
        // it.
        return JsonConvert.DeserializeObject<DummyDataFile>(File.ReadAllText(path));
    });
    /// <summary>
    /// Guards the Points entries that the ledger methods read and change.
    /// </summary>
    private static readonly object ledgerLock = new object();

    public static DummyDataFile Data => data.Value;

    public static List<RequesterDto> GetRequesterDetails()
    {
        // Returns the shared list itself, so a caller that changes it changes Data.
        return Data.Requesters;
    }

    /// <summary>The dealer's points; an unknown dealer has zeros.</summary>
    public static PointsInfoDummyData GetPointsInfo(string dealerCode)
    {
        lock (ledgerLock)
        {
            // Returns the live ledger entry, which later redemptions can change after the lock is
            // released. An unknown dealer gets a new zeroed object that is not added to Points, so
            // changing it has no effect.
            return Data.Points.FirstOrDefault(p => p.DealerCode == dealerCode) ?? new PointsInfoDummyData { DealerCode = dealerCode };
        }
    }

    /// <summary>Moves amount from the dealer's available points to reserved; false when too few are available.</summary>
    public static bool RequestPointRedemption(string dealerCode, int amount)
    {
        lock (ledgerLock)
        {
            var points = Data.Points.FirstOrDefault(p => p.DealerCode == dealerCode);
            // The first entry with a matching DealerCode is used. For example, with 50 available,
            // a request for 30 leaves 20 available and 30 reserved. A request for 60 returns false
            // and changes nothing.
            if (points == null || points.AvailablePoints < amount)
            {
                return false;
            }
            points.AvailablePoints -= amount;
            points.ReservedPoints += amount;
            return true;
        }
    }

    /// <summary>Turns every reserved point into a redeemed one.</summary>
    public static bool SubmitPointRedemption()
    {
        lock (ledgerLock)
        {
            // Acts on every dealer at once, not on one, and always returns true. For example,
            // reserved 30 and redeemed 5 become reserved 0 and redeemed 35; TotalPoint and
            // AvailablePoints are left unchanged.
            foreach (var points in Data.Points)
            {
                points.RedeemedPoints += points.ReservedPoints;
                points.ReservedPoints = 0;
            }
            return true;
        }
    }

    /// <summary>The dealer's records whose Date falls in the range, both days included.</summary>
    public static List<Dictionary<string, string>> GetDealerRecords(List<Dictionary<string, string>> records, DateTime fromDate, DateTime toDate, string dealerCode)
    {
        // Every record must have DealerCode and Date keys, or the indexer throws
        // KeyNotFoundException. Because the dealer filter runs first, only that dealer's dates are
        // parsed, and a date that cannot be parsed throws FormatException. Both sides are compared
        // by .Date, so a record late on toDate's day is still included.
        return records.Where(r => r["DealerCode"] == dealerCode)
            .Where(r => DateTime.Parse(r["Date"], CultureInfo.InvariantCulture).Date is var date && date >= fromDate.Date && date <= toDate.Date)
            .ToList();
    }
}

public class DummyDataFile
{
    /// <summary>
    /// Newtonsoft keeps these initializers when a property is absent from the file, so a missing
    /// section becomes an empty list.
    /// </summary>
    public List<RequesterDto> Requesters { get; set; } = new List<RequesterDto>();
    public List<RequesterClassDto> RequesterClasses { get; set; } = new List<RequesterClassDto>();
    public List<LookupDto> Regions { get; set; } = new List<LookupDto>();
    public List<LookupDto> Areas { get; set; } = new List<LookupDto>();
    public List<RedeemRequestDto> RedeemRequests { get; set; } = new List<RedeemRequestDto>();
    public List<PointsInfoDummyData> Points { get; set; } = new List<PointsInfoDummyData>();
    public List<UserDto> Users { get; set; } = new List<UserDto>();
    /// <summary>
    /// The history lists are string dictionaries. GetDealerRecords reads their DealerCode and Date
    /// keys.
    /// </summary>
    public List<Dictionary<string, string>> UpgradeHistories { get; set; } = new List<Dictionary<string, string>>();
    public List<Dictionary<string, string>> PaymentHistories { get; set; } = new List<Dictionary<string, string>>();
    public List<Dictionary<string, string>> OrderHistories { get; set; } = new List<Dictionary<string, string>>();
}

/// <summary>A channel member (requester).</summary>
public class RequesterDto
{
    public long Id { get; set; }
    public long RequesterId { get; set; }
    public string Code { get; set; }
    public string ChannelMemberId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public long DistributerId { get; set; }
    public string Address { get; set; }
    public long RegionID { get; set; }
    public long SegmentId { get; set; }
    public int RequesterClassId { get; set; }
}

public class RequesterClassDto
{
    public long Id { get; set; }
    public string Name { get; set; }
    public List<long> DistrictIds { get; set; } = new List<long>();
}

public class LookupDto
{
    public long Id { get; set; }
    public string Name { get; set; }
}

public class RedeemRequestDto
{
    public long ID { get; set; }
    public string DealerCode { get; set; }
    public int Quantity { get; set; }
}

public class PointsInfoDummyData
{
    /// <summary>
    /// The key the ledger methods match on; with duplicate codes, only the first entry is ever
    /// used.
    /// </summary>
    public string DealerCode { get; set; }
    public long PointID { get; set; }
    public string Name { get; set; }
    public int TierId { get; set; }
    public int TotalPoint { get; set; }
    public int AvailablePoints { get; set; }
    public int ReservedPoints { get; set; }
    public int RedeemedPoints { get; set; }
    public object ExtensionData { get; set; }
}
