/*
 * The branch service's view of the points calculator of 003 (JALVINO.NorraNix.VipAcc): it loads
 * the rules from this database, reads a receipt's sale and payment lines by flow number and hands
 * them, with the member record, to the calculator as the JSON it takes. The result is the
 * calculator's VipAccResult JSON.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using JALVINO.NorraNix.Models;
using Newtonsoft.Json;

namespace VipAcc
{
    public class SxVipAcc
    {
        private readonly string _connectionString;
        private readonly JALVINO.NorraNix.VipAcc _calculator = new JALVINO.NorraNix.VipAcc();
        private string _branchNo;

        public SxVipAcc(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>载入积分规则</summary>
        public bool InitAccParam(string branchNo)
        {
            _branchNo = branchNo;
            return _calculator.InitAccParam(_connectionString);
        }

        /// <summary>计算一张小票的积分, 返回 VipAccResult 的 JSON</summary>
        public string ComputerAcc(t_rm_vip_info vip, string flowNo)
        {
            var sales = Query(@"SELECT s.*, i.item_clsno FROM t_rm_saleflow s LEFT JOIN t_bd_item_info i ON i.item_no = s.item_no
WHERE s.flow_no = @flow_no AND s.branch_no LIKE @branch_no", flowNo);
            var pays = Query("SELECT * FROM t_rm_payflow WHERE flow_no = @flow_no AND branch_no LIKE @branch_no", flowNo);
            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            return _calculator.ComputerAcc(JsonConvert.SerializeObject(sales), JsonConvert.SerializeObject(pays),
                JsonConvert.SerializeObject(vip, settings));
        }

        /// <summary>Rows as name/value maps; NULL columns are left out so the calculator keeps its defaults.</summary>
        private List<Dictionary<string, object>> Query(string sql, string flowNo)
        {
            var table = new DataTable();
            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@flow_no", flowNo ?? string.Empty);
                cmd.Parameters.AddWithValue("@branch_no", string.IsNullOrEmpty(_branchNo) ? "%" : _branchNo.Trim() + "%");
                new SqlDataAdapter(cmd).Fill(table);
            }
            return table.Rows.Cast<DataRow>()
                .Select(r => table.Columns.Cast<DataColumn>()
                    .Where(c => r[c] != System.DBNull.Value)
                    .ToDictionary(c => c.ColumnName, c => r[c] is string ? ((string)r[c]).Trim() : r[c]))
                .ToList();
        }
    }
}
