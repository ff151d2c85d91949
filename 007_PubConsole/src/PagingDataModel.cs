using System.Collections.Generic;
using System.Data;

namespace PubConsole
{
    public class PagingDataModel
    {
        /// <summary>
        /// 排序
        /// </summary>
        public string OrderStr { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// 总数
        /// </summary>
        public int RowCount { get; set; }
        /// <summary>
        /// 是否获取全部数据
        /// </summary>
        public bool GeAllData { get; set; }
        /// <summary>
        /// 总数据
        /// </summary>
        public DataTable ResultDt { get; set; }
        /// <summary>
        /// 总记录
        /// </summary>
        public Dictionary<string, decimal> DicSum { get; set; }
        /// <summary>
        /// 所有计算列的名称（aa:sum(bb)）结果存放在DicSum的属性名为aa的下面
        /// </summary>
        public string ColSortStr { get; set; }

        public string SumMode { get; set; }

        /// <summary>
        /// 新查询数据的模式
        /// </summary>
        public string NewGetDataMode { get; set; }
    }
}
