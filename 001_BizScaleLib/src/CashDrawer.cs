/*
 * Cash drawer contract: open it, or open it and wait until it closes.
 */
namespace BizScaleLib
{
    public abstract class CashDrawer : Device
    {
        public abstract int OpenDrawer();
        public abstract int OpenDrawerAndWaitForClose(int beepTimeout, int beepFrequency, int beepDuration, int beepDelay);
    }
}
