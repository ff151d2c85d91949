/*
 * Version codes, each numbered explicitly so stored integers keep their meaning.
 */
namespace PubConsole
{

    public enum Sys_Version
    {
        /// <summary>
        /// 标准
        /// </summary>
        Standard=0,
        HZYP=1,
        MYYP=2,
        BGYP=3,
        SPWJ=4,
        JJJF=5,
        TYYP=6,
        QPWJ=7,
        XBPJ=8,
        YXZP=9,
        XXSP=10,
        BJSP=11,
        TYJC=12,
        /// <summary>
        /// NFCP is 14 though listed before NZYP (13); member order here does not set values.
        /// </summary>
        NFCP=14,
        NZYP=13,
        JDSM=15,
        SGSS=16
    }
}
