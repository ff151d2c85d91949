/*
 * Holds the settings for one print job: the sheet type, the report file name, three
 * string-to-object dictionaries for the header, content items and parameter values, grid column
 * definitions, a query string and a rule_range text. It has no logic; each property reads or
 * writes its backing field directly.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.Common;

namespace PubConsole
{
    /// <summary>
    /// 打印数据结构控制类
    /// </summary>
    public class PrintInitData
    {
        #region
        public PrintSheetTypeEnum PrintSheetType
        {
            get
            {
                return this._printSheetType;
            }
            set
            {
                this._printSheetType = value;
            }
        }

        public string PrintReportFileName
        {
            get
            {
                return this._printReportFileName;
            }
            set
            {
                this._printReportFileName = value;
            }
        }

        /// <summary>
        /// The getter hands out the stored dictionary itself, so entries callers add change this
        /// object's state; the setter swaps in a new dictionary and accepts null.
        /// </summary>
        public Dictionary<string, object> HeadTitlePrintParmaters
        {
            get
            {
                return this._headTitlePrintParmaters;
            }

            set
            {
                this._headTitlePrintParmaters = value;
            }
        }

        public Dictionary<string, object> ContentItemParamters
        {
            get
            {
                return this._contentItemParamters;
            }

            set
            {
                this._contentItemParamters = value;
            }
        }

        public Dictionary<string, object> ParamterValues
        {
            get
            {
                return this._paramterValues;
            }

            set
            {
                this._paramterValues = value;
            }
        }

        /// <summary>
        /// There is no initializer, so this is null until assigned, unlike the dictionaries, which
        /// start empty.
        /// </summary>
        public List<DataColumnParm> DgvCols { get; set; }

        public string QuerySql
        {
            get
            {
                return this._querySql;
            }
            set
            {
                this._querySql = value;
            }
        }


        /// <summary>
        /// Defaults come from the field initializers, not from this constructor.
        /// </summary>
        public PrintInitData()
        {

        }
        #endregion

        /// <summary>
        /// 提示权限
        /// </summary>
        public string rule_range = "";
        /// <summary>
        /// There is no initializer, so this holds the enum's zero value until set.
        /// </summary>
        private PrintSheetTypeEnum _printSheetType;
        private string _printReportFileName = string.Empty;
        private Dictionary<string, object> _headTitlePrintParmaters = new Dictionary<string, object>();
        private Dictionary<string, object> _contentItemParamters = new Dictionary<string, object>();
        private Dictionary<string, object> _paramterValues = new Dictionary<string, object>();
        private string _querySql = string.Empty;
    }
}
