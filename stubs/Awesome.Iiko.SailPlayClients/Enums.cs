// Stand-in for the maker's Awesome.Iiko.SailPlayClients library: the enums the plug-in uses.
namespace Awesome.Iiko.SailPlayClients.Enums
{
    public enum ResponceStatus
    {
        Error,
        Ok
    }

    public enum Gender
    {
        None,
        Male,
        Female
    }
}
