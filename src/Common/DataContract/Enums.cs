namespace EVBERO.CommissionEngine.Common.DataContract;

/// <summary>Status of an evaluation result; a cycle or schema whose results differ is Partial.</summary>
public enum StatusEnum
{
    Pending = 1,
    Evaluated = 2,
    UnApproved = 3,
    Approved = 4,
    Rejected = 5,
    Suspensed = 6,
    InvoiceGenerated = 7,
    Archived = 8,
    Refresh = 9,
    Partial = 10
}

/// <summary>Requester (channel member) classes; names are shown with underscores as spaces.</summary>
public enum Requester
{
    Distributor = 1,
    Sub_Dealer = 2,
    Franchise_Shop = 3,
    Authorized_CSA = 4
}

public enum ProductType
{
    Prepaid = 1,
    Postpaid = 2
}

public enum PaymentMethod
{
    BANK_TRANSFER = 1,
    DIRECT_DEBIT_TO_WALLET = 2
}

public enum ActiveStatus
{
    Active = 1
}

public enum LogType
{
    Info = 1
}

public class Enums
{
    public enum PaymentStatusEnum : byte
    {
        Waiting = 1,
        Paid = 2,
        Failed = 3
    }
}
