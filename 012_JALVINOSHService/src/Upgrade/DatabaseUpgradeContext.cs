/*
 * Records one database upgrade around the scripts that perform it. BeforeUpdate stores the from
 * and to versions and the scripts, and takes a snapshot of the base-table names. AfterUpdate takes
 * a second snapshot and keeps the names that are new as CreatedTables. It then writes a success
 * message to the operator log and the debug log. AfterUpdate reads the list from BeforeUpdate, so
 * BeforeUpdate must run first; otherwise _beforeTables is null and Except throws
 * ArgumentNullException.
 */
using EVMETOR.Core.Data;
using JALVINO.SH.Service.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace JALVINO.SH.Service.Upgrade
{
    /// <summary>
    /// 数据库升级上下文。
    /// </summary>
    public class DatabaseUpgradeContext
    {
        private IDatabaseHelper _dbHelper;

        /// <summary>
        /// Lower-cased, trimmed names of the base tables, taken by BeforeUpdate; null until then.
        /// </summary>
        private List<string> _beforeTables;

        /// <summary>
        /// Filters on TABLE_TYPE = 'BASE TABLE', so views are left out of both snapshots.
        /// </summary>
        private readonly string Read_Table_SQL = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.tables WHERE TABLE_TYPE = 'BASE TABLE'";

        /// <summary>
        /// 升级前版本。
        /// </summary>
        public string PreVersion { get; private set; }

        /// <summary>
        /// 升级后版本。
        /// </summary>
        public string UpdateVersion { get; private set; }

        /// <summary>
        /// 执行的数据库脚本。
        /// </summary>
        public List<SqlCommandModel> UpdateScripts { get; private set; }

        /// <summary>
        /// 本次升级新增的表。
        /// </summary>
        public List<string> CreatedTables { get; private set; }

        /// <summary>
        /// 初始化。
        /// </summary>
        public DatabaseUpgradeContext()
        {
            // Both lists start empty, so a caller that reads them before an upgrade gets an empty
            // list, not null.
            CreatedTables = new List<string>();
            UpdateScripts = new List<SqlCommandModel>();
            _dbHelper = EVMETOREngine.Instance.Container.Get<IDatabaseHelper>();
        }

        /// <summary>
        /// 升级前调用。
        /// </summary>
        /// <param name="preVersion">升级前版本，格式如：1.2.24.31453</param>
        /// <param name="updateVersion">升级后版本，格式如：1.2.24.31453</param>
        /// <param name="scripts">升级脚本内容。</param>
        public void BeforeUpdate(string preVersion, string updateVersion, List<SqlCommandModel> scripts)
        {
            PreVersion = preVersion;
            UpdateVersion = updateVersion;
            UpdateScripts = scripts;
            // Names are lower-cased and trimmed so that AfterUpdate compares them without regard
            // to case; for example "Orders " and "orders" count as the same table.
            _beforeTables = _dbHelper.ExecuteQueryAsDataTable(Read_Table_SQL, CommandType.Text).Rows.OfType<DataRow>()
                .Select(r => r["TABLE_NAME"].ToString().ToLower().Trim()).ToList();
        }

        /// <summary>
        /// 升级后调用。
        /// </summary>
        public void AfterUpdate()
        {
            var descLog = string.Format("数据库由：{0}升级到：{1}成功。", PreVersion, UpdateVersion);
            // string.Join calls ToString on each SqlCommandModel and puts one script on each line.
            var scriptString = string.Join(Environment.NewLine, this.UpdateScripts);
            var scriptLogFileName = string.Empty;
            if (EVMETOREngine.Instance.Config.IsDebugMode)
            {
                //Debug模式下保存脚本
                Logger.WriteNewLogFile(scriptString, ref scriptLogFileName);
                // Only in debug mode is the name of the saved script file added to the message.
                descLog = string.Format("{0}脚本：{1}。", descLog, scriptLogFileName);
            }
            //与升级前比较得到新增的表。
            var afterTables = _dbHelper.ExecuteQueryAsDataTable(Read_Table_SQL, CommandType.Text).Rows.OfType<DataRow>()
                .Select(r => r["TABLE_NAME"].ToString().ToLower().Trim()).ToList();
            // Except gives a distinct set difference. For example, before {a, b} and after {a, b,
            // c} gives {c}. Tables dropped during the upgrade do not show up.
            CreatedTables = afterTables.Except(_beforeTables).ToList();
            WriteDbUpdateLog(descLog);
        }

        /// <summary>
        /// 写入数据库升级日志。
        /// </summary>
        /// <param name="descLog"></param>
        public void WriteDbUpdateLog(string descLog)
        {
            // An empty or whitespace message writes nothing to either log.
            if (string.IsNullOrWhiteSpace(descLog))
            {
                return;
            }
            // Upgrade entries use the fixed operator id "0000", the transaction "升级" and the local
            // machine name.
            var logEntity = new t_sys_operator_log
            {
                oper_date = DateTime.Now,
                oper_id = "0000",
                trans_no = "升级",
                description = descLog,
                computer_name = Environment.MachineName
            };
            EVMETOREngine.Instance.DbLogger.SaveOperatorLogAsync(logEntity);
            Logger.Debug(descLog);
        }
    }
}
