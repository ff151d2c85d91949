/*
 * List kinds, explicitly numbered from 0 (BranchNo) to 20 (SizeGroup).
 */
namespace PubConsole
{

    public enum CombListFlag
    {
        /// <summary>
        /// None is -1, so an uninitialised value defaults to BranchNo (0), not to None.
        /// </summary>
        None = -1,
        BranchNo = 0,
        Custom = 1,
        Supply = 2,
        Opertor = 3,
        ClsNo = 4,
        BrandNo = 5,
        ItemType = 6,
        SubNoType = 7,
        Metrial = 8,
        Season = 9,
        Unit = 10,
        ReturnRate = 11,
        Region = 12,
        SaleMan = 13,
        CardID = 14,
        CardNo = 15,
        VipName = 16,
        BeginDate = 17,
        EndDate = 18,
        ColorGroup = 19,
        SizeGroup = 20
    }
}
