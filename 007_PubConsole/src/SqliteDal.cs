/*
 * Keeps a local SQLite copy of promotion plans, rules, items, gift types and system parameters,
 * and answers the point-of-sale promotion and price lookups from that copy. Setup comes first:
 * CreatePubDb creates any missing tables and columns and then calls UpdatePubDb, and AlterPubDb
 * adds further columns and indexes. The download methods read the server through the DBHelper and
 * write SQLite through the SqliteHelper. The last server time_stamp per table is kept in
 * t_sys_cm_breakpoint, so a later run fetches only rows that changed after it. The cache methods
 * share state through SalesPromotionCache's static flags and stamps, so RefreshPromotionData only
 * has an effect after LoadLocalPromotionDataToCache has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace PubConsole
{
    public class SqliteDal
    {
        #region private members

        /// <summary>
        /// The local SQLite helper. All schema changes, local reads and local writes go through it,
        /// including the transaction that DownLoadSystem opens.
        /// </summary>
        private SqliteHelper _sqlliteHelper;
        /// <summary>
        /// The server-side helper. The download methods only read through it; nothing in this class
        /// writes to the server.
        /// </summary>
        private DBHelper _helper;
        /// <summary>
        /// Fetched once, when the instance is built. Only SParam.UseEqualForPP (brand matching in
        /// GetPromoteMaster) and SParam.AppDir (the item.db location in CheckPrice) are read from
        /// it.
        /// </summary>
        private SpContext _spCon = SpContext.GetMcContext();
        #endregion

        #region constructors
        /// <summary>
        /// Both helpers are stored as given, with no null check. Every download method needs both
        /// of them; the query methods need only the SQLite one.
        /// </summary>
        public SqliteDal(SqliteHelper helper, DBHelper dbHelper)
        {
            this._sqlliteHelper = helper;
            this._helper = dbHelper;
        }
        #endregion

        #region sql方法
        /// <summary>
        /// Returns the same SQLite helper instance this object uses, so callers can run their own
        /// statements against the same local database.
        /// </summary>
        internal SqliteHelper GetItemHelper()
        {
            return this._sqlliteHelper;
        }

        /// <summary>
        /// 离线转化员工卡需要修补促销数据库结构
        /// </summary>
        /// <param name="ProductId"></param>
        public void AlterPubDb(string ProductId)
        {
            // Statements are collected first and run afterwards. Each one is guarded by a column
            // or index check, so a second call finds everything in place and queues nothing.
            IList<string> lstSqlAdd = new List<string>();
            if (!this.IsExistColumn("t_pub_plan_master", "is_vip_day"))
            {
                lstSqlAdd.Add("alter table t_pub_plan_master add is_vip_day char(1) null DEFAULT '0' ");          //增加是否指定日有效字段
            }
            if (!this.IsExistColumn("t_pub_plan_master", "vip_day_list"))
            {
                lstSqlAdd.Add("alter table t_pub_plan_master add vip_day_list varchar(100) NULL"); //有效日列表
            }
            if (!this.IsExistColumn("t_pub_plan_master", "is_spec_day"))
            {
                lstSqlAdd.Add("alter table t_pub_plan_master add is_spec_day char(1) null DEFAULT '0'");        //增加是否有特殊日字段
            }
            if (!this.IsExistColumn("t_pub_plan_master", "spec_day_type"))
            {
                lstSqlAdd.Add("alter table t_pub_plan_master add spec_day_type char(1) null DEFAULT '0' ");       //增加特殊日类型字典值：0=生日月,1=生日,2=雇佣日月,3=雇佣日,4=缴费月,5=缴费日 
            }
            if (!this.IsExistColumn("t_pub_plan_master", "spec_valid_type"))
            {
                lstSqlAdd.Add("alter table t_pub_plan_master add spec_valid_type char(1) null DEFAULT '0' "); //特殊日有效类型:0=当天,1=当月内有效,2=跨自然月(30天),3=自然月
            }
            // IsExistIndex returns false when its own query throws. The statements also say "if
            // not exists", so a false negative still cannot create a second index of the same
            // name.
            if (!this.IsExistIndex("t_bd_item_info", "t_bd_item_info_index_2"))
                lstSqlAdd.Add("create index if not exists t_bd_item_info_index_2 on t_bd_item_info(item_no,item_brand)");
            if (!this.IsExistIndex("t_bd_item_info", "t_bd_item_info_index_3"))
                lstSqlAdd.Add("create index if not exists t_bd_item_info_index_3 on t_bd_item_info(item_no,item_clsno)");
            if (!this.IsExistIndex("t_bd_item_info", "t_bd_item_info_index_4"))
                lstSqlAdd.Add("create index if not exists t_bd_item_info_index_4 on t_bd_item_info(item_brand)");
            if (!this.IsExistIndex("t_bd_item_info", "t_bd_item_info_index_5"))
                lstSqlAdd.Add("create index if not exists t_bd_item_info_index_5 on t_bd_item_info(item_clsno)");
            if (!this.IsExistIndex("t_pub_plan_detail", "t_pub_plan_detail_index_1"))
                lstSqlAdd.Add("create index if not exists t_pub_plan_detail_index_1 on t_pub_plan_detail(rule_val)");
            // When is_Specsav is missing, t_pub_plan_detail is rebuilt in five ordered steps:
            // rename, create with the composite primary key, copy, drop the renamed copy, and
            // recreate the index. The index follows the table through the rename and is dropped
            // with the renamed table. The name is therefore free again for the final create.
            if (!this.IsExistColumn("t_pub_plan_sendext", "is_Specsav"))
            {
                lstSqlAdd.Add("alter table t_pub_plan_sendext add is_Specsav char(1) null DEFAULT '0' ");
                lstSqlAdd.Add("ALTER TABLE t_pub_plan_detail RENAME TO t_pub_plan_detailOld ");
                lstSqlAdd.Add(@"create table if not exists t_pub_plan_detail(
                                plan_no varchar(20) NOT NULL,
                                row_id numeric(14, 0) NOT NULL,
                                rule_para varchar(10) NOT NULL,
                                rule_val varchar(500) NULL,
                                constraint PK_t_pub_plan_detail primary key(plan_no,row_id,rule_para)
                                )");
                // SELECT * copies by position, so the renamed table must have exactly plan_no,
                // row_id, rule_para and rule_val in that order for the copy to line up.
                lstSqlAdd.Add("INSERT INTO t_pub_plan_detail SELECT * FROM t_pub_plan_detailOld ");
                lstSqlAdd.Add("DROP TABLE t_pub_plan_detailOld ");
                // Has to come after the DROP: until then the name t_pub_plan_detail_index_1 still
                // belongs to the index on the renamed table, and "if not exists" would skip the
                // create.
                lstSqlAdd.Add("create index if not exists t_pub_plan_detail_index_1 on t_pub_plan_detail(rule_val)");
            }
            if (!this.IsExistColumn("t_pub_plan_sendext", "send_Specsav"))
            {
                lstSqlAdd.Add("alter table t_pub_plan_sendext add send_Specsav varchar(100) null ");
            }
            if (!this.IsExistColumn("t_pub_plan_sendext", "check_cls"))
            {
                lstSqlAdd.Add("alter table t_pub_plan_sendext add check_cls varchar(255) null ");
            }
            if (!this.IsExistColumn("t_pub_plan_sendext", "pay_rate"))
            {
                // Existing rows receive 100 through the DEFAULT; rows inserted later without the
                // column do too.
                lstSqlAdd.Add("alter table t_pub_plan_sendext add pay_rate numeric(16,4) null DEFAULT 100 ");
            }
            if (!this.IsExistColumn("t_bd_item_info", "item_subno"))
            {
                lstSqlAdd.Add("alter table t_bd_item_info add item_subno varchar(20) null ");
            }

            // Each statement runs on its own, with no surrounding transaction. A failing statement
            // is logged and the loop goes on to the next one. A partly applied run is completed by
            // the next call, because the guards queue only what is still missing.
            foreach (string sql in lstSqlAdd)
            {
                try // TD-123406 改原代码，每个更新语句更新成功与否都提交
                {
                    this._sqlliteHelper.ExecuteSql(sql);
                }
                catch (Exception err)
                {
                    LogWriter.WriteErrLog(err);
                }
            }
        }

        /// <summary>
        /// Every CREATE uses "if not exists", so the method can run at each start without touching
        /// existing tables or data. Afterwards it calls UpdatePubDb, which depends on the columns
        /// queued here.
        /// </summary>
        public void CreatePubDb()
        {
            IList<string> lstSqlAdd = new List<string>();

            //断点续传表
            string str = string.Empty;
            // One row per downloaded table, keyed by com_table. time_stamp holds the last server
            // stamp as "0x" plus hex text, bk_flag holds a row index for breakpoint-style items,
            // and update_date holds the last download time of t_sys_system.
            str = @"create table if not exists t_sys_cm_breakpoint(
                                com_table varchar(30),
                                bk_flag numeric(18,0),
                                update_date datetime,
                                time_stamp varchar(50) null,
                                constraint pk_t_sys_cm_breakpoint primary key(com_table))";
            // The breakpoint table comes first in the list. The download methods read and write it
            // after setup has finished.
            lstSqlAdd.Add(str);

            //促销方式树型表
            str = @"create table if not exists t_pub_plan_rule(
                                rule_no varchar(2) NOT NULL,
	                            range_flag varchar(1) NOT NULL,
	                            rule_describe varchar(200)  NULL,
	                            rule_condition varchar(100) NULL,
	                            rule_result varchar(100)  NULL,
	                            plu_flag varchar(1)  NULL,
                                constraint PK_t_pub_plan_RULE primary key(rule_no,range_flag)
                                )";
            lstSqlAdd.Add(str);

            //促销单主表
            str = @"create table if not exists t_pub_plan_master(
                                plan_no varchar(20) NOT NULL,
                                plan_name varchar(50)  NULL,
                                plan_memo varchar(200)  NULL,
                                begin_date datetime  NULL,
                                end_date datetime  NULL,
                                week varchar(7)  NULL,
                                vip_type varchar(255) NULL,
                                oper_date datetime  NULL,
                                oper_man varchar(6) NULL,
                                confirm_date datetime NULL,
                                confirm_man varchar(6) NULL,
                                stop_date datetime NULL,
                                stop_man varchar(6) NULL,
                                approve_flag varchar(1)  NULL,
                                rule_no varchar(2)  NULL,
                                range_flag varchar(1)  NULL,
                                multiple_flag varchar(1) null,
                                amt float NULL,
                                ex_amt float NULL,
                                is_time  char(1)  NULL,
                                time_begin  varchar(8)  NULL,
                                time_end  varchar(8)  NULL,
                                card_limit  char(1)  NULL,
                                cross_flag  char(1)  NULL,
                                sale_price  numeric(16,4) NULL,
                                ex_amt1  numeric(16,4) NULL,
                                notacc_flag  char(1)  NULL,
                                gift_type  varchar(4)  NULL,
                                sect_dis  varchar(1)  NULL ,
                                over_nodis  varchar(1)  NULL,
                                et_give_qty  numeric(16,2) NULL,
                                orgi_cond  varchar(1)  NULL,
                                orgi_compute  varchar(1)  NULL,
                                pub_flag  varchar(1)  not NULL,
                                other1  varchar(10) NULL,
                                other2  varchar(10) NULL, 
                                other3  varchar(10) NULL, 
                                other4  varchar(10) NULL, 
                                other5  varchar(10) NULL,
                                constraint PK_t_pub_plan_MASTER primary key(plan_no)
                                )";
            lstSqlAdd.Add(str);

            if (!this.IsExistColumn("t_pub_plan_master", "vipnew_flag")) //会员新增促销
            {
                lstSqlAdd.Add("alter table t_pub_plan_master add vipnew_flag varchar(1) null");
            }

            if (!this.IsExistColumn("t_pub_plan_master", "vipnew_inqty")) //新增促销会员入会时长
            {
                lstSqlAdd.Add("alter table t_pub_plan_master add vipnew_inqty numeric(16,2) null");
            }
            if (!this.IsExistColumn("t_pub_plan_master", "mutex_plan")) //促销互斥
            {
                lstSqlAdd.Add("alter table t_pub_plan_master add mutex_plan varchar(255) null");
            }
            if (!this.IsExistColumn("t_pub_plan_master", "no_paywaylist")) //促销中的不允许支付方式
            {
                // These four columns must exist before UpdatePubDb runs, because its copy
                // statement names them explicitly.
                lstSqlAdd.Add("alter table t_pub_plan_master add no_paywaylist varchar(255) null");
            }
            //促销单主表促销条件
            str = @"create table if not exists t_pub_plan_detail(
                                plan_no varchar(20) NOT NULL,
                                row_id numeric(14, 0) NOT NULL,
                                rule_para varchar(10) NOT NULL,
                                rule_val varchar(500) NULL,
                                constraint PK_t_pub_plan_detail primary key(plan_no,row_id,rule_para)
                                )";
            // Created here without the is_Specsav rebuild. That rebuild is triggered in AlterPubDb
            // by a column on t_pub_plan_sendext, not by this table.
            lstSqlAdd.Add(str);
            //促销条件明细表
            str = @"create table if not exists t_pub_plan_detail_b(
                                plan_no varchar(20) NOT NULL,
                                row_id numeric(14, 0) NOT NULL,
                                range_flag varchar(2) NOT NULL,
                                item_no varchar(20) NOT NULL,
                                value numeric(16, 4)  NULL,
                                extvalue numeric(16, 4)  NULL,
                                limit_qty numeric(16, 4)  NULL,
                                group_id varchar(10) NULL,
                                begin_time char(8)  NULL,
                                end_time char(8)  NULL,
                                num1 numeric(16, 4)  NULL,
                                num2 numeric(16, 4)  NULL,
                                num3 numeric(16, 4)  NULL,
                                other1 varchar(20)  NULL,
                                other2 varchar(20)  NULL,
                                other3 varchar(20)  NULL
                                )";
            lstSqlAdd.Add(str);
            //促销单主表赠送
            str = @"create table if not exists t_pub_plan_sendext(
                                plan_no varchar(20) NOT NULL,
                                row_id numeric(14, 0) NOT NULL,
                                item_flag char(1) NOT NULL,
                                item_no varchar(20) NOT NULL,
                                qty numeric(16, 4)  NULL,
                                amt numeric(16, 4)  NULL,
                                valid_day_mode char(1)  NULL,
                                valid_day int null,
                                valid_begin_date datetime  NULL,
                                valid_end_date datetime  NULL
                                )";
            lstSqlAdd.Add(str);
            // Same pattern as above: the check runs before the sendext CREATE executes, so on a
            // new file the ALTER lands after the table exists.
            if (!this.IsExistColumn("t_pub_plan_sendext", "start_day")) //赠送启用时间
            {
                lstSqlAdd.Add("alter table t_pub_plan_sendext add start_day int null DEFAULT 0");
            }
            //商品基础信息表
            str = @"create table if not exists t_bd_item_info(
                                item_no varchar(20) NOT NULL,
                                item_name varchar(40)  NULL,
                                item_clsno varchar(40)  NULL,
                                item_brand varchar(40)  NULL,
                                item_size varchar(20) NULL,
                                sale_price numeric(16,4) NULL,
                                constraint PK_t_pub_item_info primary key(item_no)
                                )";
            lstSqlAdd.Add(str);
            //礼券类型表
            str = @"create table if not exists t_rm_gift_type(
                                gift_type_id varchar(20) NOT NULL,
                                gift_type_name varchar(40) NOT NULL,
                                constraint PK_t_pub_gift_type primary key(gift_type_id)
                                )";
            lstSqlAdd.Add(str);
            //促销终止门店商品
            str = @"create table if not exists t_pub_plan_stop_branch(
                                com_no		INTEGER PRIMARY KEY autoincrement,
                                plan_no		varchar(20) NULL,
                                row_id		numeric(14,0) null,
                                detail_id	numeric(14,0) null,
                                branch_no	varchar(10) null,
                                item_no		varchar(30) null,
                                memo		varchar(255) null
                                )";
            lstSqlAdd.Add(str);
            //特殊日关联会员记录表(x会员促销特殊日处理，本地记录推荐人)
            str = @"create table if not exists t_promote_rec_relate(
                                com_no		INTEGER PRIMARY KEY autoincrement,
                                plan_no		varchar(20) NULL,
                                card_id 	varchar(20) null,
                                item_no		varchar(30) null,
                                rec_flag	varchar(1) null
                                )";
            lstSqlAdd.Add(str);
            //系统参数表
            str = @" CREATE TABLE if not exists t_sys_system(
	                        [sys_var_id] [varchar](40) NOT NULL,
	                        [sys_var_name] [varchar](40) NOT NULL,
	                        [sys_var_value] [varchar](80) NULL,
	                        [branch_no] [varchar](10) NOT NULL DEFAULT ('000'),
                            constraint pk_t_sys_system primary key (branch_no,sys_var_id))";
            lstSqlAdd.Add(str);
            // Same per-statement execution as in AlterPubDb: a failure is logged and the remaining
            // statements still run.
            foreach (string sql in lstSqlAdd)
            {
                try
                {
                    this._sqlliteHelper.ExecuteSql(sql);
                }
                catch (Exception err)
                {
                    LogWriter.WriteErrLog(err);
                }
            }
            // Runs after the statements above, so the vip_type check sees the table as it is after
            // this method's changes.
            this.UpdatePubDb();
        }

        /// <summary>
        /// Widens t_pub_plan_master.vip_type by rebuilding the table, and adds detail_id to
        /// t_pub_plan_stop_branch. Both parts are guarded, so repeated calls do nothing once they
        /// are done.
        /// </summary>
        public void UpdatePubDb()
        {
            IList<string> lstSqlUp = new List<string>();
            string str = string.Empty;

            //更改促销单列，兼容14:指定会员 16:指定张数
            if (this.GetColumnType("t_pub_plan_master", "vip_type") == "VARCHAR(6)")
            {
                 // GetColumnType returns the declared type upper-cased, so a column declared
                 // "varchar(6)" in any letter case matches. A table created by CreatePubDb
                 // declares varchar(255) and skips this block.
                 LogWriter.WriteLog("正在更新表结构(t_pub_plan_master.vip_type)...", false);
                // Holds every master column, including the four added by ALTER in CreatePubDb. The
                // copy in both directions uses this same column list.
                str = @"create table if not exists t_pub_plan_master_tmp(
                                plan_no varchar(20) NOT NULL,
                                plan_name varchar(50)  NULL,
                                plan_memo varchar(200)  NULL,
                                begin_date datetime  NULL,
                                end_date datetime  NULL,
                                week varchar(7)  NULL,
                                vip_type varchar(255) NULL,
                                oper_date datetime  NULL,
                                oper_man varchar(6) NULL,
                                confirm_date datetime NULL,
                                confirm_man varchar(6) NULL,
                                stop_date datetime NULL,
                                stop_man varchar(6) NULL,
                                approve_flag varchar(1)  NULL,
                                rule_no varchar(2)  NULL,
                                range_flag varchar(1)  NULL,
                                multiple_flag varchar(1) null,
                                amt float NULL,
                                ex_amt float NULL,
                                is_time  char(1)  NULL,
                                time_begin  varchar(8)  NULL,
                                time_end  varchar(8)  NULL,
                                card_limit  char(1)  NULL,
                                cross_flag  char(1)  NULL,
                                sale_price  numeric(16,4) NULL,
                                ex_amt1  numeric(16,4) NULL,
                                notacc_flag  char(1)  NULL,
                                gift_type  varchar(4)  NULL,
                                sect_dis  varchar(1)  NULL ,
                                over_nodis  varchar(1)  NULL,
                                et_give_qty  numeric(16,2) NULL,
                                orgi_cond  varchar(1)  NULL,
                                orgi_compute  varchar(1)  NULL,
                                pub_flag  varchar(1)  not NULL,
                                other1  varchar(10) NULL,
                                other2  varchar(10) NULL, 
                                other3  varchar(10) NULL, 
                                other4  varchar(10) NULL, 
                                other5  varchar(10) NULL,
                                vipnew_flag varchar(1) null,
                                vipnew_inqty numeric(16,2) null,
                                mutex_plan varchar(255) null,
                                no_paywaylist varchar(255) null,
                                constraint PK_t_pub_plan_MASTER_tmp primary key(plan_no)
                                )";
                lstSqlUp.Add(str);

                // One template serves both copies, with {0} as the target and {1} as the source.
                // Rows go master to tmp, then tmp back to the new master. The select names every
                // column, so a source missing any of them fails the copy.
                string insertSql = @"insert into {0}(plan_no,plan_name,plan_memo,begin_date,end_date,week,vip_type,oper_date,oper_man,confirm_date,
                                    confirm_man,stop_date,stop_man,approve_flag,rule_no,range_flag,multiple_flag,amt,ex_amt,is_time,
                                    time_begin,time_end,card_limit,cross_flag,sale_price,ex_amt1,notacc_flag,gift_type,sect_dis,over_nodis,
                                    et_give_qty,orgi_cond,orgi_compute,pub_flag,other1,other2,other3,other4,other5,
                                    vipnew_flag,vipnew_inqty,mutex_plan,no_paywaylist)
                                select 
                                    plan_no,plan_name,plan_memo,begin_date,end_date,week,vip_type,oper_date,oper_man,confirm_date,
                                    confirm_man,stop_date,stop_man,approve_flag,rule_no,range_flag,multiple_flag,amt,ex_amt,is_time,
                                    time_begin,time_end,card_limit,cross_flag,sale_price,ex_amt1,notacc_flag,gift_type,sect_dis,over_nodis,
                                    et_give_qty,orgi_cond,orgi_compute,pub_flag,other1,other2,other3,other4,other5,
                                    vipnew_flag,vipnew_inqty,mutex_plan,no_paywaylist
                                from {1}";
                // First copy: from the narrow table into the temporary table.
                str = string.Format(insertSql, "t_pub_plan_master_tmp", "t_pub_plan_master");
                lstSqlUp.Add(str);

                // Drops the original only after the copy to tmp has been queued. The statements
                // run in list order.
                str = @"drop table if exists t_pub_plan_master";
                lstSqlUp.Add(str);

                // Recreated with the same name and key, now with vip_type varchar(255), so
                // existing queries keep working unchanged.
                str = @"create table if not exists t_pub_plan_master(
                                plan_no varchar(20) NOT NULL,
                                plan_name varchar(50)  NULL,
                                plan_memo varchar(200)  NULL,
                                begin_date datetime  NULL,
                                end_date datetime  NULL,
                                week varchar(7)  NULL,
                                vip_type varchar(255) NULL,
                                oper_date datetime  NULL,
                                oper_man varchar(6) NULL,
                                confirm_date datetime NULL,
                                confirm_man varchar(6) NULL,
                                stop_date datetime NULL,
                                stop_man varchar(6) NULL,
                                approve_flag varchar(1)  NULL,
                                rule_no varchar(2)  NULL,
                                range_flag varchar(1)  NULL,
                                multiple_flag varchar(1) null,
                                amt float NULL,
                                ex_amt float NULL,
                                is_time  char(1)  NULL,
                                time_begin  varchar(8)  NULL,
                                time_end  varchar(8)  NULL,
                                card_limit  char(1)  NULL,
                                cross_flag  char(1)  NULL,
                                sale_price  numeric(16,4) NULL,
                                ex_amt1  numeric(16,4) NULL,
                                notacc_flag  char(1)  NULL,
                                gift_type  varchar(4)  NULL,
                                sect_dis  varchar(1)  NULL ,
                                over_nodis  varchar(1)  NULL,
                                et_give_qty  numeric(16,2) NULL,
                                orgi_cond  varchar(1)  NULL,
                                orgi_compute  varchar(1)  NULL,
                                pub_flag  varchar(1)  not NULL,
                                other1  varchar(10) NULL,
                                other2  varchar(10) NULL, 
                                other3  varchar(10) NULL, 
                                other4  varchar(10) NULL, 
                                other5  varchar(10) NULL,
                                vipnew_flag varchar(1) null,
                                vipnew_inqty numeric(16,2) null,
                                mutex_plan varchar(255) null,
                                no_paywaylist varchar(255) null,
                                constraint PK_t_pub_plan_MASTER primary key(plan_no)
                                )";
                lstSqlUp.Add(str);

                // Second copy: back from tmp into the recreated master.
                str = string.Format(insertSql, "t_pub_plan_master", "t_pub_plan_master_tmp");
                lstSqlUp.Add(str);

                str = @"drop table if exists t_pub_plan_master_tmp";
                lstSqlUp.Add(str);

                // result holds the row count returned by ExecuteSql. It is logged only for the two
                // copy statements, matched by a case-sensitive search for the lower-case word
                // "insert".
                int result;
                foreach (string sql in lstSqlUp)
                {
                    try // TD-123406 改原代码，每个更新语句更新成功与否都提交
                    {
                        result = this._sqlliteHelper.ExecuteSql(sql);
                        if (sql.IndexOf("insert") >= 0)
                        {
                            LogWriter.WriteLog(string.Format("备份/还原记录数：{0}", result), false);
                        }
                    }
                    catch (Exception err)
                    {
                        LogWriter.WriteErrLog(err);
                    }
                }

                LogWriter.WriteLog("已完成表结构更新...", false);
            }
            // 以下是新加的表结构更新代码
            lstSqlUp.Clear();
            // Checked after the rebuild block so it runs on every call, whether or not vip_type
            // needed widening.
            if (!this.IsExistColumn("t_pub_plan_stop_branch", "detail_id"))
            {
                lstSqlUp.Add("alter table t_pub_plan_stop_branch add detail_id numeric(14,0) null");
            }
            // Same per-statement execution with logging as in the rebuild loop.
            foreach (string sql in lstSqlUp)
            {
                try // TD-123406 改原代码，每个更新语句更新成功与否都提交
                {
                    this._sqlliteHelper.ExecuteSql(sql);
                }
                catch (Exception err)
                {
                    LogWriter.WriteErrLog(err);
                }
            }
        }

        /// <summary>
        /// 根据断点续传下载系统参数
        /// </summary>
        public void DownLoadSystem(string branch_no)
        {
            // 增加判断，如果本地时间大于等于远程，则不执行，减少业务压力
            if (!this.DownLoadSysCheck())  //检查是否需要下载系统参数
            {
                // Skips the whole download when DownLoadSysCheck finds the local copy current, or
                // when that check fails.
                return;
            }

            // Captured before the download starts and stored as update_date afterwards.
            // DownLoadSysCheck compares it with the server's pub_promparm_save value on the next
            // call.
            DateTime dtNow = DateTime.Now;
            // These names serve three purposes at once: SQLite parameter names, column names read
            // from each server row, and the insert's column list. All three must stay in step.
            List<string> paramNames = new List<string>();
            paramNames.Add("sys_var_id");
            paramNames.Add("sys_var_name");
            paramNames.Add("sys_var_value");
            paramNames.Add("branch_no");

            DataTable item_dt = null;
            StringBuilder strItem = null;

            StringBuilder strSqliteItem = new StringBuilder();
            // "insert or ignore" skips a row whose (branch_no, sys_var_id) key is already present,
            // so a duplicate from the server does not abort the transaction.
            strSqliteItem.Append("insert or ignore into t_sys_system(sys_var_id,sys_var_name,sys_var_value,branch_no) ");
            strSqliteItem.Append("values(@sys_var_id,@sys_var_name,@sys_var_value,@branch_no)");

            // The delete and all inserts share this transaction. If any step throws, the rollback
            // in the catch puts the previous parameter rows back.
            System.Data.SQLite.SQLiteTransaction tran = this._sqlliteHelper.BeginSQLTrans();
            try
            {
                // Clears every local parameter, not just the listed ids, before the fresh copy
                // goes in.
                this._sqlliteHelper.ExecuteSql("delete from t_sys_system ", null, tran);
                strItem = new StringBuilder();

                SqlParameter[] parameter = new SqlParameter[]{
                    new SqlParameter("@branch_no",SqlDbType.VarChar,20)
                    };
                // A null branch becomes an empty string. When the server filters by branch_no,
                // that matches only rows with an empty branch.
                parameter[0].Value = branch_no ?? string.Empty;

                //下载系统参数表
                PubDal dal = new PubDal(this._helper);
                // When the server table has no branch_no column, the query selects '' as
                // branch_no. That keeps the column that GetSqliteParam reads from each row.
                if (dal.ExistsColumns("t_sys_system", "branch_no"))
                {
                    strItem.Append("select sys_var_id,sys_var_name,sys_var_value,branch_no from t_sys_system where " +
                        "branch_no = @branch_no and sys_var_id in('use_Pub_PromInterface','pos_cx_ma_sepcitem','pos_cx_ma_sepcitemex','pos_cx_ma_NoMultiple','pos_one_fgmg'," +
                        "'pos_cx_num_modify','gift_num','pos_return_tj','pos_sp_hint','pub_NoMultiplePlan','pub_prom_IsItemQtyCtrol',"
                        + "'pos_io_param','pos_log_days','pos_ps_nopu','unen_dis_nodis','pos_autoSelForOne','pub_synloadlocalprom','pos_no_changeitem','pos_plan_auto_selaLL','database_version','pub_Caculate4Decimal','pos_limit_spec','pub_fr_nomultiplan','pos_pe_nospecitem') ");
                }
                else
                {
                    strItem.Append("select sys_var_id,sys_var_name,sys_var_value,'' as branch_no from t_sys_system where " +
                        "sys_var_id in('use_Pub_PromInterface','pos_cx_ma_sepcitem','pos_cx_ma_sepcitemex','pos_cx_ma_NoMultiple','pos_one_fgmg'," +
                        "'pos_cx_num_modify','gift_num','pos_return_tj','pos_sp_hint','pub_NoMultiplePlan','pub_prom_IsItemQtyCtrol',"
                        + "'pos_io_param','pos_log_days','pos_ps_nopu','unen_dis_nodis','pos_autoSelForOne','pub_synloadlocalprom','pos_no_changeitem','pos_plan_auto_selaLL','database_version','pub_Caculate4Decimal','pos_limit_spec','pub_fr_nomultiplan','pos_pe_nospecitem') ");
                }

                // Only the listed sys_var_id values are copied; all other server parameters stay
                // off the local database.
                item_dt = this._helper.GetData(strItem.ToString(), parameter);

                // With no rows returned, the transaction still commits, leaving t_sys_system
                // empty.
                if (item_dt != null && item_dt.Rows.Count > 0)
                {
                    SQLiteParameter[] parameterSqlite;
                    foreach (DataRow dr in item_dt.Rows)
                    {
                        parameterSqlite = GetSqliteParam(dr, paramNames);
                        this._sqlliteHelper.ExecuteSql(strSqliteItem.ToString(), parameterSqlite, tran);
                    }
                }

                if (item_dt != null)
                {
                    item_dt.Dispose();
                }
                if (strItem != null)
                {
                    strItem = null;
                }

                // Commits before the download time is recorded, so a stored update_date always
                // belongs to a completed copy.
                tran.Commit();

                //更新本地系统参数表下载时间
                this.UpdateLocakDowntime("t_sys_system", dtNow);
            }
            catch (Exception err)
            {
                // Undoes the delete together with any inserts already made, then logs the error.
                // The download time is not updated in that case.
                tran.Rollback();
                LogWriter.WriteErrLog(err);
            }
            finally
            {
                if (tran != null)
                {
                    tran = null;
                }

                if (item_dt != null)
                {
                    item_dt.Dispose();
                }
                if (strItem != null)
                {
                    strItem = null;
                }
                if (strSqliteItem != null)
                {
                    strSqliteItem = null;
                }
            }
        }

        /// <summary>
        ///  下载促销规则表
        /// </summary>
        public void DownLoadPromRule()
        {
            // The rule table is small and keyed by rule_no. It has no child tables, so only
            // DownloadByTimeStamp runs.
            DataTransItem item = new DataTransItem("t_pub_plan_rule", "促销规则表");

            // Marks the item as stamp-driven, so ExecuteNonQueryLite stores the stamp of each
            // written batch.
            item.TimeStampExist = true;
            item.AddColumns(new string[] { "rule_no", "range_flag", "rule_describe", "rule_condition", "rule_result", "plu_flag", "time_stamp" });
            item["rule_no"].FKey = true;
            item["time_stamp"].OrderBy = true;
            // The local t_pub_plan_rule has no time_stamp column, and the column is flagged
            // InsertIgnore. It is still fetched so its value can move the paging bound forward.
            item["time_stamp"].InsertIgnore = true;
            item["time_stamp"].TypeName = "timestamp";
            this.DownloadByTimeStamp(item);
        }

        /// <summary>
        /// 下载促销单表
        /// </summary>
        /// <param name="branch_no"></param>
        public void DownLoadProm(string branch_no)
        {
            // Downloads changed plan masters, then replaces their four child tables, then fetches
            // the items and gift types the plans refer to. Any step returning early skips the ones
            // after it.
            DataTransItem item = new DataTransItem("t_pub_plan_master", "促销主表");
            item.TimeStampExist = true;

            if (this._helper.ColumnExists("t_pub_plan_master", "mutex_plan")) //SQL服务端软件升级不能将所有门店一起升级所以需要判断是否含有字段后再取数
            {
                if (this._helper.ColumnExists("t_pub_plan_master", "no_paywaylist")) //SQL服务端软件升级不能将所有门店一起升级所以需要判断是否含有字段后再取数
                {
                    // The three branches differ only in the trailing columns, so the selected list
                    // always matches what the server has. Locally these columns are added by
                    // CreatePubDb.
                    item.AddColumns(new string[] { "plan_no", "plan_name", "plan_memo", "begin_date", "end_date", "week", "vip_type", "oper_date", "oper_man", "confirm_date", 
                    "confirm_man", "stop_date", "stop_man", "approve_flag", "rule_no", "range_flag", "multiple_flag", "amt", "ex_amt", "is_time", 
                    "time_begin", "time_end", "card_limit", "cross_flag", "sale_price", "ex_amt1", "notacc_flag", "gift_type", "sect_dis", "over_nodis",
                    "et_give_qty", "orgi_cond", "orgi_compute", "pub_flag", "other1", "other2", "other3", "other4", "other5", 
                    "time_stamp","vipnew_flag","vipnew_inqty","mutex_plan","no_paywaylist" });
                }
                else
                {
                    item.AddColumns(new string[] { "plan_no", "plan_name", "plan_memo", "begin_date", "end_date", "week", "vip_type", "oper_date", "oper_man", "confirm_date", 
                    "confirm_man", "stop_date", "stop_man", "approve_flag", "rule_no", "range_flag", "multiple_flag", "amt", "ex_amt", "is_time", 
                    "time_begin", "time_end", "card_limit", "cross_flag", "sale_price", "ex_amt1", "notacc_flag", "gift_type", "sect_dis", "over_nodis",
                    "et_give_qty", "orgi_cond", "orgi_compute", "pub_flag", "other1", "other2", "other3", "other4", "other5", 
                    "time_stamp","vipnew_flag","vipnew_inqty","mutex_plan" });
                }
            }
            else
            {
                item.AddColumns(new string[] { "plan_no", "plan_name", "plan_memo", "begin_date", "end_date", "week", "vip_type", "oper_date", "oper_man", "confirm_date", 
                    "confirm_man", "stop_date", "stop_man", "approve_flag", "rule_no", "range_flag", "multiple_flag", "amt", "ex_amt", "is_time", 
                    "time_begin", "time_end", "card_limit", "cross_flag", "sale_price", "ex_amt1", "notacc_flag", "gift_type", "sect_dis", "over_nodis",
                    "et_give_qty", "orgi_cond", "orgi_compute", "pub_flag", "other1", "other2", "other3", "other4", "other5", 
                    "time_stamp","vipnew_flag","vipnew_inqty"});
            }

            // Each optional column is added only when the server has it. AlterPubDb must already
            // have added it locally, or the insert fails.
            if (this._helper.ColumnExists("t_pub_plan_master", "is_vip_day"))//兼容性处理，防止SQLSERVER没有是否指定日有效，下传失败
            {
                ItemField field = new ItemField("is_vip_day");
                item.Columns.Add(field);
            }
            if (this._helper.ColumnExists("t_pub_plan_master", "vip_day_list"))//兼容性处理，防止SQLSERVER没有有效日列表，下传失败
            {
                ItemField field = new ItemField("vip_day_list");
                item.Columns.Add(field);
            }
            if (this._helper.ColumnExists("t_pub_plan_master", "is_spec_day"))//兼容性处理，防止SQLSERVER没有特殊字段，下传失败
            {
                ItemField field = new ItemField("is_spec_day");
                item.Columns.Add(field);
            }
            if (this._helper.ColumnExists("t_pub_plan_master", "spec_day_type"))
            {
                ItemField field = new ItemField("spec_day_type");
                item.Columns.Add(field);
            }
            if (this._helper.ColumnExists("t_pub_plan_master", "spec_valid_type"))
            {
                ItemField field = new ItemField("spec_valid_type");
                item.Columns.Add(field);
            }

            // plan_no is the key collected for every downloaded master row; it drives the child
            // refresh below.
            item["plan_no"].FKey = true;
            item["time_stamp"].OrderBy = true;
            item["time_stamp"].InsertIgnore = true;
            item["time_stamp"].TypeName = "timestamp";
            // The condition selects plans with approve_flag 1 or 2 that are either in progress or
            // start in the future, and that are assigned to this branch in t_pub_plan_branch. Rows
            // with approve_flag 2 are turned into deletes by DownloadByTimeStamp. Quotes in
            // branch_no are doubled before being placed in the literal.
            item.Condition = string.Format(@" (approve_flag='1' or approve_flag='2') 
                  AND ((GETDATE() BETWEEN begin_date AND end_date) or begin_date >=getdate())
                  AND EXISTS (SELECT NULL FROM t_pub_plan_branch WHERE t_pub_plan_master.plan_no = t_pub_plan_branch.plan_no AND t_pub_plan_branch.branch_no = '{0}')", (branch_no ?? string.Empty).Replace("'", "''"));

            // Child items get an empty key list. DownloadByTimeStamp fills it with one key per
            // downloaded master row.
            DataTransItem item1 = new DataTransItem("t_pub_plan_detail", "促销明细信息");
            item1.AddColumns(new string[] { "plan_no", "row_id", "rule_para", "rule_val" });
            item1["plan_no"].FKey = true;
            item1["plan_no"].OrderBy = true;
            item1.Keys = new List<ItemKeyValue>();
            item.detailItemList.Add(item1);

            DataTransItem item2 = new DataTransItem("t_pub_plan_detail_b", "促销明细信息");
            item2.AddColumns(new string[] { "plan_no", "row_id", "range_flag", "item_no", "value", "extvalue", "limit_qty", "group_id", "begin_time", "end_time", "num1", "num2", "num3", "other1", "other2", "other3" });
            item2["plan_no"].FKey = true;
            item2["plan_no"].OrderBy = true;
            item2.Keys = new List<ItemKeyValue>();
            item.detailItemList.Add(item2);

            // Stop rows are matched by detail_id against detail row_id in the local price and
            // promotion queries.
            DataTransItem item3 = new DataTransItem("t_pub_plan_stop_branch", "促销终止门店商品表");
            item3.AddColumns(new string[] { "com_no", "plan_no", "row_id", "detail_id", "branch_no", "item_no", "memo" });
            item3["plan_no"].FKey = true;
            item3["plan_no"].OrderBy = true;
            item3.Keys = new List<ItemKeyValue>();
            item.detailItemList.Add(item3);

            // The longer column list is used only when the server has is_Specsav. The other three
            // columns of that list are assumed to come with it.
            DataTransItem item4 = new DataTransItem("t_pub_plan_sendext", "促销赠送/例外表");
            if (this._helper.ColumnExists("t_pub_plan_sendext", "is_Specsav"))
            {
                item4.AddColumns(new string[] { "plan_no", "row_id", "item_flag", "item_no", "qty", "amt", "valid_day_mode", "valid_day", "valid_begin_date", "valid_end_date", "start_day","is_Specsav",
                    "send_Specsav","check_cls","pay_rate"});
            }
            else
            {
                item4.AddColumns(new string[] { "plan_no", "row_id", "item_flag", "item_no", "qty", "amt", "valid_day_mode", "valid_day", "valid_begin_date", "valid_end_date", "start_day"});     
            }
            item4["plan_no"].FKey = true;
            item4["plan_no"].OrderBy = true;
            item4.Keys = new List<ItemKeyValue>();
            item.detailItemList.Add(item4);

            // Must run first: it fills the child key lists that the loop below and the item and
            // gift steps depend on.
            this.DownloadByTimeStamp(item);

            // Every master row adds its key to every child, so all four lists have the same count.
            // A zero count means no master changed, and the method returns before the item and
            // gift downloads.
            foreach (DataTransItem item_child in item.detailItemList)
            {
                if(item_child.Keys != null)
                {
                    if (item_child.Keys.Count == 0)
                    {
                        return;
                    }
                    // DownloadByKeys deletes and reloads the child rows of each key. It also
                    // removes deleted keys from the list, so the loops below see only live plans.
                    this.DownloadByKeys(item_child);
                }
            }

            //下传促销单条件中品牌、商品、单品
            string plan_no;
            // Uses item2's keys after DownloadByKeys has filtered them, so plans stopped on the
            // server get no item download.
            if (item2.Keys.Count > 0)
            {
                foreach (ItemKeyValue k in item2.Keys)
                {
                    plan_no = SISString.Str2Str(k.Value);
                    if (plan_no.Length > 0)
                    {
                        // Flag "0" takes the items from the plan's detail_b conditions; flag "1"
                        // (below) takes them from the sendext exception rows.
                        this.DownLoadPromItem(plan_no, branch_no, "0");
                    }
                }
            }

            bool isPubGiftEnable = false;
            DataTable dtGiftType = new DataTable();
            bool isDownPromSendGift = false;

            // When the server parameter is "1", gift types come from the t_pub_gift_type table
            // ("U" checks for a user table). Otherwise they come from the pr_pub_prom_gifttype
            // procedure ("P" checks for a procedure).
            string sqlText = @"select sys_var_value from t_sys_system where sys_var_id = 'use_Pub_GiftInterface'";
            object objPubPromInterface = this._helper.GetSingle(sqlText);
            if (SISString.TryStr(objPubPromInterface) == "1")
            {
                isPubGiftEnable = this._helper.DbObjectExists("t_pub_gift_type", "U");
                if (isPubGiftEnable)
                {
                    // The aliases gift_type and gift_type_name are the column names that
                    // DownLoadPromSendGift reads, so both sources must return them.
                    sqlText = @" SELECT gift_type = gift_type_id,   
                                         gift_type_name = gift_type_name+'['+gift_type_id+']',   
                                         type_flag = (case type_flag 
                                                       when '0' then '通用券'
                                                       when '1' then '品类券' 
                                                       when '2' then '品牌券'
                                                       when '3' then '单品券'
                                                       when '4' then '计次项目'
                                                       else type_flag end),   
		                                 gift_type2 = (case when gift_type='0' then '代金券' else '折扣券' end) 
                                         FROM t_pub_gift_type                                         
                                         order by gift_type_id asc   ";
                    dtGiftType = this._helper.GetData(sqlText);
                    // No gift types on the server turns the gift step off for every plan.
                    if (dtGiftType == null || dtGiftType.Rows.Count == 0)
                    {
                        isPubGiftEnable = false;
                    }
                }
            }
            else
            {
                isPubGiftEnable = this._helper.DbObjectExists("pr_pub_prom_gifttype", "P");
                if (isPubGiftEnable)
                {
                    sqlText = "exec pr_pub_prom_gifttype @gift_type = ''";
                    dtGiftType = this._helper.GetData(sqlText);
                    if (dtGiftType == null || dtGiftType.Rows.Count == 0)
                    {
                        isPubGiftEnable = false;
                    }
                }
            }

            //下传例外条件商品
            string plan_no1;
            // Gift types are fetched once, above, and reused for every plan that needs them.
            if (item4.Keys.Count > 0)
            {
                foreach (ItemKeyValue m in item4.Keys)
                {
                    plan_no1 = SISString.Str2Str(m.Value);
                    if (plan_no1.Length > 0)
                    {
                        this.DownLoadPromItem(plan_no1, branch_no, "1");

                        if (isPubGiftEnable)
                        {
                            // After the first plan whose gift rows lead to a successful insert,
                            // the flag is cleared. The same gift list is then not written again
                            // for each later plan.
                            isDownPromSendGift = this.DownLoadPromSendGift(plan_no1, dtGiftType);
                            if (isDownPromSendGift)
                            {
                                isPubGiftEnable = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// flag "0" derives items from the plan's detail_b conditions using the master's
        /// range_flag. Any other flag derives them from sendext rows with item_flag I, E or F.
        /// Items are written into local t_bd_item_info with the branch price when one exists.
        /// </summary>
        private void DownLoadPromItem(string plan_no, string branch_no, string flag)
        {
            int haveItem = 0;
            string str;
            string range_flag = string.Empty;
            if (flag == "0")//代表下传促销单中品牌、商品、单品(rule_para like 'ITEM%' or rule_para like 'BRAND%' or rule_para like 'CLS%')
            {
                // range_flag A or S needs no item list, so the method ends. Other values go on to
                // build the matching query below.
                range_flag = SISString.TryStr(this._helper.GetSingle("select range_flag from t_pub_plan_master where plan_no = '" + plan_no.Replace("'", "''") + "'"));
                if (range_flag == "A" || range_flag == "S")
                {
                    haveItem = 0;
                }
                else
                {
                    haveItem = 1;
                }
            }
            else //代表下传促销单中例外条件中商品(ph_item_flag In ( 'I', 'E','F'))
            {
                // "top 1 1" yields 1 when the plan has at least one I, E or F sendext row whose
                // item exists on the server. A result that converts to 0 ends the method.
                str = @" select top 1 1 from t_pub_plan_sendext b with(nolock),t_bd_item_info a with(nolock) where b.plan_no='" + plan_no.Replace("'", "''") +
                    "' and b.item_flag in('I','E','F') and a.item_no = b.item_no";
                haveItem = SISString.TryInt(this._helper.GetSingle(str));
            }
            if (haveItem == 0)
            {
                return;
            }
            List<SqlLiteTranParm> lstSql = new List<SqlLiteTranParm>();
            // Only used to build the insert statement and parameters; no paging or breakpoint is
            // involved here.
            DataTransItem item = new DataTransItem("t_bd_item_info", "商品表");
            item.AddColumns(new string[] { "item_no", "item_name", "item_clsno", "item_brand", "item_size", "sale_price", "item_subno" });
            item["item_no"].FKey = true;
            item["item_no"].OrderBy = true;
            item.Keys = new List<ItemKeyValue>();
            string Itemins = item.GetInsertSql();

            // Server-side parameters: plan_no selects the plan, and branch_no picks the branch
            // price row.
            SqlParameter[] parameter = new SqlParameter[]{
                new SqlParameter("@plan_no",SqlDbType.VarChar,20),
                new SqlParameter("@branch_no",SqlDbType.VarChar,20)
                };
            parameter[0].Value = plan_no;
            parameter[1].Value = branch_no;

            string sqlMain = string.Empty;
            if (flag == "0")
            {
                // isnull prefers the branch price from t_pc_branch_price. It falls back to the
                // item's own sale_price when the branch has no row for the item.
                sqlMain = @"select distinct item_no = a.item_no,item_name = a.item_name,item_clsno = a.item_clsno,item_brand = a.item_brand,item_size = a.item_size,
                          sale_price = isnull(c.sale_price,a.sale_price),a.item_subno
                          from t_pub_plan_detail_b b,t_bd_item_info a left join t_pc_branch_price c on a.item_no = c.item_no and c.branch_no =@branch_no 
                          where b.plan_no=@plan_no ";
                if (range_flag == "I")
                {
                    sqlMain += " and b.range_flag='I' and a.item_no = b.item_no ";
                }
                else if (range_flag == "B")
                {
                    sqlMain += " and (b.range_flag='B' and upper(b.item_no) = SUBSTRING(a.item_brand,1,len(b.item_no))) ";
                }
                else if (range_flag == "C")
                {
                    sqlMain += " and (b.range_flag='C' and upper(b.item_no) = SUBSTRING(a.item_clsno,1,len(b.item_no))) ";
                }
                else if (range_flag == "M")
                {
                    sqlMain += " and ((b.range_flag='B' and upper(b.item_no) = SUBSTRING(a.item_brand,1,len(b.item_no))) " +
                                   " or (b.range_flag='C' and upper(b.item_no) = SUBSTRING(a.item_clsno,1,len(b.item_no))))";
                }
            }
            else
            {
                sqlMain = @"select distinct item_no = a.item_no,item_name = a.item_name,item_clsno = a.item_clsno,item_brand = a.item_brand,item_size = a.item_size,
                          sale_price = isnull(c.sale_price,a.sale_price),a.item_subno
                          from t_pub_plan_sendext b,t_bd_item_info a left join t_pc_branch_price c on a.item_no = c.item_no and c.branch_no =@branch_no 
                          where b.item_flag in('I','E','F') and a.item_no = b.item_no and b.plan_no=@plan_no";
            }
            // distinct removes duplicates when several condition rows select the same item.
            DataTable dtmain = this._helper.GetData(sqlMain, parameter);
            if (dtmain != null && dtmain.Rows.Count > 0)
            {
                SqlLiteTranParm tls;
                foreach (DataRow dr in dtmain.Rows)
                {
                    tls = new SqlLiteTranParm();
                    tls.CommandText = Itemins;
                    tls.SqlParam = this.GetParameterLite(item.Columns, dr);
                    lstSql.Add(tls);
                }
                // Writes the item rows through the shared batch writer.
                this.ExecuteNonQueryLite(lstSql, item);
            }
        }

        /// <summary>
        /// Returns true only when the plan has at least one sendext row with item_flag G and a
        /// non-empty gift list has been written. DownLoadProm then stops calling it.
        /// </summary>
        private bool DownLoadPromSendGift(string plan_no, DataTable giftDt)
        {
            string str = "";
            // Counts the gift rows on the server, with quotes in plan_no doubled before being
            // placed in the literal.
            str = @" select count(*) from t_pub_plan_sendext  where item_flag='G' and plan_no='" + (plan_no ?? string.Empty).Replace("'", "''") + "'";
            object num = this._helper.GetSingle(str);
            if (SISString.TryInt(num) == 0)
            {
                return false;
            }

            List<SqlLiteTranParm> lstSql = new List<SqlLiteTranParm>();
            DataTransItem item = new DataTransItem("t_rm_gift_type", "礼券类型表");
            item.AddColumns(new string[] { "gift_type_id", "gift_type_name" });
            item["gift_type_id"].FKey = true;
            item["gift_type_id"].OrderBy = true;
            item.Keys = new List<ItemKeyValue>();
            string ins = item.GetInsertSql();

            if (giftDt != null && giftDt.Rows.Count > 0)
            {
                SqlLiteTranParm tls;
                List<SQLiteParameter> lstParam;
                foreach (DataRow dr in giftDt.Rows)
                {
                    tls = new SqlLiteTranParm();
                    tls.CommandText = ins;
                    //添加参数
                    lstParam = new List<SQLiteParameter>();
                    // Maps the server aliases gift_type and gift_type_name onto the local columns
                    // gift_type_id and gift_type_name.
                    lstParam.Add(new SQLiteParameter("@gift_type_id", SISString.TryStr(dr["gift_type"])));
                    lstParam.Add(new SQLiteParameter("@gift_type_name", SISString.TryStr(dr["gift_type_name"])));
                    tls.SqlParam = lstParam;

                    lstSql.Add(tls);
                }
                this.ExecuteNonQueryLite(lstSql, item);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces child rows per key: all DELETE statements are queued first, then the INSERTs of
        /// the rows selected page by page. Both run together in ExecuteNonQueryLite.
        /// </summary>
        private void DownloadByKeys(DataTransItem item)
        {
            List<SqlLiteTranParm> listSql = new List<SqlLiteTranParm>();
            string strIns = item.GetInsertSql();
            int total = 0;
            // Index is the paging position inside Keys and is read by GetSelectSql. It is reset
            // because the same item object can be processed again.
            item.Index = 0;

            SqlLiteTranParm tls;

            foreach (ItemKeyValue key in item.Keys)
            {
                // Every table name used by DownLoadProm's children contains "t_pub_plan", so their
                // rows are always deleted per key, then re-inserted. Deleting is what makes a
                // re-download replace the child rows rather than add to them.
                if (key.IsDelete || item.TableName.ToLower().IndexOf("t_pub_plan") >= 0)
                {
                    tls = new SqlLiteTranParm();
                    // key.Name is the master's FKey column (plan_no), so the delete removes every
                    // child row of that plan.
                    tls.CommandText = string.Format("DELETE FROM {0} WHERE {1} = @{1}", item.TableName, key.Name);
                    tls.SqlParam = new List<SQLiteParameter> { new SQLiteParameter("@" + key.Name, key.Value) };
                    listSql.Add(tls);
                }
            }

            // Replaces the list on the item itself. Callers that read Keys afterwards, as
            // DownLoadProm does, see only the keys of plans that were not deleted.
            item.Keys = item.Keys.Where(k => !k.IsDelete).ToList();

            // Index grows by Size on each pass until it reaches the key count. With 250 keys and a
            // Size of 100, the passes start at 0, 100 and 200, and the loop ends when Index
            // reaches 300.
            while (item.Index < item.Keys.Count)
            {
                DataTable dataTable = this._helper.GetData(item.GetSelectSql());
                try
                {
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            tls = new SqlLiteTranParm();
                            tls.CommandText = strIns;
                            tls.SqlParam = this.GetParameterLite(item.Columns, row);
                            listSql.Add(tls);
                        }
                        total = total + dataTable.Rows.Count;
                    }
                    // Advances even when a page returns no rows, so the loop always ends.
                    item.Index += item.Size;
                }
                finally
                {
                    if (dataTable != null)
                    {
                        dataTable.Dispose();
                    }
                }
            }

            // Deletes were queued before inserts, so a plan's old rows go before its new ones
            // arrive.
            this.ExecuteNonQueryLite(listSql, item);
        }

        /// <summary>
        /// Downloads the rows changed since the stored stamp, page by page. Each page's last stamp
        /// becomes the next page's lower bound. Changed keys are recorded in every child item, and
        /// all statements are written once paging has ended.
        /// </summary>
        private void DownloadByTimeStamp(DataTransItem item)
        {
            bool isExistsOper = false;
            // null or empty when no stamp is stored. ClearLocalPromData deletes the master's row
            // to force that state.
            string lastTimeStamp = this.GetLocalTimeStamp(item.TableName);
            foreach (DataTransItem child in item.detailItemList)
            {
                // Keys of a child must not be null here; DownLoadProm creates each list before
                // adding the child.
                child.Keys.Clear();
            }

            //findex (0->新增;1->离线修改)
            isExistsOper = item.Columns.Exists(a => a.Name == "approve_flag");

            // No stored stamp means a full reload: the local table is emptied first. approve_flag
            // is set to "1" so that only approved plans are fetched, and no stopped plans.
            if (string.IsNullOrEmpty(lastTimeStamp))
            {
                this._sqlliteHelper.ExecuteSql(item.GetDeleteSql());
                if (isExistsOper)
                {
                    item["approve_flag"].Value = "1";
                }
            }
            else if (isExistsOper)
            {
                // On an incremental run the approve_flag value is left empty, so rows with flag 2
                // also arrive and become deletes below.
                item["approve_flag"].Value = string.Empty;
            }

            List<SqlLiteTranParm> listSql = new List<SqlLiteTranParm>();
            // The stored stamp is handed to the SQL builders as the lower bound for the count and
            // for the first page.
            item["time_stamp"].Value = lastTimeStamp;
            string sqlRowCount = item.GetRowCountSql();
            LogWriter.WriteLog("item.RowCount的sql:" + sqlRowCount, false);
            object result = this._helper.GetSingle(item.GetRowCountSql());

            // Converts the server count, falling back to 0 when it cannot be read.
            item.RowCount = SISString.TryInt(result, 0);
            string promlist = string.Empty;

            if (item.TableName == "t_pub_plan_master")
            {
                LogWriter.WriteLog("获取本地时间戳：" + item.TableName + "|" + lastTimeStamp + "|" +item.RowCount.ToString(),false);
            }
            // Returning here leaves every child key list empty, which makes DownLoadProm stop
            // before its child, item and gift steps.
            if(item.RowCount == 0)
            {
                return;
            }
            
            // SingleOrDefault expects at most one FKey column. Two throw, and none leaves field
            // null, so the first row fails on field.Name.
            ItemField field = item.Columns.SingleOrDefault(t => t.FKey);
            string Ins = item.GetInsertSql();
            ItemKeyValue key;
            item.Index = 0;

            // Ends on an empty page or a short page. With a Size of 500 and 1200 changed rows, the
            // pages hold 500, 500 and 200, and the short third page stops the loop without a
            // fourth query.
            while (true)
            {
                DataTable dataTable = this._helper.GetData(item.GetSelectSql());
                try
                {
                    if (dataTable == null || dataTable.Rows.Count == 0)
                    {
                        break;
                    }
                    foreach (DataRow row in dataTable.Rows)
                    {
                        // The same key object goes into every child list, so the IsDelete set here
                        // is what DownloadByKeys sees.
                        key = new ItemKeyValue();
                        key.Name = field.Name;
                        key.Value = SISString.TryStr(row[field.Name]);

                        if (isExistsOper)
                        {
                            // approve_flag "2" turns the row into a delete of the local master
                            // and, through the shared key, of its child rows.
                            key.IsDelete = SISString.TryStr(row["approve_flag"]) == "2";
                        }

                        foreach (DataTransItem child in item.detailItemList)
                        {
                            child.Keys.Add(key);
                        }

                        SqlLiteTranParm tls = new SqlLiteTranParm();
                        if (key.IsDelete)
                        {
                            // A deleted plan's master row is removed, not inserted, so a stopped
                            // plan leaves the local tables.
                            tls.CommandText = string.Format("DELETE FROM {0} WHERE {1} = @{1}", item.TableName, key.Name);
                            tls.SqlParam = new List<SQLiteParameter> { new SQLiteParameter("@" + key.Name, key.Value) };
                        }
                        else
                        {
                            tls.CommandText = Ins;
                            tls.SqlParam = this.GetParameterLite(item.Columns, row);
                        }
                        listSql.Add(tls);

                        byte[] bytTimeStamp = null;
                        // The stamp arrives either as raw bytes or as base64 text. Both are turned
                        // into "0x" plus upper-case hex: bytes 00 00 00 00 00 01 2A 3F give
                        // "0x0000000000012A3F".
                        if (row["time_stamp"] is byte[])
                        {
                            bytTimeStamp = (byte[])row["time_stamp"];
                        }
                        else
                        {
                            bytTimeStamp = Convert.FromBase64String(row["time_stamp"].ToString());
                        }
                        lastTimeStamp = "0x" + BitConverter.ToString(bytTimeStamp).Replace("-", string.Empty);
                        // Storing the stamp on each statement lets ExecuteNonQueryLite save the
                        // stamp reached by each batch it writes.
                        tls.Value = lastTimeStamp;

                        if (item.TableName == "t_pub_plan_master")
                        {
                            promlist += key.Value + "|" + lastTimeStamp + ",";
                        }
                    }
                    if (item.TableName == "t_pub_plan_master")
                    {
                        LogWriter.WriteLog("促销单处理：" + promlist, false);
                        promlist = string.Empty;
                    }
                    // Moves the paging bound past the last row of this page before the next query.
                    item["time_stamp"].Value = lastTimeStamp;
                    item.Index += dataTable.Rows.Count;
                    if (dataTable.Rows.Count < item.Size)
                    {
                        break;
                    }
                }
                finally
                {
                    if (dataTable != null)
                    {
                        dataTable.Dispose();
                    }
                }
            }
            // Nothing is written locally until every page has been fetched. Deletes and inserts
            // run in the order the rows arrived.
            this.ExecuteNonQueryLite(listSql, item);
        }

        /// <summary>
        /// Writes the statements in batches through the SQLite helper. After each batch it updates
        /// the table's breakpoint row from what the helper returns.
        /// </summary>
        private void ExecuteNonQueryLite(List<SqlLiteTranParm> listSql, DataTransItem item)
        {
            const int executeSize = 5000; //分批更新
            SqlLiteTranParm tls;
            // Batches start at 0, 5000, 10000 and so on: 12000 statements go out in three calls,
            // the last holding 2000.
            for (int i = 0; i < listSql.Count; i += executeSize)
            {
                tls = this._sqlliteHelper.ExecuteNonQueryLite(listSql, item, i, executeSize);

                // Breakpoint-style items store the returned row index. Stamp-style items store the
                // returned stamp with bk_flag 0, but only when the stamp is not empty.
                if (item.BreakPointExist && tls.Index > -1)
                {
                    this.UpdateLocakBreakPoint(item.TableName, tls.Index, string.Empty);
                }
                else if (item.TimeStampExist && !string.IsNullOrEmpty(tls.Value))
                {
                    this.UpdateLocakBreakPoint(item.TableName, 0, tls.Value);
                }
            }
        }

        /// <summary>
        /// Upserts the download time of one table in the breakpoint table. A new row gets bk_flag 0
        /// and an empty time_stamp; an existing row has only update_date changed.
        /// </summary>
        private void UpdateLocakDowntime(string tableName, DateTime downTime)
        {
            string sql = string.Format("SELECT COUNT(1) FROM t_sys_cm_breakpoint WHERE  com_table = '{0}'", tableName);
            object count = this._sqlliteHelper.GetSingle(sql);
            if (SISString.TryInt(count, 0) == 0)
            {
                // The time is written as "yyyy-MM-dd HH:mm:ss" text, which GetLocalDownTime reads
                // back for DownLoadSysCheck.
                sql = string.Format(@"INSERT INTO t_sys_cm_breakpoint ( com_table, bk_flag, update_date, time_stamp)
                VALUES ( '{0}', {1}, '{2}', '{3}')", tableName, 0, downTime.ToString("yyyy-MM-dd HH:mm:ss"), "");
            }
            else
            {
                sql = string.Format(@"UPDATE t_sys_cm_breakpoint SET update_date = '{1}'
                 WHERE  com_table = '{0}'", tableName, downTime.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            this._sqlliteHelper.ExecuteSql(sql);
        }

        /// <summary>
        /// Upserts the progress of one table. A new row takes the current time from SQLite's
        /// datetime(), which is UTC. An existing row keeps its update_date and gets bk_flag and
        /// time_stamp replaced.
        /// </summary>
        private void UpdateLocakBreakPoint(string tableName, int maxPoint, string timeStamp)
        {
            string sql = string.Format("SELECT COUNT(1) FROM t_sys_cm_breakpoint WHERE  com_table = '{0}'", tableName);
            object count = this._sqlliteHelper.GetSingle(sql);
            if (SISString.TryInt(count, 0) == 0)
            {
                sql = string.Format(@"INSERT INTO t_sys_cm_breakpoint ( com_table, bk_flag, update_date, time_stamp)
                VALUES ( '{0}', {1}, datetime(), '{2}')", tableName, maxPoint, timeStamp);
            }
            else
            {
                sql = string.Format(@"UPDATE t_sys_cm_breakpoint SET bk_flag = {1}, time_stamp = '{2}'
                 WHERE  com_table = '{0}'", tableName, maxPoint, timeStamp);
            }
            this._sqlliteHelper.ExecuteSql(sql);
        }
        /// <summary>
        /// Builds one "@"-prefixed parameter per item column, read from the row by name. Every
        /// column of the item must exist in the row's table, or the DataType lookup throws.
        /// </summary>
        private List<SQLiteParameter> GetParameterLite(List<ItemField> columns, DataRow row)
        {
            List<SQLiteParameter> lstParam = new List<SQLiteParameter>();
            foreach (ItemField field in columns)
            {
                // String columns go through SISString.TryStr; every other type is passed as the
                // raw cell value, DBNull included.
                if (row.Table.Columns[field.Name].DataType == typeof(string))
                {
                    lstParam.Add(new SQLiteParameter(string.Format("@{0}", field.Name), SISString.TryStr(row[field.Name])));
                }
                else
                {
                    lstParam.Add(new SQLiteParameter(string.Format("@{0}", field.Name), row[field.Name]));
                }
            }
            return lstParam;
        }
        /// <summary>
        /// One parameter per listed name, with the cell value passed unchanged. The row must
        /// contain every listed column.
        /// </summary>
        private SQLiteParameter[] GetSqliteParam(DataRow dr, List<string> lstParam)
        {
            List<SQLiteParameter> lstSqlite = new List<SQLiteParameter>();
            foreach (string s in lstParam)
            {
                lstSqlite.Add(new SQLiteParameter(string.Format("@{0}", s), dr[s]));
            }
            return lstSqlite.ToArray();
        } 

        /// <summary>
        /// 取得本地时间戳
        /// </summary>
        /// <param name="tableName">除table名称以外</param>
        /// <returns></returns>
        private string GetLocalTimeStamp(string tableName)
        {
            // At most one row exists per table because com_table is the key.
            string sql = string.Format("SELECT time_stamp FROM t_sys_cm_breakpoint WHERE  com_table = '{0}'", tableName);
            object result = this._sqlliteHelper.GetSingle(sql);
            // A missing row and a NULL column both give null. An empty string stored by
            // UpdateLocakDowntime comes back as it is, and DownloadByTimeStamp treats both the
            // same way.
            if (result == null || result == DBNull.Value)
            {
                return null;
            }
            return SISString.TryStr(result);
        }

        /// <summary>
        /// Returns true (download) when there is no local time, no server value, or an unreadable
        /// server value, or when the local time is earlier. Local at 10:00 and server at 09:30
        /// returns false, so DownLoadSystem is skipped. Any exception also returns false.
        /// </summary>
        private bool DownLoadSysCheck()
        {
            try
            {
                DateTime? dtLocal = this.GetLocalDownTime("t_sys_system");
                if (dtLocal == null)
                    return true;

                // The server parameter pub_promparm_save is compared with the local update_date,
                // so a new download happens only after that server value moves past the last local
                // download.
                string sqlText = @"select top 1 sys_var_value from t_sys_system where sys_var_id='pub_promparm_save'";
                object objDtRemote = this._helper.GetSingle(sqlText);
                if (objDtRemote == null || objDtRemote == DBNull.Value)
                {
                    return true;
                }

                DateTime? dtRemote = SISString.TryDateTime(objDtRemote);
                if (dtRemote == null)
                    return true;

                if (dtLocal < dtRemote)
                    return true;

                return false;
            }
            catch (Exception err)
            {
                LogWriter.WriteErrLog(err);
                return false;
            }
        }

        /// <summary>
        /// 取得本地下传时间
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private DateTime? GetLocalDownTime(string tableName)
        {
            // Reads the update_date written by UpdateLocakDowntime; a missing row, a NULL value or
            // an exception gives null.
            try
            {
                string sql = string.Format("SELECT update_date FROM t_sys_cm_breakpoint WHERE  com_table = '{0}'", tableName);
                object result = this._sqlliteHelper.GetSingle(sql);
                if (result == null || result == DBNull.Value)
                {
                    return null;
                }
                return SISString.TryDateTime(result);
            }
            catch (Exception err)
            {
                LogWriter.WriteErrLog(err);
                return null;
            }
        }
        /// <summary>
        /// One row per column comes back in the "name" field; no rows come back when the table does
        /// not exist.
        /// </summary>
        private bool IsExistColumn(string tableName, string columnName)
        {
            string sql = string.Format("PRAGMA table_info({0})", tableName); //PRAGMA语句是SQLite特有的语句，用于返回表的结构
            DataTable dtTable = null;
            dtTable = this._sqlliteHelper.GetData(sql);

            // string.Equals here is ordinal and case-sensitive, so the name must be spelled
            // exactly as declared.
            bool isExist = dtTable.Rows.OfType<DataRow>().Any(r => r["name"].ToString().Equals(columnName));
            return isExist;
        }

        /// <summary>
        /// Returns the declared type upper-cased, or "" when the table or column is missing.
        /// UpdatePubDb compares the result with "VARCHAR(6)".
        /// </summary>
        public string GetColumnType(string tableName, string columnName)
        {
            string sql = string.Format("PRAGMA table_info({0})", tableName); //PRAGMA语句是SQLite特有的语句，用于返回表的结构
            DataTable dtTable = null;
            dtTable = this._sqlliteHelper.GetData(sql);

            DataRow row = dtTable.Rows.OfType<DataRow>().SingleOrDefault(r => r["name"].ToString().Equals(columnName));
            if (row != null)
            {
                return row["type"].ToString().ToUpper();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Reads sqlite_master; a count of "1" means the table exists. Any error is logged and
        /// treated as "missing".
        /// </summary>
        private bool IsExistTable(string tableName)
        {
            try
            {
                string sql = string.Format("select count(*) from sqlite_master where type='table' and name = '{0}'", tableName);
                object resultObj = this._sqlliteHelper.GetSingle(sql);
                if (resultObj.ToString() == "1")  //表存在
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception err)
            {
                LogWriter.WriteErrLog(err);
                return false;
            }
        }

        /// <summary>
        /// The index must belong to the given table, matched through tbl_name; an error is logged
        /// and treated as "missing".
        /// </summary>
        private bool IsExistIndex(string tableName, string indexName)
        {
            try
            {
                string sql = string.Format("select count(*) from sqlite_master where type='index' and tbl_name = '{0}' and name = '{1}'", tableName,indexName);
                object resultObj = this._sqlliteHelper.GetSingle(sql);
                if (resultObj.ToString() == "1")  //索引存在
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception err)
            {
                LogWriter.WriteErrLog(err);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 获取商品在某个门店专柜的是否允许销售
        /// </summary>
        /// <param name="item_no">商品编码</param>
        /// <param name="branch_no">专柜编号</param>
        /// <returns></returns>
        public string GetItemSaleFlag(string item_no, string branch_no)
        {
            // Returns "0" whatever the arguments are.
            return "0";
        }

        /// <summary>
        /// 本地删除过期促销单
        /// </summary>
        public void LocalDelExpire()
        {
            // Removes plans whose end_date lies before the start of the current day.
            // date('now','start of day') has no 'localtime' modifier, so the boundary is UTC
            // midnight.
            string t_pub_plan_master = "t_pub_plan_master";
            string t_pub_plan_detail = "t_pub_plan_detail";
            string t_pub_plan_detail_b = "t_pub_plan_detail_b";
            string t_pub_plan_sendext = "t_pub_plan_sendext";
            
            string sql = "";
            // Child tables are cleared first because their subquery looks up plan numbers in the
            // master. Deleting the master first would leave the children nothing to match.
            sql = string.Format("delete from {0} where plan_no in (select m.plan_no from t_pub_plan_master m where m.end_date < date('now','start of day')) ", t_pub_plan_detail);
            this._sqlliteHelper.ExecuteSql(sql);

            sql = string.Format("delete from {0} where plan_no in (select m.plan_no from t_pub_plan_master m where m.end_date < date('now','start of day')) ", t_pub_plan_detail_b);
            this._sqlliteHelper.ExecuteSql(sql);

            sql = string.Format("delete from {0} where plan_no in (select m.plan_no from t_pub_plan_master m where m.end_date < date('now','start of day')) ", t_pub_plan_sendext);
            this._sqlliteHelper.ExecuteSql(sql);

            sql = string.Format("delete from {0} where plan_no in (select m.plan_no from t_pub_plan_master m where m.end_date < date('now','start of day')) ", t_pub_plan_master);
            this._sqlliteHelper.ExecuteSql(sql);

        }

        /// <summary>
        /// 下传商品表没有货号(12.3版本没有货号)的时候调用方法清空本地促销数据重新下发
        /// </summary>
        public void ClearLocalPromData()
        {
            // Wipes all local promotion and item data when any item has no item_subno or when the
            // local parameter PromDStatus is "S". The next DownLoadProm then does a full reload.
            try
            {
                //在完全加载时间戳标志，则表示下传商品表子码货号品牌或类型没有的时候有设置增量下载
                string paramName = GetParamValue("PromDStatus", "");

                // Returns 1 as soon as one item with a NULL item_subno is found; "limit 1" stops
                // the scan there.
                object objValue = this._sqlliteHelper.GetSingle("select 1 from t_bd_item_info where item_subno is null limit 1");
                if (SISString.TryInt(objValue) > 0 || paramName == "S")
                {
                    LogWriter.WriteLog("清空本地促销数据开始", false);
                    var sqlList = new List<string>();
                    sqlList.Add("delete from t_bd_item_info");
                    sqlList.Add("delete from t_pub_plan_master");
                    sqlList.Add("delete from t_pub_plan_detail");
                    sqlList.Add("delete from t_pub_plan_detail_b");
                    sqlList.Add("delete from t_pub_plan_sendext");
                    sqlList.Add("delete from t_pub_plan_stop_branch");
                    sqlList.Add("delete from t_rm_gift_type");
                    // Removing the master's breakpoint row makes GetLocalTimeStamp return null,
                    // which DownloadByTimeStamp treats as a full reload.
                    sqlList.Add("delete from t_sys_cm_breakpoint where com_table = 't_pub_plan_master'");

                    // The deletes run one by one without a transaction. An exception stops the
                    // remaining deletes and is logged by the catch below.
                    foreach (string sql in sqlList)
                    {
                        this._sqlliteHelper.ExecuteSql(sql);
                    }
                    LogWriter.WriteLog("清空本地促销数据结束", false);
                }
            }
            catch (Exception err)
            {
                LogWriter.WriteErrLog(err);
            }
        }

        #region 查询方法

        /// <summary>
        /// 按商品、品类、品牌、供应商取当前有效的促销单
        /// </summary>
        public DataTable GetPromoteMaster(List<string> item_no, List<string> cls_no, List<string> brand_no, List<string> sup_no, string branchNo, string vipType, string pluFlag, int select_flag)
        {
            // Item numbers become a quoted list with trailing '|' characters removed and quotes
            // doubled: ["A1|","B'2"] gives "'A1','B''2'". An empty list gives "in ()", which
            // SQLite accepts and which matches nothing.
            StringBuilder strItems = new StringBuilder();
            for (int i = 0; i < item_no.Count; i++)
            {
                if (i == item_no.Count - 1)
                {
                    strItems.AppendFormat("'{0}'", item_no[i].TrimEnd('|').Replace("'", "''"));
                }
                else
                {
                    strItems.AppendFormat("'{0}',", item_no[i].TrimEnd('|').Replace("'", "''"));
                }
            }

            // Builds an inline table from one-row selects joined by union: ["0102|","03"] becomes
            // "select '0102' as item_clsno union select '03' as item_clsno". An empty list gives
            // one row holding '', so the exists subquery below still has a table to read.
            StringBuilder strCls = new StringBuilder();
            if (cls_no.Count == 0)
            {
                strCls.Append(" select '' as item_clsno ");
            }
            else
            {
                for (int i = 0; i < cls_no.Count; i++)
                {
                    strCls.AppendFormat(" select '{0}' as item_clsno ", cls_no[i].TrimEnd('|').Replace("'", "''"));
                    if (i != cls_no.Count - 1)
                    {
                        strCls.Append(" union ");
                    }
                }
            }

            StringBuilder strBrand = new StringBuilder();
            if (brand_no.Count == 0)
            {
                strBrand.Append(" select '' as item_brand ");
            }
            else
            {
                for (int i = 0; i < brand_no.Count; i++)
                {
                    strBrand.AppendFormat(" select '{0}' as item_brand ", brand_no[i].TrimEnd('|').Replace("'", "''"));
                    if (i != brand_no.Count - 1)
                    {
                        strBrand.Append(" union ");
                    }
                }
            }

            StringBuilder strSup = new StringBuilder();
            if (sup_no.Count == 0)
            {
                strSup.Append(" select '' as item_sup ");
            }
            else
            {
                for (int i = 0; i < sup_no.Count; i++)
                {
                    strSup.AppendFormat(" select '{0}' as item_sup ", sup_no[i].TrimEnd('|').Replace("'", "''"));
                    if (i != sup_no.Count - 1)
                    {
                        strSup.Append(" union ");
                    }
                }
            }

            // Both halves of the union must return the same columns in the same order; the
            // full-store half below repeats this list.
            StringBuilder sql = new StringBuilder();
            sql.Append("select t_pub_plan_master.plan_no as plan_no,t_pub_plan_master.card_limit as card_limit,t_pub_plan_master.confirm_date as confirm_date,t_pub_plan_master.plan_name as plan_name,ifnull(t_pub_plan_master.multiple_flag,'0') as multiple_flag,t_pub_plan_master.amt as amt,t_pub_plan_master.ex_amt as ex_amt,t_pub_plan_master.is_time as is_time,t_pub_plan_master.time_begin as time_begin,t_pub_plan_master.time_end as time_end,t_pub_plan_master.cross_flag as cross_flag,t_pub_plan_master.vip_type as vip_type,");
            sql.Append("t_pub_plan_rule.rule_no as rule_no,t_pub_plan_rule.range_flag as range_flag,t_pub_plan_rule.rule_describe as rule_describe,C.row_id as row_id,C.rule_para as rule_para,C.rule_val as rule_val,t_pub_plan_master.notacc_flag as notacc_flag,t_pub_plan_master.gift_type as gift_type,t_pub_plan_master.sect_dis as sect_dis,t_pub_plan_master.over_nodis as over_nodis,ifnull(t_pub_plan_master.et_give_qty,0) as et_give_qty,t_pub_plan_master.orgi_cond as orgi_cond,t_pub_plan_master.orgi_compute as orgi_compute,ifnull(t_pub_plan_master.pub_flag,1) as  pub_flag,t_pub_plan_master.vipnew_flag as vipnew_flag,t_pub_plan_master.vipnew_inqty as vipnew_inqty,ifnull(t_pub_plan_master.other2,'') as other2,ifnull(t_pub_plan_master.other3,'') as other3");
            // The optional columns are always present in the result, filled with '' when the local
            // table lacks them, so callers get a fixed set of columns.
            if (this.IsExistColumn("t_pub_plan_master", "mutex_plan"))
            {
                sql.Append(",t_pub_plan_master.mutex_plan as mutex_plan ");
            }
            else
            {
                sql.Append(",'' as mutex_plan ");
            }
            if (this.IsExistColumn("t_pub_plan_master", "no_paywaylist"))
            {
                sql.Append(",t_pub_plan_master.no_paywaylist as no_paywaylist ");
            }
            else
            {
                sql.Append(",'' as no_paywaylist ");
            }
            sql.Append(" from t_pub_plan_master inner join t_pub_plan_rule on (t_pub_plan_master.rule_no = t_pub_plan_rule.rule_no and t_pub_plan_master.range_flag = t_pub_plan_rule.range_flag) ");
            sql.Append(" inner join ");
            sql.Append(" (select A.* from ");
            // Removes detail rows that this branch has stopped, matching stop detail_id to detail
            // row_id.
            if (this.IsExistTable("t_pub_plan_stop_branch"))
            {
                sql.Append(" (select * from t_pub_plan_detail where not exists (select 1 from t_pub_plan_stop_branch s where s.plan_no = t_pub_plan_detail.plan_no and s.branch_no = @branch_no and s.detail_id = t_pub_plan_detail.row_id)) A ");
            }
            else
            {
                sql.Append(" t_pub_plan_detail A ");
            }
            // B collects the (plan_no, row_id) pairs where any condition matches the cart. Joining
            // A on both columns returns every rule row of a matching row, not only the row that
            // matched.
            sql.AppendFormat(" inner join (select distinct plan_no,row_id from t_pub_plan_detail where (rule_para='ITEM1' and rule_val in ({0})) ", strItems.ToString());
            // Class conditions match by prefix, without regard to case: rule "01" matches class
            // "0102" because substr('0102',1,2) is "01".
            sql.AppendFormat(" or (rule_para like 'CLS%' and exists(select 1 from ({0}) t_bd_item_cls where upper(t_pub_plan_detail.rule_val) = upper(substr(t_bd_item_cls.item_clsno,1,length(rule_val))) )) ", strCls.ToString());
            // With UseEqualForPP, a brand condition must equal the whole brand; otherwise it
            // matches by prefix like classes do.
            if (this._spCon.SParam.UseEqualForPP)
            {
                sql.AppendFormat(" or (rule_para like 'BRAND%' and exists(select 1 from ({0}) t_bd_item_brand where upper(t_pub_plan_detail.rule_val) = upper(t_bd_item_brand.item_brand) )) ", strBrand.ToString());
            }
            else
            {
                sql.AppendFormat(" or (rule_para like 'BRAND%' and exists(select 1 from ({0}) t_bd_item_brand where upper(t_pub_plan_detail.rule_val) = upper(substr(t_bd_item_brand.item_brand,1,length(rule_val))) )) ", strBrand.ToString());
            }
            // Supplier conditions are checked only when supplier numbers were given.
            if (sup_no.Count > 0)
            {
                sql.AppendFormat(" or (rule_para like 'SUP%' and exists(select 1 from ({0}) t_bd_item_sup where upper(t_pub_plan_detail.rule_val) = upper(substr(t_bd_item_sup.item_sup,1,length(rule_val))) )) ", strSup.ToString());
            }
            sql.Append(" ) B on A.plan_no=B.plan_no and A.row_id=B.row_id) C on t_pub_plan_master.plan_no=C.plan_no ");
            // PG, FQ and DM plans are left out here; they have their own query methods below.
            sql.Append(" where (t_pub_plan_master.approve_flag = '1') and t_pub_plan_master.rule_no!='PG' and t_pub_plan_master.rule_no!='FQ' and t_pub_plan_master.rule_no!='DM' ");
            sql.Append(" and (t_pub_plan_rule.plu_flag = @plug_flag) ");
            sql.Append(" and t_pub_plan_master.range_flag!='A' ");
            // strftime('%w') gives 0 for Sunday through 6 for Saturday. Sunday is mapped to 7, and
            // the result picks a one-based character of week: on Wednesday the third character
            // must be '1', on Sunday the seventh.
            sql.Append(" and (substr(t_pub_plan_master.week, (case strftime('%w', datetime('now','localtime')) when '0' then '7' else strftime('%w', datetime('now','localtime')) end) , 1) = '1') ");
            // Both ends are compared as local dates and are inclusive, so a plan ending today
            // still applies all day.
            sql.Append(" and (date('now','localtime') between date(begin_date) and date(end_date)) ");
            // A plan applies to all customers, or lists the card type in its comma list, or has
            // vip_type equal to @vip_type1. With vip_type "01,03" and card type "03", the text
            // ",01,03," is like "%,03,%", so the plan matches.
            sql.Append(" and (t_pub_plan_master.vip_type ='ALL' or t_pub_plan_master.vip_type = '无' or ','||ifnull(t_pub_plan_master.vip_type,'')||',' like @vip_type or t_pub_plan_master.vip_type = @vip_type1)");

            //全场促销
            if (select_flag == 1)
            {
                // Adds full-store plans (range_flag A) when select_flag is 1. These need no item
                // match, so their detail rows join the master directly.
                sql.Append(" union all ");
                sql.Append("select t_pub_plan_master.plan_no,t_pub_plan_master.card_limit as card_limit,t_pub_plan_master.confirm_date,t_pub_plan_master.plan_name,ifnull(t_pub_plan_master.multiple_flag,'0') as multiple_flag,t_pub_plan_master.amt as amt,t_pub_plan_master.ex_amt as ex_amt,t_pub_plan_master.is_time as is_time,t_pub_plan_master.time_begin as time_begin,t_pub_plan_master.time_end as time_end,t_pub_plan_master.cross_flag as cross_flag,t_pub_plan_master.vip_type as vip_type,");
                sql.Append("t_pub_plan_rule.rule_no,t_pub_plan_rule.range_flag,t_pub_plan_rule.rule_describe,");
                sql.Append("t_pub_plan_detail.row_id,t_pub_plan_detail.rule_para,t_pub_plan_detail.rule_val,t_pub_plan_master.notacc_flag as notacc_flag,t_pub_plan_master.gift_type as gift_type,t_pub_plan_master.sect_dis as sect_dis,t_pub_plan_master.over_nodis as over_nodis,ifnull(t_pub_plan_master.et_give_qty,0) as et_give_qty,t_pub_plan_master.orgi_cond as orgi_cond,t_pub_plan_master.orgi_compute as orgi_compute,ifnull(t_pub_plan_master.pub_flag,1) as  pub_flag,t_pub_plan_master.vipnew_flag as vipnew_flag,t_pub_plan_master.vipnew_inqty as vipnew_inqty,ifnull(t_pub_plan_master.other2,'') as other2,ifnull(t_pub_plan_master.other3,'') as other3 ");
                if (this.IsExistColumn("t_pub_plan_master", "mutex_plan"))
                {
                    sql.Append(",t_pub_plan_master.mutex_plan as mutex_plan ");
                }
                else
                {
                    sql.Append(",'' as mutex_plan ");
                }
                if (this.IsExistColumn("t_pub_plan_master", "no_paywaylist"))
                {
                    sql.Append(",t_pub_plan_master.no_paywaylist as no_paywaylist ");
                }
                else
                {
                    sql.Append(",'' as no_paywaylist ");
                }
                sql.Append(" from t_pub_plan_master inner join t_pub_plan_rule on (t_pub_plan_master.rule_no = t_pub_plan_rule.rule_no and t_pub_plan_master.range_flag = t_pub_plan_rule.range_flag) ");
                sql.Append(" inner join t_pub_plan_detail on t_pub_plan_master.plan_no=t_pub_plan_detail.plan_no ");
                sql.Append(" where (t_pub_plan_master.approve_flag = '1' ) and t_pub_plan_master.rule_no!='PG' and t_pub_plan_master.rule_no!='FQ' and t_pub_plan_master.rule_no!='DM' ");
                sql.Append(" and (t_pub_plan_rule.plu_flag = @plug_flag) ");
                sql.Append(" and t_pub_plan_master.range_flag='A'  ");
                if (this.IsExistTable("t_pub_plan_stop_branch"))
                {
                    // Here the stop check is applied to the detail rows directly, because this
                    // half has no inner A/B join.
                    sql.Append(" and not exists (select 1 from t_pub_plan_stop_branch s where s.plan_no = t_pub_plan_detail.plan_no and s.branch_no = @branch_no and s.detail_id = t_pub_plan_detail.row_id) ");
                }
                sql.Append(" and (substr(t_pub_plan_master.week, (case strftime('%w', datetime('now','localtime')) when '0' then '7' else strftime('%w', datetime('now','localtime')) end) , 1) = '1') ");
                sql.Append(" and (date('now','localtime') between date(begin_date) and date(end_date)) ");
                sql.Append(" and (t_pub_plan_master.vip_type ='ALL' or t_pub_plan_master.vip_type = '无' or ','||ifnull(t_pub_plan_master.vip_type,'')||',' like @vip_type or t_pub_plan_master.vip_type = @vip_type1) ");
            }

            SQLiteParameter[] parameter = new SQLiteParameter[]{
                new SQLiteParameter("@plug_flag", DbType.String),
                new SQLiteParameter("@vip_type", DbType.String),
                new SQLiteParameter("@vip_type1", DbType.String),
                new SQLiteParameter("@branch_no", DbType.String)
                };
            parameter[0].Value = pluFlag;
            // Without a card, @vip_type is '' and @vip_type1 is "N". With a card, @vip_type
            // becomes "%,type,%" and @vip_type1 is "Y", matching plans marked for any member.
            if (string.IsNullOrEmpty(vipType))
            {
                parameter[1].Value = "";
                parameter[2].Value = "N";
            }
            else
            {
                parameter[1].Value = "%," + vipType + ",%";
                parameter[2].Value = "Y";
            }
            parameter[3].Value = branchNo;

            LogWriter.WriteLog(sql.ToString(), true);
            return this._sqlliteHelper.GetData(sql.ToString(), parameter);
        }

        /// <summary>
        /// 按促销单号取促销单
        /// </summary>
        public DataTable GetPromoteMasterByPlanNo(List<string> planNoList)
        {
            // Fetches approved plans by number, with no date, week, branch or member filter. The
            // rule description comes from a scalar subquery, so a plan without a matching rule row
            // still appears, with a null description.
            StringBuilder sql = new StringBuilder();
            sql.Append(@"SELECT  t_pub_plan_master.plan_no ,
                                    t_pub_plan_master.confirm_date ,
                                    t_pub_plan_master.plan_name ,
                                    t_pub_plan_master.multiple_flag,
                                    t_pub_plan_master.amt ,
                                    t_pub_plan_master.ex_amt ,
                                    t_pub_plan_master.rule_no ,
                                    t_pub_plan_master.range_flag ,
                                    t_pub_plan_master.vip_type ,
                                    ifnull(t_pub_plan_master.other2,'') as other2,
                                    ( SELECT    rule_describe
                                      FROM      t_pub_plan_rule temp
                                      WHERE     temp.rule_no = t_pub_plan_master.rule_no
                                                AND temp.range_flag = t_pub_plan_master.range_flag
                                    ) AS rule_describe ,
                                    C.row_id ,
                                    C.rule_para ,
                                    C.rule_val");
            if (this.IsExistColumn("t_pub_plan_master", "mutex_plan"))
            {
                sql.Append(",t_pub_plan_master.mutex_plan as mutex_plan ");
            }
            else
            {
                sql.Append(",'' as mutex_plan ");
            }
            if (this.IsExistColumn("t_pub_plan_master", "no_paywaylist"))
            {
                sql.Append(",t_pub_plan_master.no_paywaylist as no_paywaylist ");
            }
            else
            {
                sql.Append(",'' as no_paywaylist ");
            }
            sql.Append(@"
                            FROM    t_pub_plan_master
                                    INNER JOIN t_pub_plan_detail C ON ( t_pub_plan_master.plan_no = C.plan_no
                                                                     )  WHERE  (");
            bool isFirst = true;
            List<SQLiteParameter> lstParam = new List<SQLiteParameter>();
            // Each plan number gets its own numbered parameter joined by "or": two plans give
            // "plan_no = @plan_no0 or plan_no = @plan_no1".
            foreach (string planNo in planNoList)
            {
                string paramName = "@plan_no" + lstParam.Count.ToString();
                lstParam.Add(new SQLiteParameter(paramName, planNo));
                if (isFirst)
                {
                    sql.Append(" t_pub_plan_master.plan_no = " + paramName);
                    isFirst = false;
                }
                else
                {
                    sql.Append(" or t_pub_plan_master.plan_no = " + paramName);
                }
            }
            // An empty list leaves "( 1=0)", so the query returns no rows and is still valid.
            if (isFirst)
                sql.Append(" 1=0");
            sql.Append(") and t_pub_plan_master.approve_flag = '1'");
            return this._sqlliteHelper.GetData(sql.ToString(), lstParam.ToArray());
        }

        /// <summary>
        /// 取当前有效的PG促销单
        /// </summary>
        public DataTable GetPlanOfPG(string in_item, string branchNo, string vipType)
        {
            // Returns the rule rows of approved PG plans active today and on today's weekday,
            // filtered by member status.
            StringBuilder sql = new StringBuilder();
            List<SQLiteParameter> lstParam = new List<SQLiteParameter>();
            sql.Append("select t_pub_plan_master.plan_no,t_pub_plan_detail.row_id,t_pub_plan_detail.rule_para,t_pub_plan_detail.rule_val,t_pub_plan_master.is_time,t_pub_plan_master.time_begin,t_pub_plan_master.time_end,t_pub_plan_master.vipnew_flag  ");
            sql.Append(" from t_pub_plan_master inner join t_pub_plan_detail on t_pub_plan_master.plan_no=t_pub_plan_detail.plan_no ");
            sql.Append(" where (t_pub_plan_master.approve_flag = '1') and t_pub_plan_master.rule_no='PG' ");
            sql.Append(" and (substr(t_pub_plan_master.week, (case strftime('%w', datetime('now','localtime')) when '0' then '7' else strftime('%w', datetime('now','localtime')) end) , 1) = '1') ");
            sql.Append(" and (date('now','localtime') between date(begin_date) and date(end_date)) ");
            // Without a card, only plans open to everyone qualify: empty, NULL, 'ALL', 'N' or '无'.
            // A NULL vip_type can only match here, because concatenating NULL makes the LIKE below
            // NULL.
            if (string.IsNullOrEmpty(vipType))
            {
                sql.Append(" and (t_pub_plan_master.vip_type = '' or t_pub_plan_master.vip_type ='ALL' or t_pub_plan_master.vip_type is null  or t_pub_plan_master.vip_type = 'N' or t_pub_plan_master.vip_type = '无' ) ");
            }
            else
            {
                sql.Append(" and (','||t_pub_plan_master.vip_type||',' like @vip_type or t_pub_plan_master.vip_type ='ALL'  or t_pub_plan_master.vip_type = 'Y' or t_pub_plan_master.vip_type = '无') ");
                // Matching the type as a whole comma-separated entry keeps type "1" from matching
                // a list that only holds "11".
                lstParam.Add(new SQLiteParameter("@vip_type", "%," + vipType + ",%"));
            }
            return this._sqlliteHelper.GetData(sql.ToString(), lstParam.ToArray());
        }

        /// <summary>
        /// 取当前有效的PG促销单(含明细)
        /// </summary>
        public DataTable GetPlanOfPGNew(string in_item, string branchNo, string vipType)
        {
            // Returns each (plan, row, group) of active PG plans, together with any of its
            // detail_b rows whose item is in in_item. in_item is placed as-is after "in", so it
            // must be a parenthesised list such as "('A','B')".
            StringBuilder sql = new StringBuilder();
            List<SQLiteParameter> lstParam = new List<SQLiteParameter>();
            // The left join keeps groups with no cart item; those rows carry item_no 'NOITEM' from
            // ifnull. flow_id is SQLite's rowid of the detail_b row.
            sql.AppendFormat(@"select  
                        a.plan_no,
                        a.is_time,
                        a.time_begin,a.time_end,a.vipnew_flag,
                        b.row_id,b.group_id,
                        c.rowid as flow_id,c.row_id as row_id_r,
                        c.group_id as group_id_r,
                        c.range_flag,ifnull(c.item_no,'NOITEM') as item_no,
                        c.value,c.extvalue,c.limit_qty,c.num1,c.num2,c.num3,c.other1,c.other2,c.other3
                        from t_pub_plan_master a,
                        (
                        select t1.plan_no,t1.row_id,t1.group_id from t_pub_plan_detail_b t1,t_pub_plan_master t2 
                        where t1.plan_no = t2.plan_no and t2.approve_flag = '1' and t2.rule_no = 'PG'
                        and (date('now','localtime') between date(t2.begin_date) and date(t2.end_date))
                        group by t1.plan_no,t1.row_id,t1.group_id
                        ) b
                        left join t_pub_plan_detail_b c on c.plan_no = b.plan_no and c.row_id = b.row_id and c.group_id = b.group_id
                        and c.item_no in {0}
                        where a.plan_no = b.plan_no
                        and a.approve_flag = '1' and a.rule_no='PG'
                        and (date('now','localtime') between date(a.begin_date) and date(a.end_date))                        
                        and (substr(a.week, (case strftime('%w', datetime('now','localtime')) when '0' then '7' else strftime('%w', datetime('now','localtime')) end) , 1) = '1')", in_item);
            if (string.IsNullOrEmpty(vipType))
            {
                sql.Append(" and (a.vip_type = '' or a.vip_type ='ALL' or a.vip_type is null  or a.vip_type = 'N' or a.vip_type = '无' ) ");
            }
            else
            {
                sql.Append(" and (','||a.vip_type||',' like @vip_type or a.vip_type ='ALL'  or a.vip_type = 'Y' or a.vip_type = '无') ");
                lstParam.Add(new SQLiteParameter("@vip_type", "%," + vipType + ",%"));
            }
            return this._sqlliteHelper.GetData(sql.ToString(), lstParam.ToArray());
        }

        /// <summary>
        /// 按促销单号取PG促销单
        /// </summary>
        public DataTable GetPlanOfPGByPlanNo(List<string> planNoList)
        {
            // Same numbered-parameter "or" list as GetPromoteMasterByPlanNo, limited to approved
            // PG plans, with no date or week filter.
            StringBuilder sql = new StringBuilder();
            sql.Append("select t_pub_plan_master.plan_no,t_pub_plan_detail.row_id,t_pub_plan_detail.rule_para,t_pub_plan_detail.rule_val,t_pub_plan_master.vipnew_flag");
            sql.Append(" from t_pub_plan_master inner join t_pub_plan_detail on t_pub_plan_master.plan_no=t_pub_plan_detail.plan_no ");
            sql.Append(" where  t_pub_plan_master.approve_flag = '1' and  t_pub_plan_master.rule_no='PG'  and (");
            bool isFirst = true;
            List<SQLiteParameter> lstParam = new List<SQLiteParameter>();
            foreach (string planNo in planNoList)
            {
                string paramName = "@plan_no" + lstParam.Count.ToString();
                lstParam.Add(new SQLiteParameter(paramName, planNo));
                if (isFirst)
                {
                    sql.Append(" t_pub_plan_master.plan_no = " + paramName);
                    isFirst = false;
                }
                else
                {
                    sql.Append(" or t_pub_plan_master.plan_no = " + paramName);
                }
            }
            if (isFirst)
                sql.Append(" 1=0");
            sql.Append(" )");
            return this._sqlliteHelper.GetData(sql.ToString(), lstParam.ToArray());
        }

        /// <summary>
        /// 取促销单某行的赠品明细
        /// </summary>
        public DataTable GetSendDetail(string plan_no, int rowid)
        {
            // Returns the gift rows (BARCODE%) and quantity rows (R%) of one plan row, joined to
            // local items on trimmed item numbers. para_id removes "BARCODE" and then every "R",
            // so "BARCODE2" and "R2" both give "2" and can be paired.
            StringBuilder sql = new StringBuilder();
            sql.Append("select A.plan_no,A.rule_para,A.rule_val,B.item_no,B.item_name,'' item_rem ,B.item_subno ,'' unit_no,B.sale_price,REPLACE(REPLACE(A.rule_para,'BARCODE',''),'R','') as para_id from t_pub_plan_detail A left join t_bd_item_info B on trim(A.rule_val)=trim(B.item_no) ");
            // rowid is an int and is formatted straight into the text; plan_no is bound as a
            // parameter.
            sql.AppendFormat(" where A.plan_no=@plan_no and A.row_id={0} and (A.rule_para like 'BARCODE%' or A.rule_para like 'R%') ", rowid);
            SQLiteParameter[] parameter = new SQLiteParameter[] { new SQLiteParameter("@plan_no", plan_no) };
            DataTable dt = this._sqlliteHelper.GetData(sql.ToString(), parameter);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Only called when rows exist. It may change sale_price in the returned rows and
                // in local t_bd_item_info.
                this.CheckPrice(dt);
            }
            return dt;
        }

        /// <summary>
        /// 取促销单的赠品明细
        /// </summary>
        public DataTable GetSendDetail(string plan_no, bool _FImultipleFlag)
        {
            // Pairs each BARCODEn gift row with the quantity in the same plan row's Rn row.
            // SUBSTR(rule_para,8) drops the seven letters of "BARCODE", so "BARCODE3" looks up
            // "R3".
            StringBuilder sql = new StringBuilder();
            sql.Append("select plan1.item_no as item_no,plan1.real_qty as real_qty,plan1.real_qty as base_real_qty,B.item_name as item_name,'' as unit_no,B.sale_price as sale_price,'' as item_rem,B.item_subno as item_subno from ");
            sql.Append("(select A.rule_val as item_no,");
            sql.Append("(select rule_val from t_pub_plan_detail temp where temp.plan_no=A.plan_no and temp.row_id=A.row_id and temp.rule_para='R' || SUBSTR(A.rule_para,8)) as real_qty ");
            sql.Append(" from t_pub_plan_detail A ");
            sql.Append(" where A.plan_no=@plan_no and A.rule_para like 'BARCODE%') plan1 left join t_bd_item_info B on trim(plan1.item_no)=trim(B.item_no) ");
            SQLiteParameter[] parameter = new SQLiteParameter[] { new SQLiteParameter("@plan_no", plan_no) };
            DataTable dt = this._sqlliteHelper.GetData(sql.ToString(), parameter);
            if (dt != null && dt.Rows.Count > 0)
            {
                this.CheckPrice(dt);
            }
            return dt;
        }

        /// <summary>
        /// 按品牌、品类取可选赠品
        /// </summary>
        public DataTable GetSendDetail(string branch_no, List<string> brand, List<string> cls, string item_no, decimal maxPrice, string rule_no)
        {
            // Returns up to 50 branch-priced items whose number is like item_no and that fit any
            // brand-and-class prefix pair. For rules other than MA, price must also be at most
            // maxPrice.
            StringBuilder sql = new StringBuilder();
            List<SQLiteParameter> lstParam = new List<SQLiteParameter>();
            sql.Append(@"select A.item_no,A.item_name,B.sale_price 
                            from   t_bd_item_info as A,t_pc_branch_price as B 
                            where  B.branch_no = @branch_no and 
                            B.item_no like @item_no and 
                            B.item_no = A.item_no  ");
            if (brand.Count > 0 && cls.Count > 0)
            {
                sql.Append(" and(");
            }
            // Builds every brand × class pair, each followed by "or". With either list empty, the
            // nested loop appends nothing, so no brand or class filter applies.
            foreach (string brandNo in brand)
            {
                foreach (string clsNo in cls)
                {
                    sql.Append("(A.item_brand like '");
                    sql.Append(brandNo.Replace("'", "''"));
                    sql.Append("%' and A.item_clsno like '");
                    sql.Append(clsNo.Replace("'", "''"));
                    sql.Append("%') or");
                }
            }
            if (brand.Count > 0 && cls.Count > 0)
            {
                // Removes the trailing "or" left by the last pair before the group is closed.
                sql.Remove(sql.Length - 2, 2);
                if (rule_no == "MA")
                {
                    sql.Append(") ");
                }
                else
                {
                    sql.Append(") and ");
                }
            }
            if (rule_no == "MA")
            {
                sql.Append(" limit 50 offset 0 ");
            }
            else
            {
                // Without the brand/class group, nothing has yet been followed by "and", so it is
                // added before the price condition.
                if (!(brand.Count > 0 && cls.Count > 0))
                {
                    sql.Append(" and ");
                }
                sql.Append(" B.sale_price<=@sale_price limit 50 offset 0 ");
            }
            lstParam.Add(new SQLiteParameter("@branch_no", branch_no));
            lstParam.Add(new SQLiteParameter("@item_no", item_no));
            lstParam.Add(new SQLiteParameter("@sale_price", maxPrice));
            return this._sqlliteHelper.GetData(sql.ToString(), lstParam.ToArray());
        }

        /// <summary>
        /// 赠品检查销售价格，与商品库不一致时更新本地价格
        /// </summary>
        public void CheckPrice(DataTable dt)
        {
            // Compares gift prices with item.db and writes changes back. Numbers come from the
            // rows' item_no column, prices are read from item.db next to AppDir (or the current
            // directory), and any difference updates both the DataRow and local t_bd_item_info.
            // Errors are logged and leave the rows as they are.
            try
            {
                LogWriter.WriteLog("赠品检查销售价格 开始", false);
                string sql = "select item_no,sale_price from t_bd_item_info where item_no in (";
                string itemNo;
                List<SQLiteParameter> lstItemParam = new List<SQLiteParameter>();
                foreach (DataRow dr in dt.Rows)
                {
                    itemNo = SISString.TryStr(dr["item_no"]);
                    if (!string.IsNullOrEmpty(itemNo))
                    {
                        string paramName = "@item_no" + lstItemParam.Count.ToString();
                        lstItemParam.Add(new SQLiteParameter(paramName, itemNo));
                        // One numbered parameter per non-empty item number; TrimEnd then removes
                        // the trailing comma before the list is closed.
                        sql = sql + paramName + ",";
                    }
                }
                sql = sql.TrimEnd(',') + ")";

                DataTable dtItem = new DataTable();
                string dbPath = string.Empty;
                // An empty AppDir falls back to the process's current directory, so the file found
                // depends on where the program was started.
                if (this._spCon.SParam.AppDir.Length > 0)
                {
                    dbPath = Path.Combine(this._spCon.SParam.AppDir, "item.db");
                }
                else
                {
                    dbPath = Path.Combine(Environment.CurrentDirectory, "item.db");
                }
                string connStr = "Data Source=" + dbPath + ";Emulator=True;Encoding=UTF8;";
                // A separate connection to item.db, opened and closed here, independent of
                // _sqlliteHelper.
                using (SQLiteConnection conn = new SQLiteConnection(connStr))
                {
                    conn.Open();
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = sql;
                            cmd.Parameters.AddRange(lstItemParam.ToArray());
                            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                            {
                                adapter.Fill(dtItem);
                            }
                        }
                    }
                }

                if (dtItem != null && dtItem.Rows.Count > 0)
                {
                    decimal oldPrice;
                    decimal newPrice;
                    DataRow[] rows;
                    foreach (DataRow dr in dt.Rows)
                    {
                        itemNo = SISString.TryStr(dr["item_no"]);
                        if (string.IsNullOrEmpty(itemNo))
                        {
                            continue;
                        }
                        oldPrice = SISString.TryDec(dr["sale_price"]);
                        // Quotes are doubled for the DataTable filter expression; the first
                        // matching row supplies the new price.
                        rows = dtItem.Select("item_no = '" + itemNo.Replace("'", "''") + "'");
                        if (rows != null && rows.Length > 0)
                        {
                            newPrice = SISString.TryDec(rows[0]["sale_price"]);
                            // Only a difference triggers a write, so rows already in step cost no
                            // update.
                            if (oldPrice != newPrice)
                            {
                                dr["sale_price"] = newPrice;
                                string updateSql = "update t_bd_item_info set sale_price = @sale_price where item_no = @item_no";
                                SQLiteParameter[] parameter = new SQLiteParameter[]{
                                    new SQLiteParameter("@item_no", itemNo),
                                    new SQLiteParameter("@sale_price", newPrice)
                                    };
                                this._sqlliteHelper.ExecuteSql(updateSql, parameter);
                                LogWriter.WriteLog("本地赠品销售价更新 货号：" + itemNo + ",old:" + oldPrice + ",new:" + newPrice, false);
                            }
                        }
                    }
                }
                LogWriter.WriteLog("赠品检查销售价格 结束", false);
            }
            catch (Exception err)
            {
                LogWriter.WriteErrLog(err);
            }
        }

        /// <summary>
        /// 取促销单的品类/品牌条件
        /// </summary>
        public DataTable GetMClsBrand(string plan_no, string range_flag)
        {
            // C returns class conditions and B brand conditions; M replaces both with a union of
            // the two. Number and name columns both carry rule_val, since no name lookup is made.
            StringBuilder sql = new StringBuilder();
            if (range_flag.Equals("C"))
            {
                sql.Append("select detail.rule_val as clsBrandNo,detail.rule_val as clsBrandName ");
                sql.Append(" from t_pub_plan_detail detail ");
                sql.Append(" where detail.plan_no=@plan_no and detail.rule_para like 'CLS%' ");
            }
            else if (range_flag.Equals("B"))
            {
                sql.Append("select detail.rule_val as clsBrandNo,detail.rule_val as clsBrandName ");
                sql.Append(" from t_pub_plan_detail detail ");
                sql.Append(" where detail.plan_no=@plan_no and detail.rule_para like 'BRAND%' ");
            }
            string sqlText = sql.ToString();
            if (range_flag.Trim().ToUpper() == "M")
            {
                sqlText = @"select detail.rule_val as clsBrandNo,detail.rule_val as clsBrandName 
                             from t_pub_plan_detail detail  
                             where detail.plan_no=@plan_no and detail.rule_para like 'CLS%' 
                            union all 
                            select detail.rule_val as clsBrandNo,detail.rule_val as clsBrandName 
                             from t_pub_plan_detail detail 
                             where detail.plan_no=@plan_no and detail.rule_para like 'BRAND%'";
            }
            SQLiteParameter[] parameter = new SQLiteParameter[] { new SQLiteParameter("@plan_no", plan_no) };
            DataTable dt = this._sqlliteHelper.GetData(sqlText, parameter);
            return dt;
        }

        /// <summary>
        /// Returns every detail row of the plan, with no filter on rule_para.
        /// </summary>
        public DataTable GetMClsBrandByPlan_no(string plan_no)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("select * from t_pub_plan_detail where plan_no = @plan_no");
            SQLiteParameter[] parameter = new SQLiteParameter[] { new SQLiteParameter("@plan_no", plan_no) };
            DataTable dt = this._sqlliteHelper.GetData(sql.ToString(), parameter);
            return dt;
        }

        /// <summary>
        /// 取当前有效的FQ促销
        /// </summary>
        public DataTable GetPromoteFQ()
        {
            // No week or time filter is applied in SQL. week, is_time and the time bounds are
            // returned so the caller can check them, and curr_date is date() in UTC.
            string sql = @"SELECT a.week, a.is_time, a.time_begin, a.time_end, b.rule_para, b.rule_val, date() AS curr_date
                    FROM t_pub_plan_master a
                    INNER JOIN t_pub_plan_detail b ON a.plan_no = b.plan_no
                    WHERE a.approve_flag = '1' AND a.notacc_flag = '1' AND a.rule_no = 'FQ'
                    AND date('now', 'localtime') BETWEEN date(a.begin_date) AND date(a.end_date)";
            return this._sqlliteHelper.GetData(sql);
        }

        public int UpdateMultiFlagForF()
        {
            // Marks every FL and ML plan as multiple; returns the number of rows changed.
            string sql = "UPDATE t_pub_plan_master SET multiple_flag = '1' WHERE rule_no = 'FL' OR rule_no = 'ML'";
            return this._sqlliteHelper.ExecuteSql(sql);
        }

        /// <summary>
        /// 取促销单赠券条件
        /// </summary>
        public DataTable GetPlanDetailGift(string planNo)
        {
            // Returns only the gift condition rows, those whose rule_para starts with GAM, GID,
            // GQT, GDATE or GSTARDAY.
            string sql = "SELECT rule_para, rule_val FROM t_pub_plan_detail WHERE plan_no = @plan_no AND (rule_para LIKE 'GAM%' OR rule_para LIKE 'GID%' OR rule_para LIKE 'GQT%' OR rule_para LIKE 'GDATE%' OR rule_para LIKE 'GSTARDAY%')";
            SQLiteParameter[] parameter = new SQLiteParameter[] { new SQLiteParameter("@plan_no", planNo) };
            return this._sqlliteHelper.GetData(sql, parameter);
        }

        /// <summary>
        /// 取促销单会员日设置
        /// </summary>
        public DataTable GetVipDay(string planNo)
        {
            // planNo is placed as-is inside "in(...)", so the caller passes a ready list such as
            // "'P1','P2'".
            string sql = string.Format(@"
                     select a.plan_no, a.is_vip_day,a.vip_day_list ,a.is_spec_day,a.spec_day_type,a.spec_valid_type 
                      from t_pub_plan_master a
                     where a.plan_no in({0})
             ", planNo);
            return this._sqlliteHelper.GetData(sql);
        }

        /// <summary>
        /// Same check as the private IsExistColumn, exposed publicly; the column name is matched
        /// case-sensitively.
        /// </summary>
        public bool IsColumnExist(string tableName, string columnName)
        {
            string sql = string.Format("PRAGMA table_info({0})", tableName);
            DataTable dtTable = null;
            dtTable = this._sqlliteHelper.GetData(sql);

            bool isExist = dtTable.Rows.OfType<DataRow>().Any(r => r["name"].ToString().Equals(columnName));
            return isExist;
        }

        /// <summary>
        /// Returns the first rule_val found for the exact plan and parameter name, as an object
        /// straight from GetSingle.
        /// </summary>
        public object GetPlanRuleValue(string planNo, string paramName)
        {
            string sql = "SELECT rule_val FROM t_pub_plan_detail WHERE plan_no = @plan_no AND rule_para = @rule_para";
            SQLiteParameter[] parameter = new SQLiteParameter[]{
                new SQLiteParameter("@plan_no", planNo),
                new SQLiteParameter("@rule_para", paramName)
                };
            return this._sqlliteHelper.GetSingle(sql, parameter);
        }

        public DataTable GetPromotionInvolved(string branchNo)
        {
            // Item-range DQ, PQ and PG plans whose date range contains DATE(), which is the UTC
            // date.
            string sql = @"SELECT a.plan_no, a.vip_type, a.week, a.rule_no, a.sect_dis, a.over_nodis
                FROM t_pub_plan_master a
                WHERE a.approve_flag = '1' AND a.range_flag = 'I'
                AND a.rule_no IN ('DQ', 'PQ', 'PG')
                AND DATE() BETWEEN DATE(a.begin_date) AND DATE(a.end_date)";
            return this._sqlliteHelper.GetData(sql);
        }

        public DataTable GetPlanDetailsByPlanNo(List<string> listPlaNo)
        {
            StringBuilder sql = new StringBuilder();
            // Builds "IN (@plan_no0,@plan_no1)" with one bound parameter per plan.
            sql.Append("SELECT plan_no, row_id, rule_para, rule_val FROM t_pub_plan_detail WHERE plan_no IN (");
            SQLiteParameter[] parameter = new SQLiteParameter[listPlaNo.Count];
            for (int i = 0; i < listPlaNo.Count; i++)
            {
                parameter[i] = new SQLiteParameter(string.Format("@plan_no{0}", i), listPlaNo[i]);
                if (i == listPlaNo.Count - 1)
                {
                    sql.AppendFormat("@plan_no{0})", i);
                }
                else
                {
                    sql.AppendFormat("@plan_no{0},", i);
                }
            }
            // An empty list gives "IN (NULL)", which matches no row because a comparison with NULL
            // is never true.
            if (listPlaNo.Count == 0)
                sql.Append("NULL)");
            return this._sqlliteHelper.GetData(sql.ToString(), parameter);
        }

        public DataTable GetNotAccFlag(List<string> plan_no)
        {
            string planList = string.Empty;
            List<SQLiteParameter> lstParam = new List<SQLiteParameter>();
            foreach (string planNo in plan_no)
            {
                string paramName = "@plan_no" + lstParam.Count.ToString();
                lstParam.Add(new SQLiteParameter(paramName, planNo.Trim()));
                planList = planList + paramName + ",";
            }
            // The closing '' means the list never ends with a comma: two plans give
            // "(@plan_no0,@plan_no1,'')", and none gives "('')".
            planList += "''";
            string sql = " SELECT plan_no FROM t_pub_plan_master WHERE plan_no in (" + planList + ") and notacc_flag ='1' ";
            return this._sqlliteHelper.GetData(sql, lstParam.ToArray());
        }

        /// <summary>
        /// 取当前有效的DM促销单
        /// </summary>
        public DataTable GetPlanOfDM(string branchNo, string vipType)
        {
            // Same shape as GetPlanOfPG, for DM plans, with range_flag and the discount flags
            // added to the output.
            StringBuilder sql = new StringBuilder();
            List<SQLiteParameter> lstParam = new List<SQLiteParameter>();
            sql.Append("select t_pub_plan_master.plan_no,t_pub_plan_master.range_flag,t_pub_plan_detail.row_id,t_pub_plan_detail.rule_para,t_pub_plan_detail.rule_val,t_pub_plan_master.sect_dis,t_pub_plan_master.over_nodis,t_pub_plan_master.is_time,t_pub_plan_master.time_begin,t_pub_plan_master.time_end ");
            sql.Append(" from t_pub_plan_master inner join t_pub_plan_detail on t_pub_plan_master.plan_no=t_pub_plan_detail.plan_no ");
            sql.Append(" where (t_pub_plan_master.approve_flag = '1') and t_pub_plan_master.rule_no='DM' ");
            sql.Append(" and (substr(t_pub_plan_master.week, (case strftime('%w', datetime('now','localtime')) when '0' then '7' else strftime('%w', datetime('now','localtime')) end) , 1) = '1') ");
            sql.Append(" and (date('now','localtime') between date(begin_date) and date(end_date)) ");
            if (string.IsNullOrEmpty(vipType))
            {
                sql.Append(" and (t_pub_plan_master.vip_type = '' or t_pub_plan_master.vip_type ='ALL' or t_pub_plan_master.vip_type is null  or t_pub_plan_master.vip_type = 'N' or t_pub_plan_master.vip_type = '无' ) ");
            }
            else
            {
                sql.Append(" and (','||t_pub_plan_master.vip_type||',' like @vip_type or t_pub_plan_master.vip_type ='ALL'  or t_pub_plan_master.vip_type = 'Y' or t_pub_plan_master.vip_type = '无') ");
                lstParam.Add(new SQLiteParameter("@vip_type", "%," + vipType + ",%"));
            }
            string sqlText = sql.ToString();
            return this._sqlliteHelper.GetData(sqlText, lstParam.ToArray());
        }

        /// <summary>
        /// 按促销单号取DM促销单
        /// </summary>
        public DataTable GetPlanOfDMByPlanNo(List<string> planNoList)
        {
            // Numbered-parameter "or" list as in the other by-number lookups; no date filter. An
            // empty list gives "( 1=0 )".
            StringBuilder sql = new StringBuilder();
            sql.Append("select t_pub_plan_master.plan_no,t_pub_plan_master.range_flag,t_pub_plan_detail.row_id,t_pub_plan_detail.rule_para,t_pub_plan_detail.rule_val ");
            sql.Append(" from t_pub_plan_master inner join t_pub_plan_detail on t_pub_plan_master.plan_no=t_pub_plan_detail.plan_no ");
            sql.Append(" where  t_pub_plan_master.approve_flag = '1' and    t_pub_plan_master.rule_no='DM'  and  ( ");
            bool isFirst = true;
            List<SQLiteParameter> lstParam = new List<SQLiteParameter>();
            foreach (string planNo in planNoList)
            {
                string paramName = "@plan_no" + lstParam.Count.ToString();
                lstParam.Add(new SQLiteParameter(paramName, planNo));
                if (isFirst)
                {
                    sql.Append(" t_pub_plan_master.plan_no = " + paramName);
                    isFirst = false;
                }
                else
                {
                    sql.Append(" or t_pub_plan_master.plan_no = " + paramName);
                }
            }
            if (isFirst)
                sql.Append(" 1=0");
            sql.Append(" )");
            string sqlText = sql.ToString();
            return this._sqlliteHelper.GetData(sqlText, lstParam.ToArray());
        }

        public bool ItemExists(string itemNo)
        {
            // Both sides are trimmed, so stored item numbers with padding still match.
            string sql = "select 1 from t_bd_item_info where trim(item_no) = @itemNo limit 1 ";
            object result = this._sqlliteHelper.GetSingle(sql, new SQLiteParameter[] { new SQLiteParameter("@itemNo", itemNo.Trim()) });
            return SISString.TryInt(result) > 0;
        }

        public string ItemBarcodeExist(string itemNo)
        {
            // COLLATE NOCASE makes the barcode match ignore ASCII letter case; the method returns
            // the trimmed item number of the first match.
            string sql = "select item_no from t_bd_item_barcode where trim(item_barcode) = @itemNo COLLATE NOCASE limit 1";
            object result = this._sqlliteHelper.GetSingle(sql, new SQLiteParameter[] { new SQLiteParameter("@itemNo", itemNo.Trim()) });
            return SISString.TryStr(result).Trim();
        }

        public string GetItemType(string item_no)
        {
            // Returns "B" for every item.
            return "B";
        }

        public string GetItemName(string itemNo)
        {
            string sql = " select item_name from t_bd_item_info where trim(item_no) =@itemNo limit 1 ";
            object result = this._sqlliteHelper.GetSingle(sql, new SQLiteParameter[] { new SQLiteParameter("@itemNo", itemNo.Trim()) });
            return SISString.TryStr(result);
        }

        public string GetItemClsName(string clsNo)
        {
            return clsNo;
        }

        public string GetItemBrandName(string brandNo)
        {
            return brandNo;
        }

        /// <summary>
        /// 取品类返点率，本级没有时逐级向上查找
        /// </summary>
        public decimal GetClsReturnRate(string itemClsno)
        {
            // Walks up the class tree until a positive rate is found. Class "0102" with rate 0 and
            // parent "01" with rate 5 returns 5. The walk also stops on a missing row, an empty
            // parent, or a parent equal to the class itself; the last rate read is then returned.
            string clsNo = SISString.TryStr(itemClsno).Trim();
            string lastClsNo = string.Empty;
            decimal returnRate = 0;
            while (!string.IsNullOrEmpty(clsNo))
            {
                lastClsNo = clsNo.Trim();
                string sql = " select cls_parent,return_rate from t_bd_item_cls where trim(item_clsno) = @item_clsno limit 1 ";
                DataTable dt = this._sqlliteHelper.GetData(sql, new SQLiteParameter[] { new SQLiteParameter("item_clsno", clsNo.Trim()) });
                if (dt == null || dt.Rows.Count == 0)
                {
                    break;
                }
                returnRate = SISString.TryDec(dt.Rows[0]["return_rate"]);
                if (returnRate > 0)
                {
                    break;
                }
                clsNo = SISString.TryStr(dt.Rows[0]["cls_parent"]).Trim();
                if (lastClsNo == clsNo)
                {
                    break;
                }
            }
            return returnRate;
        }

        /// <summary>
        /// 取品牌返点率，本级没有时逐级向上查找
        /// </summary>
        public decimal GetBrandReturnRate(string itemBrandno)
        {
            // Same upward walk as GetClsReturnRate, over t_bd_item_brand and brand_parent.
            string brandNo = SISString.TryStr(itemBrandno).Trim();
            string lastBrandNo = string.Empty;
            decimal returnRate = 0;
            while (!string.IsNullOrEmpty(brandNo))
            {
                lastBrandNo = brandNo.Trim();
                string sql = " select brand_parent,return_rate from t_bd_item_brand where trim(item_brandno) = @item_brandno limit 1 ";
                DataTable dt = this._sqlliteHelper.GetData(sql, new SQLiteParameter[] { new SQLiteParameter("item_brandno", brandNo.Trim()) });
                if (dt == null || dt.Rows.Count == 0)
                {
                    break;
                }
                returnRate = SISString.TryDec(dt.Rows[0]["return_rate"]);
                if (returnRate > 0)
                {
                    break;
                }
                brandNo = SISString.TryStr(dt.Rows[0]["brand_parent"]).Trim();
                if (lastBrandNo == brandNo)
                {
                    break;
                }
            }
            return returnRate;
        }

        public List<t_bd_item_info> GetItemInfoByOne(string itemNo)
        {
            List<t_bd_item_info> lstItem = new List<t_bd_item_info>();
            string sql = string.Empty;
            // An empty string returns an empty list without querying. A null itemNo is not equal
            // to string.Empty and reaches Trim, which throws.
            if (itemNo == string.Empty)
            {
                return lstItem;
            }
            // spec_price is the constant 0.00 and is copied into base_price below; no "limit 1" is
            // used, so several rows with padded numbers can come back.
            sql = @" select item_no, item_subno ,item_rem ,item_name , sale_price ,0.00 as spec_price, vip_price ,
                            item_subname ,item_clsno , item_size , main_supcust ,unit_no,measure_flag from t_bd_item_info
                            where trim(item_no) = @itemNo";
            DataTable dt = this._sqlliteHelper.GetData(sql, new SQLiteParameter[] { new SQLiteParameter("itemNo", itemNo.Trim()) });
            t_bd_item_info info;
            foreach (DataRow dr in dt.Rows)
            {
                info = new t_bd_item_info();
                info.item_no = SISString.TryStr(dr["item_no"]);
                info.item_subno = SISString.TryStr(dr["item_subno"]);
                info.item_name = SISString.TryStr(dr["item_name"]);
                info.item_rem = SISString.TryStr(dr["item_rem"]);
                info.item_subname = SISString.TryStr(dr["item_subname"]);
                info.item_clsno = SISString.TryStr(dr["item_clsno"]);
                info.item_size = SISString.TryStr(dr["item_size"]);
                info.main_supcust = SISString.TryStr(dr["main_supcust"]);
                info.unit_no = SISString.TryStr(dr["unit_no"]);
                info.sale_price = SISString.TryDec(dr["sale_price"]);
                info.vip_price = SISString.TryDec(dr["vip_price"]);
                info.base_price = SISString.TryDec(dr["spec_price"]);
                info.measure_flag = SISString.TryStr(dr["measure_flag"]);
                lstItem.Add(info);
            }
            return lstItem;
        }

        public DataTable GetItemInfo(string branchNo, string itemNo)
        {
            StringBuilder sql = new StringBuilder();
            // Returns at most one full item row, matched on the trimmed number.
            sql.Append("select * from t_bd_item_info where trim(item_no) = @itemNo limit 1");
            return this._sqlliteHelper.GetData(sql.ToString(), new SQLiteParameter[] { new SQLiteParameter("@itemNo", itemNo.Trim()) });
        }

        public DataTable GetItemInfoBySubCode(string branchNo, string itemNoSubCode)
        {
            StringBuilder sql = new StringBuilder();
            // Looks an item up by a subcode barcode. Color and size names come from t_bd_base_code
            // subqueries, and clss_rate, Brand_rate and stock_num are constant zeros to keep the
            // column set fixed.
            sql.Append("select t_bd_item_info.item_no,item_subno,item_name,item_subname,item_clsno,item_brand,item_rem,en_gift,t_bd_item_info.memo,t_bd_item_info.is_onlycard,t_bd_item_info.limited_num,t_bd_item_info.presell_num,");
            sql.Append(" t_bd_item_subcode.color_code,t_bd_item_subcode.item_barcode,");
            sql.Append("(SELECT code_name FROM t_bd_base_code WHERE code_id=t_bd_item_subcode.color_code AND type_no='CO') AS color_name,");
            sql.Append("(SELECT code_name FROM t_bd_base_code WHERE code_id=t_bd_item_subcode.size_code AND type_no='SI' AND size_group_id='SI') AS size_name,t_bd_item_subcode.size_code,");
            sql.Append("sale_min_price,price,sale_price,vip_price,vip_price2,vip_price3,vip_price4,vip_price5,");
            sql.Append("measure_flag,combine_sta,status,sale_flag,item_stock,en_dis,change_price,promote_flag,dpfm_type,return_rate,0 as clss_rate,0 as Brand_rate,0 as stock_num,");
            sql.Append("vip_acc_flag,allow_flag,vip_acc_num,price as cost_price,sup_rate,unit_no,ifnull(item_size,'') as item_size ");
            sql.Append(" from t_bd_item_info INNER JOIN t_bd_item_subcode ON t_bd_item_info.item_no=t_bd_item_subcode.item_no where trim(t_bd_item_subcode.item_barcode)=@itemNoSubCode");
            return this._sqlliteHelper.GetData(sql.ToString(), new SQLiteParameter[] { new SQLiteParameter("@itemNoSubCode", itemNoSubCode.Trim()) });
        }

        public DataTable GetBranchPrice(string branchNo, string itemNo)
        {
            // Both branch and item are trimmed on both sides; at most one price row is returned.
            string sql = "select price,sale_price,base_price,vip_price,vip_price2,vip_price3,vip_price4,vip_price5,sale_flag from t_pc_branch_price where trim(branch_no) = @branchNo and trim(item_no) = @itemNo limit 1 ";
            return this._sqlliteHelper.GetData(sql, new SQLiteParameter[]{
                new SQLiteParameter("@branchNo", branchNo.Trim()),
                new SQLiteParameter("@itemNo", itemNo.Trim())
                });
        }

        public object GetVipTypeName(string typeId)
        {
            string sql = "SELECT type_name FROM t_rm_vip_type WHERE TRIM(type_id) = @type_id";
            // Only the stored type_id is trimmed; typeId is bound as given.
            return this._sqlliteHelper.GetSingle(sql, new SQLiteParameter[] { new SQLiteParameter("@type_id", typeId) });
        }

        public DataTable GetGiftTypes(string[] typeIds)
        {
            // type_flag and gift_type2 are returned blank so the columns match the server gift
            // query used in DownLoadProm.
            StringBuilder sql = new StringBuilder("SELECT gift_type_id as gift_type,gift_type_name,'' as type_flag,'' as gift_type2 FROM t_rm_gift_type WHERE 1=1 ");
            SQLiteParameter[] parameter = null;
            // An empty array returns null rather than an empty table. A null array throws on
            // Length.
            if (typeIds.Length <= 0)
            {
                return null;
            }
            if (typeIds.Length == 1)
            {
                sql.Append(" AND gift_type_id=@typeId");
                parameter = new SQLiteParameter[] { new SQLiteParameter("@typeId", typeIds[0]) };
            }
            else
            {
                parameter = new SQLiteParameter[typeIds.Length];
                for (int i = 0; i < typeIds.Length; i++)
                {
                    parameter[i] = new SQLiteParameter("@typeId" + i.ToString(), typeIds[i]);
                }
                // Many ids give "IN (@typeId0,@typeId1,...)", built from the parameter names just
                // created.
                sql.AppendFormat(" AND gift_type_id IN ({0})", string.Join(",", parameter.Select(par => par.ParameterName)));
            }
            return this._sqlliteHelper.GetData(sql.ToString(), parameter);
        }

        public DataTable GetTypeRangeName(string key, string name, string tableName, params string[] keyNos)
        {
            if (keyNos.Length == 0)
            {
                return null;
            }
            StringBuilder sql = new StringBuilder();
            SQLiteParameter[] parameter = new SQLiteParameter[keyNos.Length];
            // name, tableName and key go into the text as identifiers; only the values are bound.
            // keyNos ["a","b"] produce "WHERE TRIM(key) IN (@key0,@key1)".
            sql.AppendFormat("SELECT {0} FROM {1} WHERE TRIM({2}) IN (", name, tableName, key);
            for (int i = 0; i < keyNos.Length; i++)
            {
                if (i < keyNos.Length - 1)
                {
                    sql.AppendFormat("@key{0},", i);
                }
                else
                {
                    sql.AppendFormat("@key{0})", i);
                }
                parameter[i] = new SQLiteParameter(string.Format("@key{0}", i), keyNos[i]);
            }
            return this._sqlliteHelper.GetData(sql.ToString(), parameter);
        }

        /// <summary>
        /// 取本地系统参数值
        /// </summary>
        public string GetParamValue(string sys_var_id, string defalutVal)
        {
            // Looks up by sys_var_id alone. If several branches have the id, whichever row SQLite
            // returns first is used, and the result and fallback are handed to SISString.TryStr.
            string sql = " select sys_var_value from t_sys_system where sys_var_id=@sys_var_id ";
            object result = this._sqlliteHelper.GetSingle(sql, new SQLiteParameter[] { new SQLiteParameter("@sys_var_id", sys_var_id) });
            return SISString.TryStr(result, defalutVal);
        }

        /// <summary>
        /// 保存本地系统参数
        /// </summary>
        public bool SetSysParm(string varId, string varValue, string varName)
        {
            // The parameters are shared by both statements. New rows get branch_no ''; an update
            // changes every row with that id, whatever its branch.
            SQLiteParameter[] parameter = new SQLiteParameter[]{
                new SQLiteParameter("@sys_var_id", DbType.String),
                new SQLiteParameter("@sys_var_value", DbType.String),
                new SQLiteParameter("@sys_var_name", DbType.String),
                new SQLiteParameter("@branch_no", DbType.String)
                };
            parameter[0].Value = varId;
            parameter[1].Value = varValue;
            parameter[2].Value = varName;
            parameter[3].Value = "";

            string sql = "SELECT count(1) FROM t_sys_system where sys_var_id = @sys_var_id";
            object count = this._sqlliteHelper.GetSingle(sql, new SQLiteParameter[] { new SQLiteParameter("@sys_var_id", varId) });
            if (SISString.TryInt(count) > 0)
            {
                sql = "Update t_sys_system set sys_var_value = @sys_var_value,sys_var_name = @sys_var_name where sys_var_id = @sys_var_id";
            }
            else
            {
                sql = "Insert into t_sys_system(sys_var_id, sys_var_value,sys_var_name,branch_no) values (@sys_var_id, @sys_var_value,@sys_var_name,@branch_no) ";
            }
            // Returns true when ExecuteSql reports at least one row changed.
            return this._sqlliteHelper.ExecuteSql(sql, parameter) > 0;
        }

        /// <summary>
        /// 取商品特价
        /// </summary>
        public DataTable GetPSPrice(string branchNo, string itemNo, string time, string vipType = "")
        {
            // Returns the one special price that applies to the item now, for this branch and
            // member status: the plan with the latest confirm_date.
            List<SQLiteParameter> lstParam = new List<SQLiteParameter>();
            string sql = string.Empty;
            // On Monday to Saturday (%w 1–6), the first half checks that character of week. On
            // Sunday %w is 0, so the second half reads position 0+7. For the other days %w+7 is
            // 8–13, past the seven characters, which yields '' and never '1'.
            sql = @"SELECT b.plan_no,round(a.value,2) as spec_price,'^' || b.rule_no as spec_flag,a.limit_qty
                           FROM t_pub_plan_detail_b a, t_pub_plan_master b 
                           WHERE a.item_no = @item_no  and (date('now','localtime') between date(begin_date) and date(end_date))
                           and (( strftime( '%w', datetime( 'now', 'localtime' )  ) > 0 AND substr( b.week, strftime( '%w', datetime( 'now', 'localtime' ))  , 1 ) = '1' ) OR (substr( b.week, strftime( '%w', datetime( 'now', 'localtime' ))+ 7, 1 ) = '1' ))
                           and b.range_flag='I'
                           AND ( (b.rule_no ='PT' and @time BETWEEN a.begin_time AND a.end_time) or       (b.rule_no ='PS' and ((ifnull(b.is_time,'0') ='0' or b.is_time ='') or 
                                                     (b.is_time ='1' and @time BETWEEN b.time_begin AND b.time_end)                           )
                                ) or (b.rule_no = 'PM' and date('now','localtime') between date(a.other2) and date(a.other3))
                              )";
            lstParam.Add(new SQLiteParameter("@item_no", itemNo));
            lstParam.Add(new SQLiteParameter("@time", time));
            // Excludes detail rows this branch has stopped, matching detail_id to row_id.
            sql = sql + " and not exists (select 1 from t_pub_plan_stop_branch s where s.plan_no = a.plan_no and s.branch_no = @branch_no and s.detail_id = a.row_id) ";
            lstParam.Add(new SQLiteParameter("@branch_no", branchNo));
            if (string.IsNullOrEmpty(vipType))
            {
                sql += "   and (b.vip_type = 'ALL' or b.vip_type is null or b.vip_type = '' or b.vip_type = '无')";
            }
            else
            {
                sql += " and (','||b.vip_type||',' like @vip_type or b.vip_type ='ALL'  or b.vip_type = 'Y' or b.vip_type = '无') ";
                lstParam.Add(new SQLiteParameter("@vip_type", "%," + vipType + ",%"));
            }
            sql += @"   AND b.rule_no In ('PS','PT','PM')
					       AND b.plan_no = a.plan_no
					       and b.approve_flag = '1' 
					       order by b.confirm_date desc limit 1";
            LogWriter.WriteLog(sql, true);
            return this._sqlliteHelper.GetData(sql, lstParam.ToArray());
        }

        /// <summary>
        /// 取商品特价(可按销售流水批量取)
        /// </summary>
        public DataTable GetPSPrice2(string branchNo, string itemNo, string time, string vipType = "", List<t_rm_saleflow> listSaleFlow = null)
        {
            // Batch form of GetPSPrice. With a sale flow list, every flow item goes into an inline
            // quoted IN list and itemNo is ignored. No ordering or limit is applied, so several
            // plans per item can come back, each with its item_no.
            List<SQLiteParameter> lstParam = new List<SQLiteParameter>();
            string sql = string.Empty;
            sql = @"SELECT b.plan_no,round(a.value,2) as spec_price,'^' || b.rule_no as spec_flag,a.item_no
                           FROM t_pub_plan_detail_b a, t_pub_plan_master b 
                           WHERE  ";
            if (listSaleFlow != null && listSaleFlow.Count > 0)
            {
                string itemList = string.Empty;
                // Quotes are doubled and null item numbers become empty strings, so every entry is
                // a valid quoted literal.
                itemList = string.Join(",", listSaleFlow.ConvertAll<string>(flow => "'" + (flow.item_no ?? string.Empty).Replace("'", "''") + "'").ToArray());
                sql = sql + " a.item_no in (" + itemList + ")";
            }
            else
            {
                sql = sql + " a.item_no = @item_no ";
                lstParam.Add(new SQLiteParameter("@item_no", itemNo));
            }
            sql = sql + @" and (date('now','localtime') between date(begin_date) and date(end_date))
                           and (( strftime( '%w', datetime( 'now', 'localtime' )  ) > 0 AND substr( b.week, strftime( '%w', datetime( 'now', 'localtime' ))  , 1 ) = '1' ) OR (substr( b.week, strftime( '%w', datetime( 'now', 'localtime' ))+ 7, 1 ) = '1' ))
                           and b.range_flag='I'
                           AND ( (b.rule_no ='PT' and @time BETWEEN a.begin_time AND a.end_time) or       (b.rule_no ='PS' and ((ifnull(b.is_time,'0') ='0' or b.is_time ='') or 
                                                     (b.is_time ='1' and @time BETWEEN b.time_begin AND b.time_end)                           )
                                ) or (b.rule_no = 'PM' and date('now','localtime') between date(a.other2) and date(a.other3))
                              )";
            lstParam.Add(new SQLiteParameter("@time", time));
            sql = sql + " and not exists (select 1 from t_pub_plan_stop_branch s where s.plan_no = a.plan_no and s.branch_no = @branch_no and s.detail_id = a.row_id) ";
            lstParam.Add(new SQLiteParameter("@branch_no", branchNo));
            if (string.IsNullOrEmpty(vipType))
            {
                sql += "   and (b.vip_type = 'ALL' or b.vip_type is null or b.vip_type = '' or b.vip_type = '无')";
            }
            else
            {
                sql += " and (','||b.vip_type||',' like @vip_type or b.vip_type ='ALL'  or b.vip_type = 'Y' or b.vip_type = '无') ";
                lstParam.Add(new SQLiteParameter("@vip_type", "%," + vipType + ",%"));
            }
            sql += @"   AND b.rule_no In ('PS','PT','PM')
					       AND b.plan_no = a.plan_no
					       and b.approve_flag = '1'";
            LogWriter.WriteLog(sql, true);
            return this._sqlliteHelper.GetData(sql, lstParam.ToArray());
        }

        /// <summary>
        /// 读取本地促销数据到缓存
        /// </summary>
        public void LoadLocalPromotionDataToCache()
        {
            // Runs only once until RefreshPromotionData clears the flag.
            if (SalesPromotionCache._initLocalPromotion)
            {
                return;
            }
            DateTime dtBegin = DateTime.Now;
            LogWriter.WriteLog("正在读取本地促销数据...", false);
            // date() is the UTC date, so plans are picked by UTC day rather than by the local day
            // used in the query methods.
            string sql = "SELECT * FROM t_pub_plan_master WHERE date() BETWEEN date(begin_date) AND date(end_date)";
            using (DataTable dtMaster = this._sqlliteHelper.GetData(sql))
            {
                SalesPromotionCache.Add(dtMaster);
            }
            sql = @"SELECT * FROM t_pub_plan_detail
                    WHERE plan_no IN (SELECT plan_no FROM t_pub_plan_master WHERE date() BETWEEN date(begin_date) AND date(end_date))";
            using (DataTable dtDetail = this._sqlliteHelper.GetData(sql))
            {
                SalesPromotionCache.AddDetail(dtDetail);
            }
            SalesPromotionCache._initLocalPromotion = true;
            // Remembers the local master stamp at load time; RefreshPromotionData reloads when the
            // stored stamp no longer equals it.
            SalesPromotionCache._timeStampForLocal = this.GetLocalTimeStamp("t_pub_plan_master");
            LogWriter.WriteLog(string.Format("本地促销数据读取，耗时{0}毫秒", (int)(DateTime.Now - dtBegin).TotalMilliseconds), false);
        }

        /// <summary>
        /// 读取远程促销数据到缓存
        /// </summary>
        public void LoadPromotionDataToCache(string branchNo)
        {
            // Pulls approved plans of this branch that are active on the server now and changed
            // after the starting stamp, two masters at a time, and adds them and their details to
            // the cache. The stamp reached is kept in _timeStampForPlan between calls.
            DateTime dtBegin = DateTime.Now;
            LogWriter.WriteLog("正在读取远程促销数据...", false);
            string timeStamp = string.Empty;
            // A previous call's stamp takes precedence; otherwise the local download stamp is the
            // starting point, and an empty one means "from the beginning".
            if (string.IsNullOrEmpty(SalesPromotionCache._timeStampForPlan))
            {
                timeStamp = this.GetLocalTimeStamp("t_pub_plan_master");
            }
            else
            {
                timeStamp = SalesPromotionCache._timeStampForPlan;
            }
            LogWriter.WriteLog("读取远程促销数据，从时间戳：" + timeStamp + "开始读取", false);
            string branchNoText = (branchNo ?? string.Empty).Replace("'", "''");
            // One server connection is used for the count and for every page below.
            using (SqlConnection conn = new SqlConnection(this._helper.ConnectString))
            {
                conn.Open();
                if (!string.IsNullOrEmpty(timeStamp))
                {
                    object count = this._helper.ExecuteScalar(string.Format("SELECT COUNT(1) FROM t_pub_plan_master WITH(NOLOCK) WHERE  GETDATE() BETWEEN begin_date AND end_date and approve_flag='1' and time_stamp > {0} and plan_no in (select plan_no from t_pub_plan_branch WITH(NOLOCK) where branch_no = '{1}')", timeStamp, branchNoText), conn);
                    // No newer plans returns at once, which also skips the timing log line at the
                    // end.
                    if (Convert.ToInt32(count) == 0)
                    {
                        return;
                    }
                }
                StringBuilder sql = new StringBuilder();
                while (true)
                {
                    sql.Clear();
                    // TOP 2 ordered by time_stamp: five newer plans take pages of 2, 2 and 1, and
                    // a fourth, empty page ends the loop.
                    sql.AppendFormat("SELECT TOP 2 * FROM t_pub_plan_master WITH(NOLOCK) WHERE GETDATE() BETWEEN begin_date AND end_date AND approve_flag='1' and plan_no in (select plan_no from t_pub_plan_branch WITH(NOLOCK) where branch_no = '{0}') ", branchNoText);
                    if (!string.IsNullOrEmpty(timeStamp))
                    {
                        // The stamp is "0x" plus hex and is placed unquoted, so SQL Server reads
                        // it as a binary literal.
                        sql.AppendFormat("AND time_stamp > {0} ", timeStamp);
                    }
                    sql.Append("ORDER BY time_stamp");
                    using (DataTable dtMaster = this._helper.GetDataTable(sql.ToString(), conn, new SqlParameter[0]))
                    {
                        if (dtMaster == null || dtMaster.Rows.Count == 0)
                        {
                            break;
                        }
                        SalesPromotionCache.Add(dtMaster);
                        sql.Clear();
                        // The list opens with '' so it is never empty; each plan number is
                        // appended with quotes doubled.
                        sql.Append("SELECT * FROM t_pub_plan_detail WITH(NOLOCK) WHERE plan_no IN (''");
                        byte[] bytTimeStamp;
                        foreach (DataRow dr in dtMaster.Rows)
                        {
                            bytTimeStamp = null;
                            if (dr["time_stamp"] is byte[])
                            {
                                bytTimeStamp = (byte[])dr["time_stamp"];
                            }
                            else
                            {
                                bytTimeStamp = Convert.FromBase64String(dr["time_stamp"].ToString());
                            }
                            // The page is ordered by stamp, so after the loop timeStamp holds the
                            // page's highest stamp, which is the next lower bound.
                            timeStamp = "0x" + BitConverter.ToString(bytTimeStamp).Replace("-", string.Empty);
                            sql.AppendFormat(",'{0}'", Convert.ToString(dr["plan_no"]).Replace("'", "''"));
                        }
                        sql.Append(")");
                        using (DataTable dtDetail = this._helper.GetDataTable(sql.ToString(), conn, new SqlParameter[0]))
                        {
                            SalesPromotionCache.AddDetail(dtDetail);
                        }
                        // Saved after each page, so a later call starts after the last page added
                        // to the cache.
                        SalesPromotionCache._timeStampForPlan = timeStamp;
                    }
                }
            }
            LogWriter.WriteLog(string.Format("远程促销数据读取，耗时{0}毫秒", (int)(DateTime.Now - dtBegin).TotalMilliseconds), false);
        }

        /// <summary>
        /// 本地促销数据有变化时重置缓存
        /// </summary>
        public void RefreshPromotionData(bool isConnectServer)
        {
            // Does nothing while connected to the server or before local data has been loaded into
            // the cache.
            if (isConnectServer)
            {
                return;
            }
            if (!SalesPromotionCache._initLocalPromotion)
            {
                return;
            }
            // A different local stamp means a download changed t_pub_plan_master since the load.
            // Clearing the flags makes the next LoadLocalPromotionDataToCache read the tables
            // again.
            if (SalesPromotionCache._timeStampForLocal != this.GetLocalTimeStamp("t_pub_plan_master"))
            {
                SalesPromotionCache.Reset();
                SalesPromotionCache._timeStampForPlan = string.Empty;
                SalesPromotionCache._timeStampForLocal = string.Empty;
                SalesPromotionCache._initLocalPromotion = false;
                LogWriter.WriteLog("重新加载促销数据...", false);
            }
        }

        public DataTable GetVipSpecList(string whereIn)
        {
            // whereIn is placed as-is inside "in(...)". Plans with a NULL vip_type fail both "<>"
            // tests and are left out.
            string sql = string.Format(" select plan_no from t_pub_plan_master where plan_no in({0}) and rule_no='PS' and  vip_type<>'无' and vip_type<>'N'", whereIn);
            return this._sqlliteHelper.GetData(sql);
        }

        /// <summary>
        /// 检查会员近半年内是否有相应消费
        /// </summary>
        public object CheckVipisnew(string card_id, string range, string rangeitem)
        {
            // Returns card_id when the card has a sale within the last six local months. A takes
            // any item, B items whose brand starts with rangeitem, C items whose class starts with
            // it, and any other range the exact item rangeitem.
            string sql = string.Empty;
            List<SQLiteParameter> lstParam = new List<SQLiteParameter>();
            lstParam.Add(new SQLiteParameter("@card_id", card_id));
            if (range == "A")
            {
                // The six-month window is measured from local time: datetime('now','localtime','-6
                // months').
                sql = "select card_id from t_rm_vip_info where card_id = @card_id and exists(select 1 from t_rm_saleflow where oper_date > datetime('now','localtime','-6 months') and t_rm_saleflow.card_id = t_rm_vip_info.card_id)";
            }
            else if (range == "B")
            {
                sql = "select card_id from t_rm_vip_info where card_id = @card_id and exists(select 1 from t_rm_saleflow where oper_date > datetime('now','localtime','-6 months') and t_rm_saleflow.card_id = t_rm_vip_info.card_id and exists(select 1 from t_bd_item_info where t_bd_item_info.item_no = t_rm_saleflow.item_no and t_bd_item_info.item_brand like @rangeitem || '%'))";
                lstParam.Add(new SQLiteParameter("@rangeitem", rangeitem));
            }
            else if (range == "C")
            {
                sql = "select card_id from t_rm_vip_info where card_id = @card_id and exists(select 1 from t_rm_saleflow where oper_date > datetime('now','localtime','-6 months') and t_rm_saleflow.card_id = t_rm_vip_info.card_id and exists(select 1 from t_bd_item_info where t_bd_item_info.item_no = t_rm_saleflow.item_no and t_bd_item_info.item_clsno like @rangeitem || '%'))";
                lstParam.Add(new SQLiteParameter("@rangeitem", rangeitem));
            }
            else
            {
                sql = "select card_id from t_rm_vip_info where card_id = @card_id and exists(select 1 from t_rm_saleflow where oper_date > datetime('now','localtime','-6 months') and t_rm_saleflow.card_id = t_rm_vip_info.card_id and t_rm_saleflow.item_no = @rangeitem)";
                lstParam.Add(new SQLiteParameter("@rangeitem", rangeitem));
            }
            return this._sqlliteHelper.GetSingle(sql, lstParam.ToArray());
        }

        #endregion
    }
}
