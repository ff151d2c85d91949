/*
 * Collects filter conditions in order and renders them three ways: as a WHERE-style text with the
 * values written in, as a parameterized WHERE clause with a matching SqlParameter array, or as a
 * stored-procedure argument list. The Add overloads and the ListParms list feed one shared list,
 * and every generator reads it front to back. GetWhereSentence rebuilds _sqlParms, and
 * CheckIsParmExist reads the slots filled so far during that same build. So SqlParms only matches
 * the clause after GetWhereSentence has run. Clear empties the condition list but leaves the last
 * parameter array in place.
 */
using System;
using System.Collections.Generic;

namespace PubConsole
{
    public class ListParams
    {
        /// <summary>
        /// Kept in insertion order, so the order of Add calls is the order of the clauses. Each
        /// entry's LogicalOper joins it to the entry before it.
        /// </summary>
        private List<Parms> _listParms = new List<Parms>();
        /// <summary>
        /// Stays null until GetWhereSentence first runs. Each call then replaces it with one slot
        /// per condition.
        /// </summary>
        private System.Data.SqlClient.SqlParameter[] _sqlParms;

        /// <summary>
        /// Returns the live list itself, so entries added through it show up in every generated
        /// sentence, just like entries from Add.
        /// </summary>
        public List<Parms> ListParms
        {
            get { return _listParms; }
        }

        public System.Data.SqlClient.SqlParameter[] SqlParms
        {
            get { return _sqlParms; }
            set { _sqlParms = value; }
        }

        /// <summary>
        /// 清空参数列表
        /// </summary>
        public void Clear()
        {
            _listParms.Clear();
        }

        /// <summary>
        /// 检查参数列表是否包含该字段
        /// </summary>
        /// <param name="ColumnName"></param>
        /// <returns></returns>
        public bool Contains(string ColumnName)
        {
            bool ret = false;
            if (_listParms.Count > 0)
            {
                foreach (Parms param in _listParms)
                {
                    // Case-sensitive exact match. It returns at the first hit and gives false for
                    // an empty list.
                    if (param.ColumnName.Equals(ColumnName)) return true;
                }
            }

            return ret;
        }

        /// <summary>
        /// 添加过滤条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="operType">运算符</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="value">值</param>
        public void Add(string columnName, ComparOperators operType, ParamDataType dataType, object value)
        {
            // LogicalOper and Bracket keep whatever Parms starts them at. The generators treat any
            // LogicalOper other than And as Or.
            _listParms.Add(new Parms()
            {
                ColumnName = columnName,
                ComparOper = operType,
                DataType = dataType,
                Value = value,
            });
        }

        /// <summary>
        /// 添加过滤条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="operType">运算符</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="value">值</param>
        /// <param name="logicOper">该条件语句与前面语句的逻位运算</param>
        public void Add(string columnName, ComparOperators operType, ParamDataType dataType, object value, LogicalOperator logicOper)
        {
            _listParms.Add(new Parms()
            {
                ColumnName = columnName,
                ComparOper = operType,
                DataType = dataType,
                Value = value,
                LogicalOper = logicOper
            });
        }


        /// <summary>
        /// 添加过滤条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="operType">运算符</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="value">值</param>
        /// <param name="logicOper">该条件语句与前面语句的逻位运算</param>
        public void Add(string columnName, ComparOperators operType, ParamDataType dataType, object value, LogicalOperator logicOper,BracketPart bracket)
        {
            // Bracket only prepends " (" to this one clause or appends ") " to it. Nothing checks
            // that Begin and End entries pair up.
            _listParms.Add(new Parms()
            {
                ColumnName = columnName,
                ComparOper = operType,
                DataType = dataType,
                Value = value,
                LogicalOper = logicOper,
                Bracket=bracket
            });
        }


        /// <summary>
        /// 根据列表中的参数生成过滤条件语句
        /// </summary>
        /// <returns></returns>
        public string GetFilterSentence()
        {
            // Values are written straight into the text. For example, (Age, Greater, Integer, 18)
            // followed by (Name, Like, String, A%, Or) gives "Age > 18 Or Name like 'A%'".
            string strOper = "=";
            string strFilter = "";
            string strSubSentence = "";

            //依次遍历每一参数
            foreach (Parms param in _listParms)
            {

                //生成比较逻辑运算符
                switch (param.ComparOper)
                {
                    case ComparOperators.Greater:
                        strOper = " > ";
                        break;
                    case ComparOperators.GreaterAndEqual:
                        strOper = " >= ";
                        break;
                    case ComparOperators.Less:
                        strOper = " < ";
                        break;
                    case ComparOperators.LessAndEqual:
                        strOper = " <= ";
                        break;
                    case ComparOperators.Like:
                        strOper = " like ";
                        break;
                    case ComparOperators.In:
                        strOper = " in ";
                        break;
                    case ComparOperators.NotIn:
                        strOper = " not in ";
                        break;
                    case ComparOperators.NotEqual:
                        strOper = " <> ";
                        break;
                    case ComparOperators.Is:
                        strOper = " is ";
                        break;
                    default:
                        strOper = " = ";
                        break;
                }


                //根据不同字段多对参数列表进行“与”“或”连接
                if (strFilter.Length > 0)
                {
                    // The first entry's LogicalOper is never read, because nothing comes before
                    // it.
                    if (param.LogicalOper == LogicalOperator.And)
                        strFilter += " And ";
                    else
                        strFilter += " Or ";
                }


                //根据不同的数据类型，生成结果集
                switch (param.DataType)
                {
                    case ParamDataType.Integer:
                    case ParamDataType.DBNull:
                        // For Integer and DBNull, a null or DBNull value is written as " null ",
                        // so (Flag, Is, DBNull, null) renders "Flag is  null ". Other values go in
                        // unquoted.
                        if (param.Value == null || param.Value.Equals(DBNull.Value))
                            strSubSentence = param.ColumnName + strOper + " null ";
                        else
                            strSubSentence = param.ColumnName + strOper + param.Value.ToString().Trim();
                        break;
                    case ParamDataType.Decimal:
                        // Decimal values go in unquoted with no null check, so a null Value throws
                        // NullReferenceException here.
                        strSubSentence = param.ColumnName + strOper + param.Value.ToString().Trim();
                        break;
                    default: //默认作为字符处理
                        // Every other type, DateTime included, is trimmed and then quoted through
                        // QuoteLiteral.
                        strSubSentence = param.ColumnName + strOper + QuoteLiteral(param.Value.ToString().Trim());
                        break;
                }

                //是否存在括号
                switch (param.Bracket)
                {
                    case BracketPart.Begin:
                        strSubSentence = " (" +strSubSentence;
                        break;
                    case BracketPart.End:
                        strSubSentence = strSubSentence + ") ";
                        break;
                    default:
                        break;

                }

                strFilter += strSubSentence;
                strSubSentence = "";
            }

            return strFilter;
        }

        /// <summary>
        /// 根据列表中的参数生成参数化Where语句和参数数组
        /// </summary>
        /// <returns></returns>
        public string GetWhereSentence()
        {
            string strWhere = "";
            // There is one parameter per condition, even for Is-null and In/NotIn clauses whose
            // text never refers to it.
            _sqlParms = new System.Data.SqlClient.SqlParameter[_listParms.Count];
            int i = 0;

            string strOper = "=";
            string strSubWhere = "";
            System.Data.DbType sqlType = System.Data.DbType.String;


            //依次遍历每一参数
            foreach (Parms param in _listParms)
            {

                //生成比较逻辑运算符
                switch (param.ComparOper)
                {
                    case ComparOperators.Greater:
                        strOper = " > ";
                        break;
                    case ComparOperators.GreaterAndEqual:
                        strOper = " >= ";
                        break;
                    case ComparOperators.Less:
                        strOper = " < ";
                        break;
                    case ComparOperators.LessAndEqual:
                        strOper = " <= ";
                        break;
                    case ComparOperators.Like:
                        strOper = " like ";
                        break;
                    case ComparOperators.In:
                        strOper = " in ";
                        break;
                    case ComparOperators.NotIn:
                        strOper = " not in ";
                        break;
                    case ComparOperators.NotEqual:
                        strOper = " <> ";
                        break;
                    case ComparOperators.Is:
                        strOper = " is ";
                        break;
                    default:
                        strOper = " = ";
                        break;
                }


                //根据不同字段多对参数列表进行“与”“或”连接
                if (strWhere.Length > 0)
                {
                    if (param.LogicalOper == LogicalOperator.And)
                        strWhere += " And ";
                    else
                        strWhere += " Or ";
                }

                //根据不同的数据类型对Sql类型进行处理
                switch (param.DataType)
                {
                    case ParamDataType.Integer:
                        sqlType = System.Data.DbType.Int32;
                        break;
                    case ParamDataType.Decimal:
                        sqlType = System.Data.DbType.Decimal;
                        break;
                    case ParamDataType.DateTime:
                        sqlType = System.Data.DbType.DateTime;
                        break;
                    case ParamDataType.DBNull:
                        sqlType = System.Data.DbType.Object;
                        break;
                    default: //默认作为字符处理
                        sqlType = System.Data.DbType.String;
                        break;
                }

                // Picks a name not yet used by the parameters filled in this call. Three Qty
                // conditions get @Qty, @Qty1 and @Qty11.
                string parmKey = CheckIsParmExist(param.ColumnName);
                // Is with a null or DBNull value becomes the literal "is null". Is with any other
                // value falls through to the @parameter branch.
                if ((param.ComparOper == ComparOperators.Is) && (param.Value == null || param.Value.Equals(DBNull.Value)))
                {
                    strSubWhere = param.ColumnName + strOper + "null ";
                }
                else if(param.ComparOper == ComparOperators.NotIn || param.ComparOper== ComparOperators.In)
                {
                    // In and NotIn put Value's text inside the parentheses as it is, so the value
                    // has to be a ready SQL list such as 1,2,3.
                    strSubWhere = param.ColumnName + strOper + "( "+ param.Value+ " )";
                }
                
                else
                {
                    strSubWhere = param.ColumnName + strOper + "@" + parmKey;
                }

                //是否存在括号
                switch (param.Bracket)
                {
                    case BracketPart.Begin:
                        strSubWhere = " (" + strSubWhere;
                        break;
                    case BracketPart.End:
                        strSubWhere = strSubWhere + ") ";
                        break;
                    default:
                        break;

                }


                strWhere += strSubWhere;
                strSubWhere = "";

                _sqlParms[i] = new System.Data.SqlClient.SqlParameter("@" + parmKey, sqlType);
                // String-mapped and In/NotIn parameters are typed VarChar. All others take the
                // DbType picked above, so Integer becomes Int32 and DateTime stays DateTime.
                if (sqlType == System.Data.DbType.String || param.ComparOper == ComparOperators.In || param.ComparOper == ComparOperators.NotIn)
                    _sqlParms[i].SqlDbType = System.Data.SqlDbType.VarChar;
                else
                    _sqlParms[i].DbType = sqlType;
                // A null Value is sent as DBNull.Value. Size 1024 is set on every parameter
                // whatever its type.
                _sqlParms[i].Value = param.Value ?? DBNull.Value;
                _sqlParms[i].Size = 1024;
                i++;
            }

            // An empty list gives an empty string and an empty parameter array, so a caller can
            // append the result without checking it.
            if (strWhere.Length > 0) strWhere = " WHERE ( " + strWhere + " ) ";


            return strWhere;
        }

        public string GetProcSentence()
        {
            string strRet = "";
            string sValue = "";
            DateTime parsedDate = DateTime.Now;
            foreach (Parms param in _listParms)
            {
                if (strRet.Length > 0)
                    strRet = strRet + ",@" + param.ColumnName + "=";
                else
                    strRet = "@" + param.ColumnName + "=";

                switch (param.DataType)
                {
                    case ParamDataType.Integer:
                        sValue = param.Value.ToString();
                        break;
                    case ParamDataType.Decimal:
                        sValue = param.Value.ToString();
                        break;
                    case ParamDataType.DateTime:
                        // A value that parses as a date is rewritten as yyyy-MM-dd HH:mm:ss in
                        // quotes; otherwise its raw text is quoted. For every type, a null Value
                        // throws NullReferenceException.
                        if (DateTime.TryParse(param.Value.ToString(), out parsedDate))
                            sValue = "'" + parsedDate.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                        else
                            sValue = QuoteLiteral(param.Value.ToString());
                        break;
                    default:
                        sValue = QuoteLiteral(param.Value.ToString());
                        break;
                }
                strRet += sValue;

            }

            return strRet;
        }

        /// <summary>
        /// Wraps the value in single quotes and doubles any quote inside it, so it's becomes
        /// 'it''s'.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }

        private string CheckIsParmExist(string strValue)
        {
            foreach (System.Data.SqlClient.SqlParameter parm in _sqlParms)
            {
                if (parm == null) continue;
                if (parm.ParameterName == "@" + strValue)
                {
                    strValue = strValue + "1";
                    strValue = CheckIsParmExist(strValue);
                    break;
                }
            }
            return strValue;
        }
    }
}
