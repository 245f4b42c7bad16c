/*
 * Settings contract for the plugin: feature switches, a PIN code, the SailPlay and update server
 * addresses, and the store department id and key.
 */
namespace SailPlayPlugin.App.Interfaces
{
    public interface IPluginConfig
    {
        bool EnabledBonusWriteOff { get; set; }
        bool EnabledChequeProcessor { get; set; }
        bool EnabledMtsPremium { get; set; }
        bool IsEnabledExtendedLogging { get; set; }
        bool IsEnabledPhoneCheckinSmsVerefication { get; set; }
        int PinCode { get; set; }
        string SailPlayServer { get; set; }
        int StoreDepartmentId { get; set; }
        int StoreDepartmentKey { get; set; }
        string UpdateServer { get; set; }
    }
}
