// The service's own protocol with head office: the rows each download kind carries (class name =
// DownloadType name), and the day-end rows uploaded.
using System;
using System.Collections.Generic;

namespace EVMETOR.SH.Trans.Contracts.DTO.Trans
{
    public class Branch
    {
    }

    public class DualSetting
    {
    }

    public class IntegralRuleCollection
    {
    }

    public class VipSetParameter
    {
    }

    public class ItemPrice
    {
    }

    public class PlusItemData
    {
    }

    public class PlusVipMaster
    {
    }

    public class PlusVip
    {
    }

    public class PosFlow
    {
    }

    public class PosSale
    {
    }

    public class PosPay
    {
    }

    public class SysParameter
    {
    }

    public class VipSysParameter
    {
    }

    public class VipDeductPlan
    {
    }

    public class VipDeductPlanDetail
    {
    }

    public class VipRebatePlan
    {
    }

    public class VipRebatePlanDetail
    {
    }

    public class VipRebatePlanBranch
    {
    }

    public class WddRepairPayway
    {
    }

    public class WXOrderShareCard
    {
    }

    public class ItemData
    {
    }

    public class StockPriceData
    {
    }

    public class Daysum : IncrementUploadData
    {
        public const string TABLE_NAME = "t_rm_daysum";
    }

    public class CasherDaysum : IncrementUploadData
    {
        public const string TABLE_NAME = "t_rm_casher_daysum";
    }

    public class SalemanDaysum : IncrementUploadData
    {
        public const string TABLE_NAME = "t_rm_saleman_daysum";
    }
}
