/*
 * Holds the settings for one report print job: report and template names, paper size in
 * centimetres, column list, a DataTable or arbitrary data object, and report viewer parameters.
 * Every member is a plain get/set pair over one private field, with no validation or cross-field
 * logic.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Runtime.Serialization.Json;

namespace PubConsole
{
    /// <summary>
    /// 报表套打实体类
    /// 
    /// </summary>
    public class ReportParameterEntity
    {
        public ReportParameterEntity()
        {
        }
        /// <summary>
        /// Backs ReportName; the string fields start empty rather than null.
        /// </summary>
        private string _strname = string.Empty;
        /// <summary>
        /// Starts as an empty list, so callers can add columns without creating one first.
        /// </summary>
        private List<object> _listColumn = new List<object>();
        /// <summary>
        /// Stays null until DataSource is assigned.
        /// </summary>
        private System.Data.DataTable _dtdata;
        private string _templateName = string.Empty;
        private string _paperName = string.Empty;
        /// <summary>
        /// The width and height defaults, 21 by 29.7 cm, are A4 portrait.
        /// </summary>
        private double _paperWidth = 21;
        private double _paperHeight = 29.7;
        /// <summary>
        /// Stays null until ObjData is assigned; nothing here ties it to DataSource.
        /// </summary>
        private object _objdata;
        /// <summary>
        /// Stays null until ReportParams is assigned, so readers must check for null.
        /// </summary>
        private Microsoft.Reporting.WinForms.ReportParameter[] _rptParam;

        /// <summary>
        /// 图层名称
        /// </summary>
        public string PaperName
        {
            get { return _paperName; }
            set { _paperName = value; }
        }


        /// <summary>
        /// 图层宽度，单位cm
        /// </summary>
        public double PaperWidth
        {
            get { return _paperWidth; }
            set { _paperWidth = value; }
        }

        /// <summary>
        /// 图层高度，单位cm
        /// </summary>
        public double PaperHeight
        {
            get { return _paperHeight; }
            set { _paperHeight = value; }
        }

        /// <summary>
        /// 报表名称
        /// </summary>
        public string ReportName
        {
            get { return _strname; }
            set { _strname = value; }
        }

        /// <summary>
        /// 报表模板名称
        /// </summary>
        public string TemplateName
        {
            get { return _templateName; }
            set { _templateName = value; }
        }

        /// <summary>
        /// 报表字段
        /// </summary>
        public List<object> ListColumn
        {
            get { return _listColumn; }
            // Accepts null, which replaces the initial empty list.
            set { _listColumn = value; }
        }


        /// <summary>
        /// 报表数据源
        /// </summary>
        public System.Data.DataTable DataSource
        {
            get { return _dtdata; }
            set { _dtdata = value; }
        }


        /// <summary>
        /// 报表数据源
        /// </summary>
        public object ObjData
        {
            get { return _objdata; }
            set { _objdata = value; }
        }


        /// <summary>
        /// 报表传参数
        /// </summary>
        public Microsoft.Reporting.WinForms.ReportParameter[] ReportParams
        {
            get { return _rptParam; }
            // Stores the caller's array itself, so later changes to its elements show through.
            set { _rptParam = value; }
        }
    }
}
