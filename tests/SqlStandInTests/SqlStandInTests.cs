using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using StandIns;
using Xunit;

namespace SqlStandInTests
{
    /// <summary>SqlClient (under Mono) against the SQL Server stand-in, with 007's own promotion scripts.</summary>
    public class SqlStandInTests : IDisposable
    {
        readonly SqlStandIn _server = new SqlStandIn();
        readonly SqlConnection _con;

        public SqlStandInTests()
        {
            _con = new SqlConnection(_server.ConnectionString("pos"));
            _con.Open();
        }

        public void Dispose() { _con.Dispose(); _server.Dispose(); }

        /// <summary>A verbatim string constant of 007's InitSQL, read from the first commit's source.</summary>
        static string InitSql(string name)
        {
            var src = File.ReadAllText(Path.Combine(SqlStandIn.RepoRoot(), "007_PubConsole", "src", "InitSQL.2.cs"));
            var m = Regex.Match(src, name + @"\s*=\s*@""((?:[^""]|"""")*)""");
            return m.Groups[1].Value.Replace("\"\"", "\"");
        }

        int Exec(string sql, params SqlParameter[] ps)
        {
            using (var cmd = new SqlCommand(sql, _con))
            {
                cmd.Parameters.AddRange(ps);
                return cmd.ExecuteNonQuery();
            }
        }

        void InsertPlan(string planNo, string approve, string branch, string item)
        {
            Exec(@"insert into t_pub_plan_master(plan_no, plan_name, plan_memo, begin_date, end_date, week, vip_type, oper_date, approve_flag, rule_no, range_flag)
                   values(@no, @no, '', @b, @e, '1111111', 'ALL', getdate(), @ap, 'PS', 'I')",
                new SqlParameter("@no", planNo), new SqlParameter("@b", DateTime.Today.AddDays(-1)), new SqlParameter("@e", DateTime.Today.AddDays(1)),
                new SqlParameter("@ap", approve));
            Exec("insert into t_pub_plan_branch(plan_no, branch_no) values(@no, @br)", new SqlParameter("@no", planNo), new SqlParameter("@br", branch));
            Exec("insert into t_pub_plan_detail(plan_no, row_id, rule_para, rule_val) values(@no, 1, 'ITEM1', @item)", new SqlParameter("@no", planNo), new SqlParameter("@item", item));
        }

        [Fact]
        public void InitSqlSchemaAndPromoteProcedureReturnApplyingPlans()
        {
            Exec(InitSql("CreateDbSql"));
            Exec(InitSql("CreatePromProcSql"));
            Exec("create table t_sys_system(sys_var_id varchar(30) not null primary key, sys_var_value varchar(100) null)");
            InsertPlan("P001", "1", "0001", "1001");
            InsertPlan("P002", "0", "0001", "1001");
            InsertPlan("P003", "1", "0002", "1001");
            InsertPlan("P004", "1", "0001", "2002");

            using (var cmd = new SqlCommand("pr_pub_get_promote_new", _con) { CommandType = CommandType.StoredProcedure })
            {
                cmd.Parameters.AddWithValue("@item_no", "1001|3003");
                cmd.Parameters.AddWithValue("@cls_no", "");
                cmd.Parameters.AddWithValue("@brand_no", "");
                cmd.Parameters.AddWithValue("@vip_type", "");
                cmd.Parameters.AddWithValue("@branch_no", "0001");
                cmd.Parameters.AddWithValue("@plug_flag", "0");
                cmd.Parameters.AddWithValue("@select_flag", 1);
                var table = new DataTable();
                new SqlDataAdapter(cmd).Fill(table);
                Assert.Equal(1, table.Rows.Count);
                Assert.Equal("P001", table.Rows[0]["plan_no"]);
                Assert.Equal("ITEM1", table.Rows[0]["rule_para"]);
                Assert.Equal("1001", table.Rows[0]["rule_val"]);
            }
        }

        [Fact]
        public void ParametersInsertAndReadBack()
        {
            Exec(InitSql("CreateDbSql"));
            Exec("insert into t_pub_plan_detail(plan_no, row_id, rule_para, rule_val) values(@no, @row, @para, @val)",
                new SqlParameter("@no", "P9"), new SqlParameter("@row", 7m), new SqlParameter("@para", "T1"), new SqlParameter("@val", "12.5"));
            using (var cmd = new SqlCommand("select row_id, rule_val from t_pub_plan_detail where plan_no = @no", _con))
            {
                cmd.Parameters.AddWithValue("@no", "P9");
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal(7m, r.GetDecimal(0));
                    Assert.Equal("12.5", r.GetString(1));
                    Assert.False(r.Read());
                }
            }
        }

        [Fact]
        public void RolledBackTransactionLeavesNothing()
        {
            Exec(InitSql("CreateDbSql"));
            using (var tran = _con.BeginTransaction())
            {
                using (var cmd = new SqlCommand("insert into t_pub_plan_branch(plan_no, branch_no) values('P1', '0001')", _con, tran)) cmd.ExecuteNonQuery();
                tran.Rollback();
            }
            using (var cmd = new SqlCommand("select count(*) from t_pub_plan_branch", _con))
                Assert.Equal(0, (int)cmd.ExecuteScalar());
        }

        [Fact]
        public void InformationSchemaListsTheDeclaredKey()
        {
            // 012 checks its tables' keys: a column-level key, and a key beside an identity column
            Exec("create table t_col(a varchar(10) not null primary key, b int null)");
            Exec("create table t_id(com_no int identity(1, 1) not null, pos_no varchar(30) not null, constraint PK_t_id primary key (pos_no))");
            using (var cmd = new SqlCommand("select TABLE_NAME + '.' + COLUMN_NAME from INFORMATION_SCHEMA.KEY_COLUMN_USAGE where TABLE_NAME like 't!_%' escape '!' order by TABLE_NAME", _con))
            using (var r = cmd.ExecuteReader())
            {
                Assert.True(r.Read()); Assert.Equal("t_col.a", r.GetString(0));
                Assert.True(r.Read()); Assert.Equal("t_id.pos_no", r.GetString(0));
                Assert.False(r.Read());
            }
            Exec("insert into t_id(pos_no) values('1')");
            Assert.Equal(2627, Assert.Throws<SqlException>(() => Exec("insert into t_id(pos_no) values('1')")).Number);
        }

        [Fact]
        public void BadStatementRaisesSqlException()
        {
            var e = Assert.Throws<SqlException>(() => Exec("select * from t_no_such_table"));
            Assert.Equal(208, e.Number);
            e = Assert.Throws<SqlException>(() => Exec("select * from where"));
            Assert.Equal(102, e.Number);
        }
    }
}
