/*
 * Describes one term of a query filter by bundling a column name, a data type, a value, a
 * comparison, a logical connector and a bracket part. Each property only reads or writes its
 * backing field, so nothing checks that the value fits the data type.
 */
namespace PubConsole
{
    public class Parms
    {
        /// <summary>
        /// Starts as an empty string rather than null, while the other fields start at the defaults
        /// of their types.
        /// </summary>
        string _ColumnName = string.Empty;
        ParamDataType _DataType;
        /// <summary>
        /// Typed as object, so it takes any value, and value types are boxed when stored.
        /// </summary>
        object _value;
        ComparOperators _comparOper;
        LogicalOperator _logicalOper;
        BracketPart _bracket;

        /// <summary>
        /// 参数名
        /// </summary>
        public string ColumnName
        {
            get
            {
                return _ColumnName;
            }
            set
            {
                // Null is accepted here, so the empty-string start holds only until a caller sets
                // the name.
                _ColumnName = value;
            }
        }

        /// <summary>
        /// 参数类型
        /// </summary>
        public ParamDataType DataType
        {
            get
            {
                return _DataType;
            }
            set
            {
                _DataType = value;
            }
        }
        /// <summary>
        /// 参数值
        /// </summary>
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
        /// <summary>
        /// 比较符
        /// </summary>
        public ComparOperators ComparOper
        {
            get
            {
                return _comparOper;
            }
            set
            {
                _comparOper = value;
            }
        }
        /// <summary>
        /// Sql逻辑符
        /// </summary>
        public LogicalOperator LogicalOper
        {
            get
            {
                return _logicalOper;
            }
            set
            {
                _logicalOper = value;
            }
        }
        /// <summary>
        /// 括号类型
        /// </summary>
        public BracketPart Bracket
        {
            get
            {
                return _bracket;
            }
            set
            {
                _bracket = value;
            }
        }

    }
}
