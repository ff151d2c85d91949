/*
 * Four mobile pay kinds, with TOT as the default value 0.
 */
namespace PubConsole
{

    public enum MobilePayType
    {
        TOT,
        ORD,
        VipRecharge,
        VipStored
    }
}
