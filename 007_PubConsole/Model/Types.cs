using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 表格列的全系统格式化类型 (None: 不格式化)
    /// </summary>
    public enum GlobalFormatType
    {
        None,
        Date,
        DateTime,
        Quantity,
        Price,
        Money,
        Percent,
        Rate
    }

    /// <summary>
    /// 查询框(编码选择)的查询种类
    /// </summary>
    public enum SearchCodeFlag
    {
        ALLBranchNO,
        APToBranchNo,
        AllSupply,
        AllVipList,
        BabyItemNo,
        BaseCodeIN,
        BaseCodeOO,
        BeginDate,
        BranchArea,
        BranchCustom,
        BranchNo,
        BranchSysParam,
        BrandNo,
        CHSelectCH,
        CRSelectYPSheetNO,
        CardID,
        CardNo,
        CheckNo,
        CheckNoApp,
        ClsNo,
        ClsPP,
        Custom,
        CustomAccount,
        CustomValiad,
        CustomerArea,
        DISelectDOSheetNO,
        DIToBranchNO,
        DOSelectAPSheetNO,
        DOSelectDYSheetNO,
        DOSelectMDSheetNO,
        DOSelectPISheetNO,
        DOToBranchNO,
        DYToBranchNo,
        EndDate,
        FranBranchCustom,
        GiftClass,
        GiftType,
        GiftTypeBranch,
        ItemNo,
        ItemSubno,
        Opertor,
        OpertorAll,
        POListForPI,
        PayWay,
        PlaceNo,
        PosNoSavPayWay,
        PosPayWay,
        PosSysParam,
        PromBranch,
        PromFPlan,
        PromPlan,
        PromRptBranch,
        PromSpec,
        PromSupply,
        PromVipType,
        PromVipType2,
        PubGiftType,
        ROSelectDISheetNO,
        SOListForSS,
        SSListForSO,
        SaleMan,
        SaleTask,
        SaleVip,
        SaleWay,
        Season,
        StockNo,
        SubBranchNO,
        Supply,
        SupplyAccount,
        SupplyArea,
        SupplyValiad,
        TransNo,
        VipList,
        VipName,
        VipSpe1,
        VipSpe10,
        VipSpe2,
        VipSpe3,
        VipSpe4,
        VipSpe5,
        VipSpe6,
        VipSpe7,
        VipSpe8,
        VipSpe9,
        VipStoredBABYNAME,
        VipStoredCUSTOMNAME,
        VipStoredCUSTOMNO,
        VipStoredItem,
        VipStoredList,
        VipStoredNormal,
        VipStoredPHONE,
        VipStoredSHEETNO,
        VipStoredServerType,
        VipStoredType,
        VipType
    }

    /// <summary>
    /// 窗体的功能权限 (默认都有)
    /// </summary>
    public class FuncMode
    {
        public bool GrantEdit = true;
        public bool GrantApprove = true;
    }

    /// <summary>
    /// 下拉项
    /// </summary>
    public class ListItem
    {
        public ListItem(string id, string name)
        {
            ID = id;
            Name = name;
        }

        public string ID { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// 翻页事件参数
    /// </summary>
    public class PagingEventArg
    {
        public PagingEventArg(int pageIndex, string sortName, string direction)
        {
            PageIndex = pageIndex;
            SortName = sortName;
            Direction = direction;
        }

        public int PageIndex { get; private set; }
        public string SortName { get; private set; }
        public string Direction { get; private set; }
    }

    /// <summary>
    /// 选择商品回调参数
    /// </summary>
    public class SelectItemEventArgs : System.EventArgs
    {
        public SelectItemEventArgs(System.Collections.Generic.List<DataGridViewRow> rows)
        {
            DataGridViewRows = rows;
        }

        public System.Collections.Generic.List<DataGridViewRow> DataGridViewRows { get; private set; }
    }

    /// <summary>
    /// 数字框上下按钮绘制参数
    /// </summary>
    public class UpDownButtonPaintEventArgs : PaintEventArgs
    {
        public UpDownButtonPaintEventArgs(Graphics graphics, Rectangle clipRect) : base(graphics, clipRect)
        {
        }
    }

    /// <summary>
    /// 连接查询的结果包装
    /// </summary>
    public class MatchedGift<T>
    {
        public T gift;

        public MatchedGift(T gift)
        {
            this.gift = gift;
        }
    }

    /// <summary>
    /// 表格列定义
    /// </summary>
    public class DataColumnParm
    {
        public DataColumnParm()
        {
        }

        public DataColumnParm(string columnName, string headText)
        {
            ColumnName = columnName;
            HeadText = headText;
        }

        public DataColumnParm(string columnName, string headText, int width) : this(columnName, headText)
        {
            Width = width;
        }

        public DataColumnParm(string columnName, string headText, int width, bool isVisiable) : this(columnName, headText, width)
        {
            IsVisiable = isVisiable;
        }

        public DataColumnParm(string columnName, string headText, int width, AlignmentMethod direction) : this(columnName, headText, width)
        {
            Direction = direction;
        }

        public DataColumnParm(string columnName, string headText, int width, ColumnControl columnCtl, string globalFormatString) : this(columnName, headText, width)
        {
            ColumnCtl = columnCtl;
            GlobalFormatString = globalFormatString;
            IsReadonly = columnCtl != ColumnControl.CheckBox;
        }

        public DataColumnParm(string columnName, string headText, int width, AlignmentMethod direction, GlobalFormatType globalFormat, PriceGrantType priceGrant) : this(columnName, headText, width, direction)
        {
            GlobalFormat = globalFormat;
            PriceGrant = priceGrant;
        }

        public DataColumnParm(string columnName, string headText, int width, AlignmentMethod direction, bool isVisiable, GlobalFormatType globalFormat, PriceGrantType priceGrant, bool isSum, bool isReadonly, bool isPrint)
            : this(columnName, headText, width, direction, globalFormat, priceGrant)
        {
            IsVisiable = isVisiable;
            IsSum = isSum;
            IsReadonly = isReadonly;
            IsPrint = isPrint;
        }

        public string ColumnName { get; set; }
        public string HeadText { get; set; }
        public int Width { get; set; } = 100;
        public AlignmentMethod Direction { get; set; } = AlignmentMethod.Left;
        public bool IsVisiable { get; set; } = true;
        public bool IsReadonly { get; set; } = true;
        public bool IsSum { get; set; }
        public decimal SumDec { get; set; }
        public ColumnControl ColumnCtl { get; set; } = ColumnControl.TextBox;
        public GlobalFormatType GlobalFormat { get; set; } = GlobalFormatType.None;
        public string GlobalFormatString { get; set; } = "";
        public DataTable DtData { get; set; }
        public PriceGrantType PriceGrant { get; set; } = PriceGrantType.None;
        /// <summary>
        /// 新增计算列的表达式
        /// </summary>
        public string CalculateType { get; set; } = "";
        public bool IsNewColumn { get; set; }
        public bool IsPrint { get; set; } = true;
        public bool IsStatus { get; set; }
        /// <summary>
        /// 状态格式化: status="1,2,3" text="草稿,新增,审核"
        /// </summary>
        public string StatusText { get; set; } = "";
    }
}
