namespace BizScaleLib.Scales
{
    public enum SCALE_ERROR
    {
        NO_ERROR = 0,
        STABLE = 1,
        UNSTABLE = 2,
        UNDER_FLOW = 3,
        OVER_FLOW = 4,
        ZERO_WEIGHT = 5
    }
}
