using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using JALVINO.Mall.Service.Model;

namespace JALVINO.Mall.Service.Business
{
    /// <summary>
    /// 数据库访问(SQL Server)，连接在第一次使用时打开，Dispose 只关闭连接，之后可再次使用
    /// </summary>
    public class DBAccess : IDisposable
    {
        private SqlConnection _conn;

        /// <summary>
        /// 连接串：MSConfig.Settings 的 DBServer、DBName、DBUser、DBPassword
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                return new SqlConnectionStringBuilder { DataSource = MSConfig.Settings["DBServer"] ?? "", InitialCatalog = MSConfig.Settings["DBName"] ?? "",
                    UserID = MSConfig.Settings["DBUser"] ?? "", Password = MSConfig.Settings["DBPassword"] ?? "" }.ConnectionString;
            }
        }

        public SqlConnection Connection
        {
            get
            {
                if (_conn == null)
                {
                    _conn = new SqlConnection(ConnectionString);
                }
                if (_conn.State != ConnectionState.Open)
                {
                    _conn.Open();
                }
                return _conn;
            }
        }

        /// <summary>
        /// 创建使用本连接的业务对象
        /// </summary>
        public T Create<T>() where T : BizBase, new()
        {
            T biz = new T();
            biz.Access = this;
            return biz;
        }

        public void Dispose()
        {
            if (_conn != null)
            {
                _conn.Dispose();
                _conn = null;
            }
        }
    }

    /// <summary>
    /// 业务对象基类
    /// </summary>
    public abstract class BizBase
    {
        public DBAccess Access { get; set; }

        protected SqlCommand CreateCommand(string sql, params SqlParameter[] parameters)
        {
            SqlCommand cmd = new SqlCommand(sql, Access.Connection);
            cmd.Parameters.AddRange(parameters);
            return cmd;
        }

        protected int ExecuteNonQuery(string sql, params SqlParameter[] parameters)
        {
            using (SqlCommand cmd = CreateCommand(sql, parameters))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        protected object ExecuteScalar(string sql, params SqlParameter[] parameters)
        {
            using (SqlCommand cmd = CreateCommand(sql, parameters))
            {
                return cmd.ExecuteScalar();
            }
        }

        protected List<T> Query<T>(string sql, Func<IDataRecord, T> map, params SqlParameter[] parameters)
        {
            List<T> list = new List<T>();
            using (SqlCommand cmd = CreateCommand(sql, parameters))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(map(reader));
                }
            }
            return list;
        }
    }
}
