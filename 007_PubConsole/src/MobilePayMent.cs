/*
 * Two mobile payment codes with explicit values 0 and 1.
 */
namespace PubConsole
{
   public enum MobilePayMent
    {
        ZFB=0,
        WXZ=1

    }
}
