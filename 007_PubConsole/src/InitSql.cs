/*
 * Holds, as one static string, a SQL Server script that creates the promotion plan tables when
 * they are absent. Each table, starting with the rule table t_pub_plan_rule, has its own
 * existence check against sysobjects with type 'U', so a rerun does not fail on a table that is
 * already there and still creates any table that is missing. The string is sent as a single batch.
 */
using System.Linq;
namespace PubConsole
{
    /// <summary>
    /// A holder for the script text only: it has no methods, and nothing in this class runs the
    /// script.
    /// </summary>
    public class InitSql
    {
        /// <summary>
        /// The tables are tied together by plan_no. t_pub_plan_master has one row per plan,
        /// t_pub_plan_branch lists each plan's branches under (plan_no, branch_no), and
        /// t_pub_plan_detail holds rule parameters under (plan_no, row_id, rule_para). The master's
        /// rule_no and range_flag match the composite key of t_pub_plan_rule, but no foreign keys
        /// are declared, so nothing in the schema enforces these links. The stop-branch,
        /// recommendation and flow tables use identity keys, so inserts leave com_no or id out, and
        /// the master's time_stamp column is filled by SQL Server itself.
        /// </summary>
        public static string promInitSql = @"
--如果建立过，则跳过
--促销类型表
if not exists(select 1 from sysobjects where name='t_pub_plan_rule' and type='U')
 CREATE TABLE t_pub_plan_rule(
	rule_no varchar(2) NOT NULL,
	range_flag varchar(1) NOT NULL,
	rule_describe varchar(200) NOT NULL,
	rule_condition varchar(100) NULL,
	rule_result varchar(100) NOT NULL,
	plu_flag varchar(1) NOT NULL,
  PRIMARY KEY(rule_no,range_flag)
 )
--促销主表
if not exists(select 1 from sysobjects where name='t_pub_plan_master' and type='U')
 CREATE TABLE t_pub_plan_master
(
  plan_no  varchar(20)  not null,
  plan_name  varchar(50)  not null,
  plan_memo  varchar(200)  not null,
  begin_date  datetime not null,
  end_date  datetime not null,
  week  varchar(7)  not null,
  vip_type  varchar(6)  null,
  oper_date  datetime not null,
  oper_man  varchar(6)  null,
  confirm_date  datetime null,
  confirm_man  varchar(6)  null,
  stop_date  datetime null,
  stop_man  varchar(6)  null,
  approve_flag  varchar(1)  not null,
  rule_no  varchar(2)  not null,
  range_flag  varchar(1)  not null,
  oper_branch  varchar(8)  null,
  multiple_flag  char(1)  null default '0',
  amt  numeric(16,4) null default 0,
  ex_amt  numeric(16,4) null default 0,
  is_time  char(1)  null,
  time_begin  varchar(8)  null,
  time_end  varchar(8)  null,
  card_limit  char(1)  null,
  cross_flag  char(1)  null default '0',
  sale_price  numeric(16,4) null default 0,
  ex_amt1  numeric(16,4) null default 0,
  notacc_flag  char(1)  null,
  gift_type  varchar(4)  null,
  sect_dis  varchar(1)  null default '0',
  over_nodis  varchar(1)  null default '0',
  et_give_qty  numeric(16,2) null,
  orgi_cond  char(1)  null,
  orgi_compute  char(1)  null,
  pub_flag  char(1)  not null default '1',
  other1  varchar(10) null,  --预留字段
  other2  varchar(10) null,  --预留字段
  other3  varchar(10) null,  --预留字段
  other4  varchar(10) null,  --预留字段
  other5  varchar(10) null,  --预留字段
  time_stamp timestamp not null,
  primary key(plan_no)
 )
--促销分店表
if not exists(select 1 from sysobjects where name='t_pub_plan_branch' and type='U')
 CREATE TABLE t_pub_plan_branch(
	plan_no varchar(20) NOT NULL,
	branch_no varchar(10) NOT NULL,
  primary key(plan_no,branch_no)
 )
--促销明细表
if not exists(select 1 from sysobjects where name='t_pub_plan_detail' and type='U')
 CREATE TABLE t_pub_plan_detail
 (
  plan_no  varchar(20)  not null,
  row_id  decimal(18,0) not null,
  rule_para  varchar(20)  not null,
  rule_val  varchar(500)  null,
  primary key(plan_no,row_id,rule_para)
 )

--促销终止门店商品表 devuser 20210317 210315-143667 
if not exists(select 1 from sysobjects where name='t_pub_plan_stop_branch' and type='U')
 CREATE TABLE t_pub_plan_stop_branch
 (
    com_no		numeric(14,0) NOT NULL identity,
    plan_no		varchar(20) NULL,	--促销方案编号,
    row_id		numeric(14,0) null,	--促销流水对应ID，
    detail_id   numeric(14,0) null,	--促销明细商品对应ID，
    branch_no	varchar(10) null,	--门店，
    item_no		varchar(30) null,	--商品编码,
    memo		varchar(255) null,	--备注,
    primary key(com_no)
 )

--促销推荐信息关系表 devuser 20210331
if not exists(select 1 from sysobjects where name='t_promote_rec_relate' and type='U')
 CREATE TABLE t_promote_rec_relate
 (
    com_no		numeric(14,0) NOT NULL identity,
    plan_no		varchar(20) NULL,	--促销方案编号,
    card_id 	varchar(20) null,	--会员，
    item_no		varchar(30) null,	--商品编码,
    rec_flag	varchar(1) null,	--推荐方式,
  primary key(com_no)
 );

--促销方案流水表（方便报表查询，不用于促销计算）
if not exists(select 1 from sysobjects where name='t_pub_plan_flow' and type='U')
  CREATE TABLE t_pub_plan_flow
  (
   id  bigint identity,
   plan_no  varchar(20)  null,
   plan_name  varchar(80)  null,
   plan_desc  varchar(80)  null,
   rule_no  varchar(10)  null,
   vip_type  varchar(20)  null,
   begin_date  datetime null,
   end_date  datetime null,
   week  varchar(7)  null,
   begin_time  varchar(8)  null,
   end_time  varchar(8)  null,
   group_no  int null,
   item_clsno  varchar(20)  null,
   item_brandno  varchar(20)  null,
   item_no  varchar(20)  null,
   branch_no  varchar(100)  null,
   amt  decimal(18,2) null,
   ex_amt  decimal(18,2) null,
   rate  decimal(18,2) null,
   sale_price  decimal(18,2) null,
   price  decimal(18,2) null,
   limit  decimal(18,2) null,
   limit_vip  decimal(18,2) null,
   ex_amt1  numeric(16,4) null default 0,
   gift_type  varchar(4)  null,
   primary key(id)
  )
--促销类型描述表（前台记录至saleflow中的spec_flag相应描述）
if not exists(select 1 from sysobjects where name='t_pub_spec_flag' and type='U')
  CREATE TABLE t_pub_spec_flag
  (
     spec_flag char(3) not null,
     spec_name varchar(30) null,
     primary key(spec_flag)
  )";
    }
}
