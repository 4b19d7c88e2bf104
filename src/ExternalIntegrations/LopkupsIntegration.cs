using EVBERO.CommissionEngine.DummyData;

namespace EVBERO.CommissionEngine.ExternalIntegrations;

/// <summary>The lookup system's answers, from the dummy-data file.</summary>
public static class LopkupsIntegration
{
    public static Task<List<RequesterDto>> GetChannelMembers()
    {
        return Task.FromResult(CommissionDummyData.Data.Requesters);
    }

    /// <summary>The members with those codes (the file keeps no history, so every date sees the same members).</summary>
    public static Task<List<RequesterDto>> GetDirectChannelMembersByCodesAndDate(List<string> codes, DateTime date)
    {
        return Task.FromResult(CommissionDummyData.Data.Requesters.Where(r => codes.Contains(r.Code)).ToList());
    }

    public static Task<List<RequesterClassDto>> GetChannelMemberClass()
    {
        return Task.FromResult(CommissionDummyData.Data.RequesterClasses);
    }

    public static Task<List<LookupDto>> GetSystemRegion()
    {
        return Task.FromResult(CommissionDummyData.Data.Regions);
    }

    public static Task<List<LookupDto>> GetSystemAreas()
    {
        return Task.FromResult(CommissionDummyData.Data.Areas);
    }

    /// <summary>The requests to redeem points.</summary>
    public static Task<List<RedeemRequestDto>> GetSystemChannelMemberCode()
    {
        return Task.FromResult(CommissionDummyData.Data.RedeemRequests);
    }

    /// <summary>
    /// The members of that dealer code, distributor, area, region and segment; a blank code or
    /// distributor, an area of "0" (or blank), and a region or segment of 0 filter nothing.
    /// </summary>
    public static Task<List<RequesterDto>> GetRequesterDetailsWithFilter(string dealerCode, string distributor, string area, int regionId, int segmentId)
    {
        return Task.FromResult(CommissionDummyData.Data.Requesters.Where(r =>
            (string.IsNullOrWhiteSpace(dealerCode) || r.Code == dealerCode)
            && (string.IsNullOrWhiteSpace(distributor) || r.DistributerId.ToString() == distributor)
            && (string.IsNullOrWhiteSpace(area) || area == "0" || r.Address == area)
            && (regionId == 0 || r.RegionID == regionId)
            && (segmentId == 0 || r.SegmentId == segmentId)).ToList());
    }
}
