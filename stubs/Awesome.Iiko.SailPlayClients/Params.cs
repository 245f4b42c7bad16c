// Stand-in for the maker's Awesome.Iiko.SailPlayClients library: the keys of the clients' arguments.
namespace Awesome.Iiko.SailPlayClients.Params
{
    /// <summary>How a guest is identified: wire keys "phone" and "card_number".</summary>
    public enum UserIdParam
    {
        Phone,
        CardNumber
    }

    public enum FromUserParam
    {
        Phone,
        CardNumber
    }

    public enum ToUserParam
    {
        Phone,
        CardNumber
    }

    public enum UpdateUserParam
    {
        FirstName,
        MiddleName,
        LastName,
        /// <summary>String "yyyy-MM-dd".</summary>
        BirthDate,
        /// <summary>A <see cref="Enums.Gender"/>.</summary>
        Gender
    }

    /// <summary>Keys of <c>IPurchaseClient.CreatePurchase</c>: PurchaseID string, Promocode string[], Points int, Purchases List&lt;CartPosition&gt;, AccrualDivider int, Attributes PurchaseAttributes.</summary>
    public enum CreatePurchaseParam
    {
        PurchaseID,
        Promocode,
        Points,
        Purchases,
        AccrualDivider,
        Attributes
    }
}
