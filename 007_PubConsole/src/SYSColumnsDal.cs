/*
 * Reads and writes rows of t_pub_sys_columns, where each row holds one operator's column settings
 * for one table on one form and the key is frm_id, table_id and oper_id. Each write pairs a SQL
 * text builder with a parameter builder that uses the same @-names. Insert and Update send the
 * entity's eighteen fields. Exists and Delete send only the three key fields. IEntity arguments
 * must be t_pub_sys_columns instances, because each entity method converts them to that type
 * before reading fields.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace PubConsole
{
    public class SYSColumnsDal : IBaseDal
    {

        /// <summary>
        /// Every query and command in the class goes through this helper.
        /// </summary>
        private DBHelper _helper;
        public SYSColumnsDal(DBHelper helper)
        {
            this._helper = helper;
        }


        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(string frm_id, int table_id, string oper_id)
        {
            // The count query and the three key parameters go to DBHelper.Exists, which reads the
            // result.
            return _helper.Exists(GetExistsSql(), GetKeyParamete(frm_id, table_id, oper_id));
        }

        public bool Exists(IEntity modelInterface)
        {
            // The explicit cast throws InvalidCastException for any other IEntity type.
            t_pub_sys_columns model = (t_pub_sys_columns)modelInterface;
            return Exists(model.frm_id, model.table_id, model.oper_id);
        }

        public string GetExistsSql()
        {
            // All three key columns must match. An oper_id longer than the six-character Char
            // parameter is cut to six.
            return "select count(1) from t_pub_sys_columns where frm_id=@frm_id and table_id=@table_id and oper_id=@oper_id ";
        }


        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Insert(IEntity modelInterface)
        {
            t_pub_sys_columns model = (t_pub_sys_columns)modelInterface;
            // Returns the value ExecuteSql reports for the insert, using all eighteen parameters
            // from GetModelParamete.
            return _helper.ExecuteSql(GetInsertSql(), GetModelParamete(model));
        }

        public string GetInsertSql()
        {
            // Column and parameter lists follow the same order as the array in GetModelParamete.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into t_pub_sys_columns(");
            strSql.Append("frm_id,table_id,oper_id,frm_name,oper_date,page_size,def_page_size,col_id,col_order,col_name,col_flag,col_format,col_defname,col_width,col_defwidth,col_visible,col_defvisible,col_print");
            strSql.Append(") values (");
            strSql.Append("@frm_id,@table_id,@oper_id,@frm_name,@oper_date,@page_size,@def_page_size,@col_id,@col_order,@col_name,@col_flag,@col_format,@col_defname,@col_width,@col_defwidth,@col_visible,@col_defvisible,@col_print");
            strSql.Append(") ");
            return strSql.ToString();
        }


        /// <summary>
        /// 更新一条数据
        /// </summary>
        public int Update(IEntity modelInterface)
        {
            t_pub_sys_columns model = (t_pub_sys_columns)modelInterface;
            // Sends all eighteen parameters; the key values both set the columns and pick the row.
            return _helper.ExecuteSql(GetUpdateSql(), GetModelParamete(model));
        }

        public string GetUpdateSql()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update t_pub_sys_columns set ");
            strSql.Append(" frm_id = @frm_id , ");
            strSql.Append(" table_id = @table_id , ");
            strSql.Append(" oper_id = @oper_id , ");
            strSql.Append(" frm_name = @frm_name , ");
            strSql.Append(" oper_date = @oper_date , ");
            strSql.Append(" page_size = @page_size , ");
            strSql.Append(" def_page_size = @def_page_size , ");
            strSql.Append(" col_id = @col_id , ");
            strSql.Append(" col_order = @col_order , ");
            strSql.Append(" col_name = @col_name , ");
            strSql.Append(" col_flag = @col_flag , ");
            strSql.Append(" col_format = @col_format , ");
            strSql.Append(" col_defname = @col_defname , ");
            strSql.Append(" col_width = @col_width , ");
            strSql.Append(" col_defwidth = @col_defwidth , ");
            strSql.Append(" col_visible = @col_visible , ");
            strSql.Append(" col_defvisible = @col_defvisible,  ");
            strSql.Append(" col_print = @col_print");
            // The WHERE uses the same @frm_id, @table_id and @oper_id as the SET clause, so an
            // update rewrites the key columns with their current values and cannot move a row to a
            // new key.
            strSql.Append(" where frm_id=@frm_id and table_id=@table_id and oper_id=@oper_id  ");
            return strSql.ToString();
        }


        /// <summary>
        /// 删除一条数据
        /// </summary>
        public int Delete(IEntity modelInterface)
        {
            t_pub_sys_columns model = (t_pub_sys_columns)modelInterface;
            // Only the key fields of the entity are read; the other fields play no part in the
            // delete.
            return Delete(model.frm_id, model.table_id, model.oper_id);
        }

        public int Delete(string frm_id, int table_id, string oper_id)
        {
            // Returns ExecuteSql's result, so a key that matches no row gives whatever ExecuteSql
            // reports for zero affected rows.
            return _helper.ExecuteSql(GetDeleteSql(), GetKeyParamete(frm_id, table_id, oper_id));
        }

        public string GetDeleteSql()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from t_pub_sys_columns ");
            strSql.Append(" where frm_id=@frm_id and table_id=@table_id and oper_id=@oper_id ");
            return strSql.ToString();
        }
        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataTable Select()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM t_pub_sys_columns ");
            // Returns every row and column of the table unfiltered.
            return _helper.GetData(strSql.ToString());
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataTable Select(ListParams listParms)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM t_pub_sys_columns ");
            // A null filter and an empty where sentence both fall back to the unfiltered query.
            if (listParms == null)
            {
                return _helper.GetData(strSql.ToString());
            }
            string sqlWhere = listParms.GetWhereSentence();
            SqlParameter[] parameters = listParms.SqlParms;
            if (sqlWhere.Length > 0)
            {
                // The sentence is appended straight after the table name, so it must bring its own
                // leading WHERE keyword and use the names in SqlParms.
                strSql.Append(sqlWhere);
                return _helper.GetData(strSql.ToString(), parameters);
            }
            return _helper.GetData(strSql.ToString());
        }

        /// <summary>
        /// 按表ID获取记录
        /// </summary>
        public DataTable SelectTableColumn(string oper_id, string frm_id, int table_id)
        {

            // Returns at most one row for the three-part key. Parameters bind by name, so their
            // order in the call does not matter.
            string sql = @" select top 1 * from t_pub_sys_columns 
                               where frm_id = @frm_id and oper_id=@oper_id and table_id = @table_id ";

            return _helper.GetData(sql, new SqlParameter("@oper_id", oper_id),
                                        new SqlParameter("@frm_id", frm_id),
                                        new SqlParameter("@table_id", table_id));

        }

        /// <summary>
        /// 构造主键参数
        /// </summary>
        /// <returns></returns>
        public SqlParameter[] GetKeyParamete(string frm_id, int table_id, string oper_id)
        {
            // Types match the key columns: VarChar(100), SmallInt and Char(6).
            SqlParameter[] parameters = {
					new SqlParameter("@frm_id", SqlDbType.VarChar,100),
					new SqlParameter("@table_id", SqlDbType.SmallInt,2),
					new SqlParameter("@oper_id", SqlDbType.Char,6)};
            parameters[0].Value = frm_id;
            // table_id is an int sent as SmallInt, so values outside -32768 to 32767 fail when the
            // command runs.
            parameters[1].Value = table_id;
            parameters[2].Value = oper_id;
            return parameters;
        }

        /// <summary>
        /// 构造实体参数
        /// </summary>
        /// <returns></returns>
        public SqlParameter[] GetModelParamete(IEntity entity)
        {
            // The as cast gives null for any other type, and the first field read below then
            // throws NullReferenceException.
            t_pub_sys_columns model = entity as t_pub_sys_columns;
            SqlParameter[] parameters = {
					new SqlParameter("@frm_id", SqlDbType.VarChar,100),
					new SqlParameter("@table_id", SqlDbType.SmallInt,2),
					new SqlParameter("@oper_id", SqlDbType.Char,6),
					new SqlParameter("@frm_name", SqlDbType.VarChar,100),
					new SqlParameter("@oper_date", SqlDbType.DateTime),
					new SqlParameter("@page_size", SqlDbType.Int,4),
					new SqlParameter("@def_page_size", SqlDbType.Int,4),
					new SqlParameter("@col_id", SqlDbType.VarChar,1000),
					new SqlParameter("@col_order", SqlDbType.VarChar,200),
					new SqlParameter("@col_name", SqlDbType.VarChar,1500),
					new SqlParameter("@col_flag", SqlDbType.VarChar,200),
					new SqlParameter("@col_format", SqlDbType.VarChar,200),
					new SqlParameter("@col_defname", SqlDbType.VarChar,1500),
					new SqlParameter("@col_width", SqlDbType.VarChar,1000),
					new SqlParameter("@col_defwidth", SqlDbType.VarChar,1000),
					new SqlParameter("@col_visible", SqlDbType.VarChar,200),
					new SqlParameter("@col_defvisible", SqlDbType.VarChar,200),
					new SqlParameter("@col_print", SqlDbType.VarChar,200)			  
					};


            // Key fields go in as they are, while each field below is checked for null first.
            parameters[0].Value = model.frm_id;
            parameters[1].Value = model.table_id;
            parameters[2].Value = model.oper_id;                    
												
			// A null field is sent as DBNull.Value, because a parameter whose Value is null counts
			// as not supplied, while DBNull writes SQL NULL.
			if (model.frm_name == null)
			{parameters[3].Value = DBNull.Value;}
			else
			{parameters[3].Value = model.frm_name;}

			if (model.oper_date == null)
			{parameters[4].Value = DBNull.Value;}
			else
			{parameters[4].Value = model.oper_date;}

			if (model.page_size == null)
			{parameters[5].Value = DBNull.Value;}
			else
			{parameters[5].Value = model.page_size;}

			if (model.def_page_size == null)
			{parameters[6].Value = DBNull.Value;}
			else
			{parameters[6].Value = model.def_page_size;}

			if (model.col_id == null)
			{parameters[7].Value = DBNull.Value;}
			else
			{parameters[7].Value = model.col_id;}

			if (model.col_order == null)
			{parameters[8].Value = DBNull.Value;}
			else
			{parameters[8].Value = model.col_order;}

			if (model.col_name == null)
			{parameters[9].Value = DBNull.Value;}
			else
			{parameters[9].Value = model.col_name;}

			if (model.col_flag == null)
			{parameters[10].Value = DBNull.Value;}
			else
			{parameters[10].Value = model.col_flag;}

			if (model.col_format == null)
			{parameters[11].Value = DBNull.Value;}
			else
			{parameters[11].Value = model.col_format;}

			if (model.col_defname == null)
			{parameters[12].Value = DBNull.Value;}
			else
			{parameters[12].Value = model.col_defname;}

			if (model.col_width == null)
			{parameters[13].Value = DBNull.Value;}
			else
			{parameters[13].Value = model.col_width;}

			if (model.col_defwidth == null)
			{parameters[14].Value = DBNull.Value;}
			else
			{parameters[14].Value = model.col_defwidth;}

			if (model.col_visible == null)
			{parameters[15].Value = DBNull.Value;}
			else
			{parameters[15].Value = model.col_visible;}

			if (model.col_defvisible == null)
			{parameters[16].Value = DBNull.Value;}
			else
			{parameters[16].Value = model.col_defvisible;}

			if (model.col_print == null)
			{parameters[17].Value = DBNull.Value;}
			else
			{parameters[17].Value = model.col_print;}

		
												
            return parameters;
        }

        /// <summary>
        /// 构造实体参数
        /// </summary>
        /// <returns></returns>
        public SqlParameter[] GetRowParamete(DataRow row)
        {
            // Builds the same eighteen parameters as GetModelParamete but reads them from a
            // DataRow. The row must have a column for every name, or the DataRow indexer throws.
            SqlParameter[] parameters = {
					new SqlParameter("@frm_id", SqlDbType.VarChar,100),
					new SqlParameter("@table_id", SqlDbType.SmallInt,2),
					new SqlParameter("@oper_id", SqlDbType.Char,6),
					new SqlParameter("@frm_name", SqlDbType.VarChar,100),
					new SqlParameter("@oper_date", SqlDbType.DateTime),
					new SqlParameter("@page_size", SqlDbType.Int,4),
					new SqlParameter("@def_page_size", SqlDbType.Int,4),
					new SqlParameter("@col_id", SqlDbType.VarChar,1000),
					new SqlParameter("@col_order", SqlDbType.VarChar,200),
					new SqlParameter("@col_name", SqlDbType.VarChar,1500),
					new SqlParameter("@col_flag", SqlDbType.VarChar,200),
					new SqlParameter("@col_format", SqlDbType.VarChar,200),
					new SqlParameter("@col_defname", SqlDbType.VarChar,1500),
					new SqlParameter("@col_width", SqlDbType.VarChar,1000),
					new SqlParameter("@col_defwidth", SqlDbType.VarChar,1000),
					new SqlParameter("@col_visible", SqlDbType.VarChar,200),
					new SqlParameter("@col_defvisible", SqlDbType.VarChar,200),
					new SqlParameter("@col_print", SqlDbType.VarChar,200)			  
					};
            // Values are copied straight from the row, so their types must convert to the declared
            // SqlDbType when the command runs.
            parameters[0].Value = row["frm_id"];
            parameters[1].Value = row["table_id"];
            parameters[2].Value = row["oper_id"];

            // A DataRow gives DBNull.Value for a NULL cell, and that value goes through as SQL
            // NULL.
            if (row["frm_name"]==null)
                { parameters[3].Value = DBNull.Value; }
            else { parameters[3].Value = row["frm_name"]; }

            if (row["oper_date"] == null)
            { parameters[4].Value = DBNull.Value; }
            else { parameters[4].Value = row["oper_date"]; }

            if (row["page_size"] == null)
            { parameters[5].Value = DBNull.Value; }
            else { parameters[5].Value =row["page_size"]; }

		    if (row["def_page_size"]==null)
                { parameters[6].Value = DBNull.Value; }
            else { parameters[6].Value = row["def_page_size"]; }

		    if (row["col_id"]==null)
                { parameters[7].Value = DBNull.Value; }
            else { parameters[7].Value = row["col_id"]; }

            if (row["col_order"]==null)
                { parameters[8].Value = DBNull.Value; }
            else { parameters[8].Value = row["col_order"]; }

            

            if (row["col_name"]==null)
                { parameters[9].Value = DBNull.Value; }
            else { parameters[9].Value = row["col_name"]; }

            if (row["col_flag"]==null)
                { parameters[10].Value = DBNull.Value; }
            else { parameters[10].Value = row["col_flag"]; }

            if (row["col_format"]==null)
                { parameters[11].Value = DBNull.Value; }
            else { parameters[11].Value = row["col_format"]; }

            if (row["col_defname"]==null)
                { parameters[12].Value = DBNull.Value; }
            else { parameters[12].Value = row["col_defname"]; }

            if (row["col_width"]==null)
                { parameters[13].Value = DBNull.Value; }
            else { parameters[13].Value = row["col_width"]; }

            if (row["col_defwidth"]==null)
                { parameters[14].Value = DBNull.Value; }
            else { parameters[14].Value = row["col_defwidth"]; }

            if (row["col_visible"]==null)
                { parameters[15].Value = DBNull.Value; }
            else { parameters[15].Value = row["col_visible"]; }

            if (row["col_defvisible"]==null)
                { parameters[16].Value = DBNull.Value; }
            else { parameters[16].Value = row["col_defvisible"]; }

            if (row["col_print"]==null)
                { parameters[17].Value = DBNull.Value; }
            else { parameters[17].Value = row["col_print"]; }

            return parameters;
        }

    }
}
