/*
 * Holds data only. PosSqlClass bundles a SQL text, its SqlParameter list and a stored-procedure
 * flag. PromPG_saleflow pairs a sale total with a list of flow records. Request_data,
 * Response_data and BaseResponse<T> carry request lists and response envelopes. No class here runs
 * SQL or makes calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace PubConsole
{
    /// <summary>
    /// 接口需要使用的一些常用类
    /// </summary>
    public class PosSqlClass
    {
        /// <summary>
        /// 执行方式，是是否是存储过程
        /// </summary>
        private bool _isStore = false;

        /// <summary>
        /// sql语句
        /// </summary>
        private string _sql = string.Empty;

        /// <summary>
        /// sql语句对应的参数
        /// </summary>
        private List<SqlParameter> _paramDetail = new List<SqlParameter>();


        /// <summary>
        ///sql语句
        /// </summary>
        public string Sql
        {
            get { return _sql; }
            set { _sql = value; }
        }


        /// <summary>
        /// 参数书记
        /// </summary>
        public List<SqlParameter> paramDetail
        {
            // The setter replaces the list instance. The field starts as an empty list, so it is
            // only null if null is assigned.
            get { return _paramDetail; }
            set { _paramDetail = value; }
        }

        /// <summary>
        /// 执行方式，是是否是存储过程（用这个方法暂时没有发现如何返回数据集 查询），使用该方法的时候需要加个select 标志 填充数据集
        /// </summary>
        public bool IsStore
        {
            // Only a flag; nothing in this class reads it to run the SQL.
            get { return _isStore; }
            set { _isStore = value; }
        }
    }

    /// <summary>
    /// Both members start non-null: the total at zero and the flow list empty.
    /// </summary>
    public class PromPG_saleflow
    {
        /// <summary>
        /// 消费总金额
        /// </summary>
        private decimal _saleAmt = 0M;

        /// <summary>
        /// 消费总金额
        /// </summary>
        public decimal SaleAmt
        {
            set { _saleAmt = value; }
            get { return _saleAmt; }
        }

        /// <summary>
        /// 返货的促销流水的结果集
        /// </summary>
        private List<t_rm_saleflow> _lstPromoteSaleFlow = new List<t_rm_saleflow>();

        /// <summary>
        /// 返货的促销流水的结果集
        /// </summary>
        public List<t_rm_saleflow> LstPromoteSaleFlow
        {
            set { _lstPromoteSaleFlow = value; }
            get { return _lstPromoteSaleFlow; }
        }

    }

    [Serializable]
    public class Request_data
    {
        /// <summary>
        /// Starts all four lists empty, so callers can add items without checking for null first.
        /// </summary>
        public Request_data()
        {
            t_promote_info = new List<t_promote_info>();
            t_promote_item_detail = new List<t_promote_item_detail>();
            t_bd_item_info=new List<t_bd_item_infoAI>();
            t_bd_branch_info = new List<t_bd_branch_infoAI>();
        }
        public List<t_promote_info> t_promote_info { get; set; }


        public List<t_promote_item_detail> t_promote_item_detail { get; set; }

        public List<t_bd_item_infoAI> t_bd_item_info { get; set; }

        public List<t_bd_branch_infoAI> t_bd_branch_info { get; set; }
    }

    public class Response_data
    {
        /// <summary>
        /// res_code starts at -1 and msg as empty, so an unfilled response does not read as code 0.
        /// data stays null.
        /// </summary>
        public Response_data() {
            res_code = -1;
            msg = string.Empty;
        }
        public int res_code { get; set; }
        public string msg { get; set; }
        public string data { get; set; }
    }

    /// <summary>
    /// Success is a separate property from Code, and nothing here keeps the two in step.
    /// </summary>
    public class BaseResponse<T>
    {
        public int Code { get; set; }
        public string Msg { get; set; }
        public T Data { get; set; }
        public bool Success { get; set; }
    }
}
