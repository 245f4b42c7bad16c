/*
 * Keys and display names of the SailPlay discount and payment systems, plus the PIN the plugin
 * authenticates front operations with.
 */
namespace SailPlayPlugin
{
    public static class Consts
    {
        public const string SailPlayDiscountSystemKey = "sailplay discount";

        public const string SailPlayDiscountSystemName = "SailPlay discount";

        public const string SailPlaySystemKey = "sailplaypay";

        public const string SailPlaySystemName = "SailPlay Pay";

        public const string IikoUserPin = "<iiko-user-pin>";
    }
}
