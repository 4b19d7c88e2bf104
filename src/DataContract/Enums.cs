namespace EVBERO.CommissionEngine.BackendAPIs.DataContract;

public enum ReportGroupTypeEnum
{
    DealerDate = 1,
    DateDealerStatus = 2,
    DateStatus = 3,
    DateOnly = 4,
    DateTotalSummary = 5
}

public enum ActivityTypeEnums
{
    Activation = 1,
    SCR = 2,
    PPV = 3,
    Recontract = 4
}

/// <summary>Evaluation result statuses as the reports name them; Approved is 4, as in StatusEnum.</summary>
public enum StatusesEnum
{
    Approved = 4
}

/// <summary>Schema IDs of the plans that have a report of their own.</summary>
public enum PlansIDEnum
{
    DummyPlan = 9
}
