/*
 * Provides SQL Server data access and daily file logging, plus a few serializable property bags
 * that hold no logic. dbHelper runs its queries against the connection string held in its
 * connectstring property, and each query opens and disposes its own connection. Reads first switch
 * the session to read-uncommitted isolation, and writes go through ExecuteSqlEx. The
 * system-parameter and QR-image methods build parameterized SQL on top of GetSingle and
 * ExecuteSqlEx. LogWriter appends text records to one file per day under a "Log" folder, holding a
 * shared lock while it writes, and DelLogFile removes those files once they pass a given age.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using Newtonsoft.Json;
using JalviNo.QrLogin.Client;
using ThoughtWorks.QRCode.Codec;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Threading;
using System.Linq;

namespace ProLibrary
{
    /// <summary>
    /// Plain string property bags marked [Serializable]; they hold no validation or behaviour, and
    /// any property never assigned stays null.
    /// </summary>
    [Serializable]
    public class ResultClass
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    [Serializable]
    public class qrCodeInfo
    {
        public string err { get; set; }
        public string reqRate { get; set; }
        public string extReq { get; set; }
        public string fileName { get; set; }
    }

    [Serializable]
    public class qrUserInfo
    {
        public string openId { get; set; }
    }

    [Serializable]
    public class reqInfo
    {
        public string productid { get; set; }
        public string servername { get; set; }
        public string dbname { get; set; }
        public string cerid { get; set; }
        public string logid { get; set; }
        public string logpass { get; set; }
        public string timestamp { get; set; }
    }

    /// <summary>
    /// Query helper that has no connection of its own: connectstring must be set before any query
    /// method is called, or opening the SqlConnection fails.
    /// </summary>
    internal class dbHelper
    {
        /// <summary>
        /// Passed to SQL Server as ApplicationName in GetConnectString; if it is set to null, an
        /// empty name is used instead.
        /// </summary>
        public string AppId = "ProLibrary_work";
        /// <summary>
        /// Read by every query method on each call, so changing it affects only calls made after
        /// the change.
        /// </summary>
        public string connectstring
        {
            get;
            set;
        }

        /// <summary>
        /// Builds the connection string and only returns it; it does not assign connectstring, so
        /// the caller has to store the result there. Each argument is trimmed first, so a null
        /// argument throws NullReferenceException.
        /// </summary>
        public string GetConnectString(string ServerName, string DbName, string DbUser, string DbPass)
        {
            string _conStr = string.Empty;

            // The workstation name is this machine's DNS host name, ConnectTimeout is 30 seconds,
            // and multiple active result sets are enabled on the connection.
            _conStr = new SqlConnectionStringBuilder { DataSource = ServerName.Trim(), InitialCatalog = DbName.Trim(), UserID = DbUser.Trim(), Password = DbPass.Trim(), ConnectTimeout = 30, WorkstationID = System.Net.Dns.GetHostName().Trim(), MultipleActiveResultSets = true, ApplicationName = AppId ?? string.Empty }.ConnectionString;

            return _conStr;
        }

        /// <summary>
        /// Fills and returns a new DataTable from sql. Any failure is written to the error log and
        /// then rethrown to the caller.
        /// </summary>
        public DataTable GetData(string sql, params SqlParameter[] parms)
        {
            SqlConnection _conn;
            SqlDataAdapter _adap;
            SqlCommand _comm;
            DataTable _dt;
            try
            {
                _dt = new DataTable();
                using (_conn = new SqlConnection(connectstring))
                {
                    //日志记录
                    LogWriter.WriteLog(sql);
                    // The query text is logged before it runs, but the parameter values are not
                    // logged.
                    _comm = new SqlCommand();
                    _comm.Connection = _conn;
                    if (_conn.State != ConnectionState.Open)
                    {
                        _conn.Open();
                    }

                    // Runs as a separate statement on the same connection, so the query that
                    // follows reads uncommitted rows and does not wait on locks held by other
                    // sessions.
                    _comm.CommandText = "set transaction isolation level read uncommitted";
                    _comm.ExecuteNonQuery();

                    _comm.CommandText = sql;
                    // A null params array means no parameters are added. The SqlParameter objects
                    // stay attached to this command's collection.
                    if (parms != null)
                    {
                        _comm.Parameters.AddRange(parms);
                    }
                    // Fill opens and closes the connection only when it is closed; here it is
                    // already open, so it stays open until the using block disposes it.
                    _adap = new SqlDataAdapter(_comm);
                    _adap.Fill(_dt);
                    _adap.Dispose();
                    _comm.Dispose();
                    return _dt;
                }
            }
            catch (InvalidOperationException ee)
            {
                // Rethrowing with "throw ee" starts a new stack trace at this line, but the full
                // original trace has already been written to the log by WriteErrLog.
                LogWriter.WriteErrLog(ee);
                throw ee;
            }
            catch (System.Exception e)
            {
                LogWriter.WriteErrLog(e);
                throw e;
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query returns no row or that
        /// cell holds a database NULL. Callers therefore cannot tell an empty result apart from a
        /// NULL value.
        /// </summary>
        public Object GetSingle(string SQLString, params SqlParameter[] parms)
        {
            object val = null;
            try
            {
                using (SqlConnection conn = new SqlConnection(connectstring))
                {
                    SqlCommand comm = new SqlCommand();
                    comm.Connection = conn;
                    conn.Open();

                    // The isolation level is set only after the connection is opened, because
                    // ExecuteNonQuery needs an open connection.
                    comm.CommandText = "set transaction isolation level read uncommitted";
                    comm.ExecuteNonQuery();

                    comm.CommandText = SQLString;
                    if (parms != null)
                    {
                        comm.Parameters.AddRange(parms);
                    }

                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    val = comm.ExecuteScalar();
                }
            }
            catch (InvalidOperationException ee)
            {
                // On failure only the SQL text is logged, not the exception itself, and the
                // exception is then rethrown.
                LogWriter.WriteLog(SQLString);
                throw ee;
            }
            catch (SqlException es)
            {
                LogWriter.WriteLog(SQLString);
                throw es;
            }
            catch (System.Exception e)
            {
                LogWriter.WriteLog(SQLString);
                throw e;
            }
            // DBNull.Value is not a null reference, so it has to be checked separately for the
            // method to return null.
            if (Object.Equals(val, null) || Object.Equals(val, (System.DBNull.Value)))
            {
                return null;
            }
            return val;
        }

        /// <summary>
        /// Runs a statement with no parameters and returns ExecuteNonQuery's affected-row count.
        /// SQL Server can report -1 when row counting is switched off.
        /// </summary>
        public int ExecuteSql(string SQLString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectstring))
                {
                    SqlCommand comm = new SqlCommand(SQLString, conn);
                    comm.CommandTimeout = 1200; //失效时间20分钟
                    conn.Open();
                    int rows = comm.ExecuteNonQuery();
                    return rows;
                }
            }
            catch (InvalidOperationException ee)
            {
                throw ee;
            }
            catch (SqlException es)
            {
                throw es;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        // 保存二维码图片到数据库
        public void SaveQRCodeToDB(byte[] filedata)
        {
            try
            {
                // Calls the stored procedure with the image bytes and two single-character flags;
                // this overload always passes "1" and "3".
                string sql = "exec pr_save_wxd_qrcode_image @image,@is_qrcode_print,@qrcode_type";

                List<SqlParameter> parms = new List<SqlParameter>();

                SqlParameter parm = new SqlParameter("@image", SqlDbType.Binary);
                // If filedata is null, the parameter's Value is null, so ExecuteSqlEx leaves it
                // off the command.
                parm.Value = filedata;
                parms.Add(parm);

                SqlParameter parm1 = new SqlParameter("@is_qrcode_print", SqlDbType.Char);
                parm1.Value = "1";
                parms.Add(parm1);

                SqlParameter parm2 = new SqlParameter("@qrcode_type", SqlDbType.Char);
                parm2.Value = "3";
                parms.Add(parm2);


                this.ExecuteSqlEx(sql, parms);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        public void SaveQRCodeToDB(byte[] filedata, string qrcode_type)
        {
            try
            {
                string sql = "exec pr_save_wxd_qrcode_image @image,@is_qrcode_print,@qrcode_type";

                List<SqlParameter> parms = new List<SqlParameter>();

                SqlParameter parm = new SqlParameter("@image", SqlDbType.Binary);
                parm.Value = filedata;
                parms.Add(parm);

                SqlParameter parm1 = new SqlParameter("@is_qrcode_print", SqlDbType.Char);
                parm1.Value = "1";
                parms.Add(parm1);

                SqlParameter parm2 = new SqlParameter("@qrcode_type", SqlDbType.Char);
                parm2.Value = qrcode_type;
                parms.Add(parm2);


                this.ExecuteSqlEx(sql, parms);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Runs parameterized text SQL with a 300-second timeout and returns the affected-row
        /// count. The connection is disposed on every path because of the using block.
        /// </summary>
        public int ExecuteSqlEx(string SQLString, List<SqlParameter> cmdParms)
        {
            using (SqlConnection conn = new SqlConnection(connectstring))
            {
                try
                {
                    SqlCommand cmd = new SqlCommand(SQLString, conn);
                    conn.Open();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 300;


                    if (cmdParms != null)
                    {
                        foreach (SqlParameter parm in cmdParms)
                        {
                            // Only parameters whose Value is a null reference are skipped; a
                            // parameter holding DBNull.Value is still added.
                            if (parm.Value != null)
                            {
                                cmd.Parameters.Add(parm);

                            }
                        }
                    }
                    int val = cmd.ExecuteNonQuery();
                    // Clearing the collection detaches the SqlParameter objects, so the caller's
                    // list can be reused on another command; a parameter cannot belong to two
                    // collections at once.
                    cmd.Parameters.Clear();
                    return val;
                }
                catch (InvalidOperationException ee)
                {
                    throw ee;
                }
                catch (SqlException es)
                {
                    throw es;
                }
                catch (System.Exception e)
                {
                    throw e;
                }

            }

        }

        //获取单个系统参数
        public string GetSysParm(string sys_var_id)
        {
            try
            {
                // Null ids are sent as "". GetSingle's result, which is null when no row or a NULL
                // value is found, is passed to SISString.TryStr with "" as its second argument.
                return SISString.TryStr(GetSingle("select sys_var_value from t_sys_system with(nolock) where sys_var_id=@sys_var_id", new SqlParameter("@sys_var_id", sys_var_id ?? "")), "");
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }


        //获取单个系统参数的备注
        public string GetSysMemo(string sys_var_id)
        {
            try
            {
                // Works the same way as GetSysParm, but reads the memo column instead of the value
                // column.
                return SISString.TryStr(GetSingle("select memo from t_sys_system with(nolock) where sys_var_id=@sys_var_id", new SqlParameter("@sys_var_id", sys_var_id ?? "")), "");
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        //保存单个系统参数
        public void SaveSysParam(string sys_var_id, string sys_var_value)
        {
            try
            {
                //参数不存在则插入，否则更新
                string strSql = "if not exists(select 1 from t_sys_system where sys_var_id=@sys_var_id)\r\n" +
                              "                                  insert into t_sys_system(sys_var_id,sys_var_name,sys_var_value)\r\n" +
                              "                                     values(@sys_var_id,@sys_var_id,@sys_var_value) \r\n" +
                              "                               else\r\n" +
                              "                                  update t_sys_system set sys_var_value=@sys_var_value where sys_var_id = @sys_var_id";

                // An upsert in one batch: when the row is missing, sys_var_name is filled with the
                // id itself; when it exists, only the value column is updated.
                List<SqlParameter> parms = new List<SqlParameter>();
                // Null inputs are turned into "" here, so ExecuteSqlEx never drops these two
                // parameters.
                parms.Add(new SqlParameter("@sys_var_id", sys_var_id ?? ""));
                parms.Add(new SqlParameter("@sys_var_value", sys_var_value ?? ""));

                this.ExecuteSqlEx(strSql, parms);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        //保存单个系统参数及备注
        public void SaveSysParam(string sys_var_id, string sys_var_value, string memo)
        {
            try
            {
                // Same upsert as above, except that memo is written on insert and overwritten on
                // update; a null memo is stored as "".
                string strSql = "if not exists(select 1 from t_sys_system where sys_var_id=@sys_var_id)\r\n" +
                              "                                  insert into t_sys_system(sys_var_id,sys_var_name,sys_var_value,memo)\r\n" +
                              "                                     values(@sys_var_id,@sys_var_id,@sys_var_value,@memo) \r\n" +
                              "                               else\r\n" +
                              "                                  update t_sys_system set sys_var_value=@sys_var_value,memo=@memo where sys_var_id = @sys_var_id";

                List<SqlParameter> parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@sys_var_id", sys_var_id ?? ""));
                parms.Add(new SqlParameter("@sys_var_value", sys_var_value ?? ""));
                parms.Add(new SqlParameter("@memo", memo ?? ""));

                this.ExecuteSqlEx(strSql, parms);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
    }

    //日志工具类
    internal static class LogWriter
    {
        //日志文件记录锁
        static Object lockFlag = new Object();
        //日志文件根目录
        public static string appDir = string.Empty;

        public static string libVer = "20231026";

        //记录错误日志
        internal static void WriteErrLog(System.Exception ex)
        {
            // A null exception writes nothing. Every I/O failure below is swallowed, so logging
            // never throws back to the caller.
            if (ex != null)
            {
                try
                {
                    //进行日志记录锁定，确保记录日志时日志文件不被修改和删除
                    System.Threading.Monitor.Enter(lockFlag);
                    // The lock is shared with WriteLog, so records from different threads are not
                    // interleaved within this process's daily file.
                    FileStream _fileStream = null;
                    try
                    {
                        string _path = string.Empty;
                        // When appDir is empty, the "Log" folder goes next to the executable,
                        // using Application.StartupPath.
                        if (appDir.Length > 0)
                        {
                            _path = Path.Combine(appDir, "Log");
                        }
                        else
                        {
                            _path = Path.Combine(Application.StartupPath, "Log");
                        }
                        // The name follows the pattern boss + yyyyMMdd + .log, so every record
                        // written on the same local day goes to one file. DelLogFile relies on
                        // this naming.
                        string _file = Path.Combine(_path, "boss" + DateTime.Now.ToString("yyyyMMdd") +
                            ".log");
                        if (!Directory.Exists(_path))
                        {
                            Directory.CreateDirectory(_path);
                        }
                        // File.Create makes the file for the first record of the day; later calls
                        // open it in Append mode.
                        if (!File.Exists(_file))
                        {
                            _fileStream = File.Create(_file);
                        }
                        else
                        {
                            // Resetting the attributes to Normal clears ReadOnly, which would
                            // otherwise make opening the file for append fail.
                            File.SetAttributes(_file, FileAttributes.Normal);
                            _fileStream = File.Open(_file, FileMode.Append);
                        }
                        if (_fileStream != null)
                        {
                            // Record layout: a timestamp with milliseconds, then the exception
                            // type, message, throwing method and stack trace, each under its own
                            // header.
                            StringBuilder _builder = new StringBuilder();
                            _builder.Append("出现时间：\r\n");
                            _builder.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"));

                            _builder.Append("\r\n异常类型：\r\n");
                            _builder.Append(ex.GetType().ToString());

                            _builder.Append("\r\n异常信息：\r\n");
                            if (!string.IsNullOrEmpty(ex.Message))
                            {
                                _builder.Append(ex.Message);
                            }

                            _builder.Append("\r\n异常方法：\r\n");
                            if (ex.TargetSite != null && !string.IsNullOrEmpty(ex.TargetSite.Name))
                            {
                                _builder.Append(ex.TargetSite.Name);
                            }

                            _builder.Append("\r\n异常堆栈：\r\n");
                            if (!string.IsNullOrEmpty(ex.StackTrace))
                            {
                                _builder.Append(ex.StackTrace);
                            }

                            // Only one level of inner exception is written; deeper InnerException
                            // chains are left out.
                            if (ex.InnerException != null)
                            {
                                _builder.Append("\r\n\r\nInnerException异常信息：\r\n");
                                if (!string.IsNullOrEmpty(ex.InnerException.Message))
                                {
                                    _builder.Append(ex.InnerException.Message);
                                }

                                _builder.Append("\r\nInnerException异常方法：\r\n");
                                if (ex.InnerException.TargetSite != null && !string.IsNullOrEmpty(ex.InnerException.TargetSite.Name))
                                {
                                    _builder.Append(ex.InnerException.TargetSite.Name);
                                }

                                _builder.Append("\r\nInnerException异常堆栈：\r\n");
                                if (!string.IsNullOrEmpty(ex.InnerException.StackTrace))
                                {
                                    _builder.Append(ex.InnerException.StackTrace);
                                }
                            }
                            _builder.Append("\r\n--------------------------------------------------------------------\r\n\r\n");
                            // Written as UTF-8 bytes without a preamble and flushed, so the record
                            // reaches the file before the stream is closed.
                            byte[] _logData = Encoding.UTF8.GetBytes(_builder.ToString());
                            _fileStream.Write(_logData, 0, _logData.Length);
                            _fileStream.Flush();
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    finally
                    {
                        // Close and Dispose failures are swallowed so that the lock is still
                        // released in the outer finally.
                        try
                        {
                            if (_fileStream != null)
                            {
                                _fileStream.Close();
                                _fileStream.Dispose();
                            }
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                }
                finally
                {
                    // Exit runs even when writing fails; this keeps later log calls on any thread
                    // from blocking forever.
                    System.Threading.Monitor.Exit(lockFlag);
                }
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        internal static void WriteLog(string msg)
        {
            // A null, empty or whitespace-only message is ignored. Otherwise the message is
            // trimmed and written as a timestamped record to the same daily file that WriteErrLog
            // uses.
            if (msg != null && !string.IsNullOrEmpty(msg.Trim()))
            {
                try
                {
                    //进行日志记录锁定，确保记录日志时日志文件不被修改和删除
                    System.Threading.Monitor.Enter(lockFlag);
                    FileStream _fileStream = null;
                    try
                    {
                        string _path = string.Empty;
                        // Uses the same folder choice and daily file name as WriteErrLog, so both
                        // kinds of record share one file.
                        if (appDir.Length > 0)
                        {
                            _path = Path.Combine(appDir, "Log");
                        }
                        else
                        {
                            _path = Path.Combine(Application.StartupPath, "Log");
                        }
                        string _file = Path.Combine(_path, "boss" + DateTime.Now.ToString("yyyyMMdd") +
                            ".log");
                        if (!Directory.Exists(_path))
                        {
                            Directory.CreateDirectory(_path);
                        }
                        if (!File.Exists(_file))
                        {
                            _fileStream = File.Create(_file);
                        }
                        else
                        {
                            File.SetAttributes(_file, FileAttributes.Normal);
                            _fileStream = File.Open(_file, FileMode.Append);
                        }
                        if (_fileStream != null)
                        {
                            StringBuilder _builder = new StringBuilder();
                            _builder.Append("时间：\r\n");
                            _builder.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"));

                            _builder.Append("\r\n日志信息：\r\n");
                            // Only a header and the trimmed text are written, with the same
                            // separator line that WriteErrLog uses.
                            _builder.Append(msg.Trim());
                            _builder.Append("\r\n--------------------------------------------------------------------\r\n\r\n");
                            byte[] _logData = Encoding.UTF8.GetBytes(_builder.ToString());
                            _fileStream.Write(_logData, 0, _logData.Length);
                            _fileStream.Flush();
                        }
                    }
                    catch (System.Exception)
                    {

                    }
                    finally
                    {
                        try
                        {
                            if (_fileStream != null)
                            {
                                _fileStream.Close();
                                _fileStream.Dispose();
                            }
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(lockFlag);
                }
            }
        }

        /// <summary>
        /// 删除指定日志[Days]天前的日志文件
        /// </summary>
        internal static void DelLogFile(int days)
        {
            // One try wraps the whole scan, so a missing Log folder or the first failing file
            // stops the method without an error, and the remaining files are left in place.
            try
            {
                DateTime _dtimenow = System.DateTime.Now;
                string _logpath = "";
                if (appDir.Length > 0)
                {
                    _logpath = Path.Combine(appDir, "Log");
                }
                else
                {
                    _logpath = Path.Combine(Application.StartupPath, "Log");
                }
                // The returned entries are full paths, so the length check that follows counts the
                // directory part as well as the file name.
                string[] files = Directory.GetFiles(_logpath);
                if (files != null && files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        //文件名不满8个字符或者不包含.log的将跳过检测
                        if (file.Length >= 8 && file.IndexOf(".log") >= 0)
                        {
                            // The ".log" suffix is stripped only when it comes at the end; the
                            // date is then read from the last 8 characters of what remains.
                            string _file = file;
                            if (SISString.Right(_file, 4).ToLower() == ".log")
                            {
                                _file = file.Substring(0, file.Length - 4);
                            }
                            // For a name of the form bossyyyyMMdd.log, "yyyyMMdd" becomes
                            // "yyyy-MM-dd" through the dashes inserted after 4 and 6 characters.
                            string strFileTime = SISString.Right(_file, 8);
                            strFileTime = strFileTime.Substring(0, 4) + "-" + strFileTime.Substring(4, 2) + "-" + strFileTime.Substring(6, 2);
                            DateTime _dtimefile;
                            // The current time of day is appended to the file's date, so the
                            // difference is a whole number of days. Names that do not parse as a
                            // date are skipped.
                            if (DateTime.TryParse(strFileTime + " " + _dtimenow.ToString("HH:mm:ss"), out _dtimefile))
                            {
                                TimeSpan _span = _dtimenow.Subtract(_dtimefile);
                                // With days = 7, a file dated 7 days ago gives _span.Days == 7 and
                                // is deleted, while one dated 6 days ago is kept. With days = 0,
                                // today's file is deleted as well.
                                if (_span.Days >= days)
                                {
                                    // The attribute flags are checked through their text form; a
                                    // read-only file is reset to Normal first, because File.Delete
                                    // would refuse it otherwise.
                                    if (File.GetAttributes(file).ToString().IndexOf("ReadOnly") != -1)
                                    {
                                        File.SetAttributes(file, FileAttributes.Normal);
                                    }
                                    File.Delete(file);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
