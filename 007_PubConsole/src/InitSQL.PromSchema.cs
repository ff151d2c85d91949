/*
 * Holds T-SQL scripts as static strings for a promotion module on SQL Server. They cover table
 * creation with seeded rule rows, and upgrade batches that add rule rows and columns. They also
 * include a lookup procedure that returns the active promotions for the items, categories, brands
 * and suppliers of a sale, and procedures that rank products to recommend to members for one plan.
 * Table, column, index and rule creation sits behind checks on sysobjects, syscolumns, sysindexes
 * or t_pub_plan_rule, so those batches can run again. The procedures read the tables the DDL
 * creates, so executing them needs the DDL applied first.
 */
using System;
using System.Linq;

namespace PubConsole
{
    /// <summary>
    /// A static holder with no methods, where every member is a public static field that is neither
    /// readonly nor const, so a script or flag can be reassigned at run time. The scripts are
    /// verbatim literals, so their line breaks and indentation become part of the SQL text. Each
    /// embedded -- comment runs to the end of its own line, so joining those lines would comment
    /// out the code that follows.
    /// </summary>
    static class InitSQL
    {
        /// <summary>
        /// Fixed text in yyyy-MM-dd HH:mm form that its trailing comment marks as the time of the
        /// last script update. Nothing in this class parses or compares it, so a reader sees only
        /// the literal string.
        /// </summary>
        public static string execTime = "2024-03-08 23:59"; //最后执行更新时间
        /// <summary>
        /// Evaluated once, when the class's static fields are initialized, so it holds the local
        /// time near the first use of InitSQL in this process and does not advance on later reads.
        /// In this custom format ':' is the current culture's time separator while '-' is literal.
        /// At 9:05:07 PM under a culture using ':' the text ends in 21:05:07, and a culture with
        /// another separator changes that part.
        /// </summary>
        public static string builDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        /// <summary>
        /// Starts as true and can be switched at run time, since it is a mutable public static. Its
        /// trailing comment ties it to forcing the initialization scripts to run on every start.
        /// The DDL strings guard their own creations, so running them again leaves existing tables,
        /// columns and rows in place.
        /// </summary>
        public static bool NeedReExec = true; //是否强制每次执行初始化脚本
        /// <summary>
        /// Sets num1 to -1 on item-range rows of t_pub_plan_detail_b whose num1 is exactly 0 and
        /// whose other1 is null or not '1'. The explicit null test is needed because null &lt;&gt;
        /// '1' is unknown and would drop such rows. A row (I, 0, null) becomes -1, while (I, 0,
        /// '1'), (C, 0, null) and (I, null, null) stay as they are. After one run no matching row
        /// still holds 0, so a rerun changes nothing.
        /// </summary>
        public static string ModDecRate = "update t_pub_plan_detail_b set num1 = -1 where range_flag='I' and num1 = 0 and (other1 is null or other1 <>'1') ";
        //建立数据库
        public static string CreateDbSql = @"
--促销类型表
if not exists(select 1 from sysobjects where name='t_pub_plan_rule' and type='U')
 CREATE TABLE t_pub_plan_rule(
	rule_no varchar(2) NOT NULL,
	range_flag varchar(1) NOT NULL,
	rule_describe varchar(200) NOT NULL,
	rule_condition varchar(100) NULL,
	rule_result varchar(100) NOT NULL,
	plu_flag varchar(1) NOT NULL,
        time_stamp timestamp not null,
  PRIMARY KEY(rule_no,range_flag)
 );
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
 );
--促销分店表
if not exists(select 1 from sysobjects where name='t_pub_plan_branch' and type='U')
 CREATE TABLE t_pub_plan_branch(
	plan_no varchar(20) NOT NULL,
	branch_no varchar(10) NOT NULL,
  primary key(plan_no,branch_no)
 );
--促销明细表
if not exists(select 1 from sysobjects where name='t_pub_plan_detail' and type='U')
 CREATE TABLE t_pub_plan_detail
 (
  plan_no  varchar(20)  not null,
  row_id  decimal(18,0) not null,
  rule_para  varchar(20)  not null,
  rule_val  varchar(500)  null,
  primary key(plan_no,row_id,rule_para)
 );

--wangwu 20200629 增加会员新客促销
if not exists (select * from syscolumns where id = object_id ('t_pub_plan_master') and name = 'vipnew_flag' )
begin
    alter table t_pub_plan_master add vipnew_flag varchar(1) null;   --会员新客促销
    alter table t_pub_plan_master add vipnew_inqty numeric(16,2) null;   --新客促销限购数量
end;

--wangwu 20210305 210226-143477
if not exists (select * from syscolumns where id = object_id ('t_pub_plan_master') and name = 'mutex_plan' )
begin
    alter table t_pub_plan_master add mutex_plan varchar(255) null;   --互斥方案
end;

--wangwu 20210412 210318-143704
if not exists (select * from syscolumns where id = object_id ('t_pub_plan_master') and name = 'no_paywaylist' )
begin
    alter table t_pub_plan_master add no_paywaylist varchar(255) null;   --下列付款方式不触发送券送储值
end;

--促销终止门店商品表 wangwu 20210317 210315-143667 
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
 );

--促销推荐信息关系表 wangwu 20210331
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

--促销部分终止记录 wangwu 20220119 220116-1203926
if not exists(select 1 from sysobjects where name='t_pub_plan_stop_log' and type='U')
 CREATE TABLE t_pub_plan_stop_log
 (
    com_no		numeric(14,0) NOT NULL identity,
    plan_no		varchar(20) NULL,	--促销方案编号,
    row_id		numeric(14,0) null,	--促销流水对应ID，
    detail_id   numeric(14,0) null,	--促销明细商品对应ID，
    is_stopall	varchar(2) null,	--是否按门店终止，
    branch_no	varchar(10) null,	--门店，
    item_no		varchar(30) null,	--商品编码,
    memo		varchar(255) null,	--备注,
    stop_date	datetime null,		--终止日期,
    stop_oper	varchar(30) null,	--终止人,
  primary key(com_no)
 );

if not exists (select * from syscolumns where id = object_id ('t_pub_plan_stop_branch') and name = 'detail_id' )
begin
    alter table t_pub_plan_stop_branch add detail_id numeric(14,0) null;   --促销明细商品对应ID
end;

-- ----------------以下为备用表---------------------------------
--促销明细表（备用），以上明细表存储方式，不方便查询解析，查询性能也较差，后续将摒弃，
--而是采用此明细备用表的方式保存
if not exists(select 1 from sysobjects where name='t_pub_plan_detail_b' and type='U')
 CREATE TABLE t_pub_plan_detail_b
 (
  flow_id	numeric(16,0) identity, --自增列
  plan_no	varchar(20)  not null, --促销单号
  row_id	int not null,  --行标识，促销单中存在多行促销时，此标识有效
  range_flag	varchar(2) not null,   --促销范围标识：A:全场，I:商品，C:类别，B：品牌
  item_no	varchar(20)  not null, --商品货号（或类别、或品牌）
  value		numeric(16,4) null,  --促销信息（可以是特价、折扣率、买满金额、买满数量等）
  extvalue	numeric(16,4) null,  --促销信息（可以是增加金额、赠送金额等）
  limit_qty	numeric(10,2) null,  --限量
  group_id  varchar(10) null,    --条件组合促销ID
  begin_time	varchar(8) null, --时段促销起始时间
  end_time		varchar(8) null, --时段促销结束时间
  num1		numeric(16,4) null,    --备用
  num2		numeric(16,4) null,    --备用
  num3		numeric(16,4) null,    --备用
  other1	varchar(20) null,      --备用
  other2	varchar(20) null,      --备用
  other3	varchar(20) null       --备用
   primary key(flow_id)
 );
if not exists(select 1 from sysindexes where id = object_id('t_pub_plan_detail_b') 
    and name ='i_t_pub_plan_detail_b_prii')
  create index i_t_pub_plan_detail_b_prii ON t_pub_plan_detail_b(plan_no,row_id,range_flag,item_no) ;
--促销赠送商品、礼券、例外商品表
if not exists(select 1 from sysobjects where name='t_pub_plan_sendext' and type='U')
 CREATE TABLE t_pub_plan_sendext
 (
  flow_id	numeric(16,0) identity, --自增列
  plan_no	varchar(20)  not null, --促销单号
  row_id	int not null,  --行标识，促销单中存在多行促销时，此标识有效
  item_flag	char(1) not null, --I:商品，G:礼券，E:例外商品，F:仅此商品参与促销，R：非商品、礼券外的其他少数促销（如任选折）
  item_no	varchar(20) not null,  --商品货号或礼券类型编码
  qty		numeric(16,4) null,--赠送数量
  amt		numeric(16,4) null, --赠送金额（比如礼券面值）
  valid_day_mode	char(1) null, --礼券有效期模式，：按天数，：固定日期
  valid_day 	int null, --礼券有效天数
  valid_begin_date	datetime null, --礼券有效开始日期
  valid_end_date	datetime null --礼券有效结束日期
  primary key(flow_id)
 );
if not exists(select 1 from sysindexes where id = object_id('t_pub_plan_sendext') 
    and name ='i_t_pub_plan_sendext_prii')
  create index i_t_pub_plan_sendext_prii ON t_pub_plan_sendext(plan_no,row_id,item_flag,item_no);
if not exists (select * from syscolumns where id = object_id ('t_pub_plan_sendext') and name = 'start_day' )
	alter table t_pub_plan_sendext add start_day int null DEFAULT 0;
-- --------------备用表 结束---------------------------------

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
  );

--促销数据-保存随机立减累计立减数量、累计立减金额 220228-1216218 zhaoliu 2022.03.10
if not exists(select 1 from sysobjects where name='t_pub_plan_data' and type='U')
 CREATE TABLE t_pub_plan_data
 (
  flow_id	numeric(16,0) identity, --自增列
  plan_no	varchar(20)  not null, --促销单号
  row_id	int not null,  --行标识，促销单中存在多行促销时，此标识有效
  range_flag	varchar(2) not null,   --促销范围标识：A:全场，I:商品，C:类别，B：品牌
  item_no	varchar(20)  not null, --商品货号（或类别、或品牌）
  branch_no varchar(6) null, --门店编码
  qty	numeric(10,2) null,  --数量
  amt   numeric(16,4) null,  --金额
  num1		numeric(16,4) null,    --备用
  num2		numeric(16,4) null,    --备用
  num3		numeric(16,4) null,    --备用
  other1	varchar(20) null,      --备用
  other2	varchar(20) null,      --备用
  other3	varchar(20) null       --备用
   primary key(flow_id)
 );

--AI推送会员数据临时表
if not exists(select 1 from sysobjects where name='t_pub_vip_tmp' and type='U')
create table t_pub_vip_tmp
(
 card_id varchar(20) primary key,
 card_type char(2) null,
 oper_date datetime null,
 other1 varchar(20) null,
 other2 varchar(20) null,
 other3 varchar(20) null
);

--选项使用详细描述
IF NOT EXISTS(SELECT 1 FROM sysobjects WHERE id = OBJECT_ID('t_sys_vardescription') AND type = 'U')
begin
	create table t_sys_vardescription (
		type_no varchar(2) null, --数据类型（0：后台  1：前台）
		parentname varchar(255) null, --父类名称
		objectname varchar(255) null, --控件名称
		x int null, --控件X
		y int null, --控件Y
		width int null, --控件宽度
		height int null, --控件高度
		visible varchar(5) null,--是否可视
		enabled varchar(5) null,--是否可操作
		description varchar(255) null, --控件描述
		sys_var_id varchar(32) null, --数据库参数（预留）
		sys_var_name varchar(32) null, --参数名称（预留）
		sys_var_value varchar(80) null, --参数值内容（预留）
		needupdate char(1) null --是否需要更新x和y（1表示需要更新）	
	)
end;

--初始化促销类型表数据
if (select count(*) from t_pub_plan_rule) = 0
begin
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('DA','A','买满多少金额打折','ALL[AMT] >= T1','ALL[AMT] = R1 * ALL[AMT]','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('DA','B','买满多少金额打折','BRAND1[AMT] >= T1','BRAND1[AMT] = R1 * BRAND1[AMT]','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('DA','C','买满多少金额打折','CLS1[AMT] >= T1','CLS1[AMT]=R1 * CLS1[AMT]','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('DA','I','买满多少金额打折','ITEM1[AMT] >= T1','ITEM1[AMT] = R1 * ITEM1 [AMT]','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('DD','A','直接折扣','','ITEM[AMT] = R1 * ITEM[AMT]','0')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('DD','B','直接折扣','','BRAND1[AMT] = R1 * BRAND1[AMT]','0')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('DD','C','直接折扣','','CLS1[AMT]= R1 * CLS1[AMT]','0')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('DD','I','直接折扣','','ITEM1[AMT] = R1 * ITEM1 [AMT]','0')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('DQ','A','件数折','ALL[QTY] >= T1','ALL[AMT] = R1 * ALL[AMT]','0')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('DQ','B','件数折','BRAND1[QTY] >= T1','BRAND1[AMT] = R1 * BRAND1[AMT]','0')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('DQ','C','件数折','CLS1[QTY] >= T1','CLS1[AMT]=R1 * CLS1[AMT]','0')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('DQ','I','件数折','ITEM1[QTY] >= T1','ITEM1[AMT] = R1 * ITEM1 [AMT]','0')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FG','A','买满N个数量商品加M元送赠品/礼券','ALL [QTY] >= T1','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FG','B','买满N个数量商品加M元送赠品/礼券','BRAND1[QTY] >= T1','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FG','C','买满N个数量商品加M元送赠品/礼券','CLS1[QTY] >= T1','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FG','I','买满N个数量商品加M元送赠品/礼券','ITEM1[QTY] >= T1','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FH','A','M元N件商品','ALL[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FH','B','M元N件商品','BRAND1[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FH','C','M元N件商品','CLS1[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FH','I','M元N件商品','ITEM1[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FI','A','买满N元加M元送商品','ADD T1 & ALL[AMT] >= T2','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FI','B','买满N元加M元送商品','ADD T1 & BRAND1[AMT] >= T2','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FI','C','买满N元加M元送商品','ADD T1 & CLS1[AMT] >= T2','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FI','I','买满N元加M元送商品','ADD T1 & ITEM1[AMT] >= T2','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FL','A','买满N元送购物券','ALL[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FL','B','买满N元送购物券','BRAND1[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FL','C','买满N元送购物券','CLS1[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FL','I','买满N元送购物券','ITEM1[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FM','A','买满N个商品减M元','ALL[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FM','B','买满N个商品减M元','BRAND1[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FM','C','买满N个商品减M元','CLS1[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FM','I','买满N个商品减M元','ITEM1[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FQ','B','累计买满N个数量送M个商品','BRAND1[QTY] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FQ','C','累计买满N个数量送M个商品','CLS1[QTY] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FQ','I','累计买满N个数量送M个商品','ITEM1[QTY] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FR','A','买满N元减M元','ALL[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FR','B','买满N元减M元','BRAND1[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FR','C','买满N元减M元','CLS1[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FR','I','买满N元减M元','ITEM1[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FS','A','买满N元送M元','ALL[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FS','B','买满N元送M元','BRAND1[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FS','C','买满N元送M元','CLS1[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('FS','I','买满N元送M元','ITEM1[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MA','B','混合买满多少金额送指定金额商品','BRAND[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MA','C','混合买满多少金额送指定金额商品','CLS[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MA','M','混合买满多少金额送指定金额商品','CLS&BRAND[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MG','B','混合买满N个数量商品加M元送赠品/礼券','BRAND[QTY] >= T1','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MG','C','混合买满N个数量商品加M元送赠品/礼券','CLS[QTY] >= T1','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MG','M','混合买满N个数量商品加M元送赠品/礼券','CLS&BRAND[QTY] >= T1','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MI','B','混合买满N元加M元送商品','ADD T1 & BRAND[AMT] >= T2','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MI','C','混合买满N元加M元送商品','ADD T1 & CLS[AMT] >= T2','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MI','M','混合买满N元加M元送商品','ADD T1 & CLS&BRAND[AMT] >= T2','Send BARCODEN [QTY]= RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('ML','B','混合买满N元送购物券','BRAND[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('ML','C','混合买满N元送购物券','CLS[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('ML','M','混合买满N元送购物券','CLS&BRAND[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MM','M','混合买满N个商品减M元','CLS&BRAND[QTY] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MP','B','混合买满N个送M个低价商品','BRAND[QTY] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MP','C','混合买满N个送M个低价商品','CLS[QTY] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MP','M','混合买满N个送M个低价商品','CLS&BRAND[QTY] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MQ','B','混合买满多少数量送指定零售价及以下商品','BRAND[QTY] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MQ','C','混合买满多少数量送指定零售价及以下商品','CLS[QTY] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MQ','M','混合买满多少数量送指定零售价及以下商品','CLS&BRAND[QTY] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MR','B','混合买满N元减M元','BRAND[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MR','C','混合买满N元减M元','CLS[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MR','M','混合买满N元减M元','CLS&BRAND[AMT] >= T1','Reduce R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MS','B','混合买满N元送M元','BRAND[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MS','C','混合买满N元送M元','CLS[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('MS','M','混合买满N元送M元','CLS&BRAND[AMT] >= T1','Send R1','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('PE','I','偶数特价','DOUBLE','ITEM1[AMT] = R1','0')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('PG','I','条件组合','ITEMN[QTY] > TN','ITEMN[AMT]  = RN','1')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('PQ','I','件数特价','ITEM1[QTY] >= T1','ITEM1[AMT] = R1','0')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('PS','I','直接特价','LIMIT T1 & LIMIT T2','ITEM1[AMT] = R1','0')
    insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
      values('PT','I','时段特价','TIME >= T1 & TIME <= T2','ITEM1[AMT] = R1','0')
end;
update t_pub_plan_rule set rule_describe ='件数特价' where rule_no='PQ';
update t_pub_plan_rule set rule_describe ='混合买满多少个商品低价商品折扣' where rule_no='MP';
if exists(select 1 from t_pub_plan_rule where (rule_no = 'MQ' or rule_no = 'MA'))
	delete from t_pub_plan_rule where (rule_no = 'MQ' or rule_no = 'MA');";

        public static string CreatePromProcSql = @"
--取促销信息
--wangwu 20211125 211125-1182498 扫码购出现重名存储过程，现将其改名
--zhaoliu 2022.04.15 220414-147389
create procedure pr_pub_get_promote_new
(
   @item_no varchar(6000), --商品编码
   @cls_no varchar(6000),  --类别编码
   @brand_no varchar(6000),--品牌编码
   @vip_type varchar(20),   --会员类型
   @branch_no varchar(6),  --门店编码
   @plug_flag varchar(1),  --是否为录入检索
   @select_flag int,       --是否检索全表(1:是包括每单第一个商品，结算，会员切换；2：表示每单非第一个商品)
   @sup_no varchar(6000) = ''  --供应商编码 
)
WITH ENCRYPTION
as  
begin
    declare @vip_type1 varchar(1)
    declare @sqlcreate varchar(8000)

    if(@vip_type='')
      set @vip_type1='N'
    else
      set @vip_type1='Y'

    /*查找符合条件的促销单号*/
    declare @MyTablePlan table(plan_no varchar(20) COLLATE Chinese_PRC_CI_AS not null, range_flag varchar(1) COLLATE Chinese_PRC_CI_AS not null)
    insert into @MyTablePlan select plan_no,range_flag from t_pub_plan_master with(nolock) 
    where approve_flag = '1' and rule_no!='PG' and rule_no!='FQ' and rule_no!='DM' 
		  and ((DATEPART(dw, getdate())>1 and substring(week, DATEPART(dw, getdate())-1, 1)= '1') OR (DATEPART(dw, getdate())=1 and substring(week, 7, 1) = '1'))  
		  and (convert(char(10),getdate(),121) between begin_date and end_date) 
		  and (vip_type ='ALL' or vip_type = '无' or charindex(','+@vip_type+',',','+isnull(vip_type,'')+',') > 0 or vip_type = @vip_type1)
	      and plan_no in (select plan_no from t_pub_plan_branch where branch_no=@branch_no) 
	      and rule_no in (select rule_no from t_pub_plan_rule where plu_flag=@plug_flag)
	
	/*查找相同的货号，类别，品牌的明细信息*/      
    --设计将检索的商品，类，品牌等
	DECLARE @MyTableVar table(plan_no varchar(20) COLLATE Chinese_PRC_CI_AS NOT NULL,
	                          row_id decimal(18, 0) NOT NULL)
	
	declare @ItemTableVar table(item_no varchar(20) null) --2021.5.13

	declare @rule_value varchar(20)
	DECLARE @pointIndex int 
	DECLARE @startIndex int 
	declare @rule_para varchar(20)
	declare @range_flag varchar(1)

	/*商品加载*/
	set @rule_para='ITEM1'
	set @range_flag='I'
	set @startIndex=1 
	while (@startIndex>0) 
	Begin 
		set @pointIndex=CharIndex('|',@item_no,@startIndex) 
		if(@pointIndex>0)
		begin
			 set @rule_value=SUBSTRING(@item_no,@startIndex,@pointIndex-@startIndex)

            if not exists (select 1 from sysobjects where name='t_pub_plan_stop_branch' and type='U')
			     insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
			     where rule_para=@rule_para and rule_val=@rule_value and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
            else
                insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
			     where rule_para=@rule_para and rule_val=@rule_value and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
                        and not exists (select 1 from t_pub_plan_stop_branch s where s.plan_no = t_pub_plan_detail.plan_no and s.branch_no = @branch_no and s.detail_id = 
                        t_pub_plan_detail.row_id)
            
			insert into @ItemTableVar select @rule_value --2021.5.13

			 set @startIndex=@pointIndex+1
		end
		else
			break
	End
	set @rule_value=SUBSTRING(@item_no,@startIndex,len(@item_no)-@startIndex+1)
    
	insert into @ItemTableVar select @rule_value --2021.5.13

    if not exists (select 1 from sysobjects where name='t_pub_plan_stop_branch' and type='U')
	    insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
	    where rule_para=@rule_para and rule_val=@rule_value and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
    else
        insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
	    where rule_para=@rule_para and rule_val=@rule_value and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
              and not exists (select 1 from t_pub_plan_stop_branch s where s.plan_no = t_pub_plan_detail.plan_no and s.branch_no = @branch_no and s.detail_id = t_pub_plan_detail.row_id)
    
	/*类别加载*/
	set @rule_para='CLS%'
	set @range_flag='C'
	set @startIndex=1 
	while (@startIndex>0) 
	Begin 
		set @pointIndex=CharIndex('|',@cls_no,@startIndex) 
		if(@pointIndex>0)
		begin
			 set @rule_value=SUBSTRING(@cls_no,@startIndex,@pointIndex-@startIndex)
			 insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
			 where rule_para like @rule_para and rule_val=substring(@rule_value,1,len(rule_val)) and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
			 set @startIndex=@pointIndex+1
		end
		else
			break
	End
	set @rule_value=SUBSTRING(@cls_no,@startIndex,len(@cls_no)-@startIndex+1)
	insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
	where rule_para like @rule_para and rule_val=substring(@rule_value,1,len(rule_val)) and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
	
	
	/*品牌加载*/
	set @rule_para='BRAND%'
	set @range_flag='B'
	set @startIndex=1 
	while (@startIndex>0) 
	Begin 
		set @pointIndex=CharIndex('|',@brand_no,@startIndex) 
		if(@pointIndex>0)
		begin
			 set @rule_value=SUBSTRING(@brand_no,@startIndex,@pointIndex-@startIndex)

             if exists(select 1 from t_sys_system where sys_var_id = 'Prom_UseEqualForPP' and sys_var_value = '1')
                insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
	            where rule_para like @rule_para and rule_val=@rule_value and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
             else
	             insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
	             where rule_para like @rule_para and rule_val=substring(@rule_value,1,len(rule_val)) and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
			 
			 set @startIndex=@pointIndex+1
		end
		else
			break
	End
	set @rule_value=SUBSTRING(@brand_no,@startIndex,len(@brand_no)-@startIndex+1)
    if exists(select 1 from t_sys_system where sys_var_id = 'Prom_UseEqualForPP' and sys_var_value = '1')
        insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
	    where rule_para like @rule_para and rule_val=@rule_value and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
    else
	    insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
	    where rule_para like @rule_para and rule_val=substring(@rule_value,1,len(rule_val)) and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
	

    /*供应商加载*/
    if len(@sup_no) > 0 
    begin
	    set @rule_para='SUP%'
	    set @range_flag='S'
	    set @startIndex=1 
	    while (@startIndex>0) 
	    Begin 
		    set @pointIndex=CharIndex('|',@sup_no,@startIndex) 
		    if(@pointIndex>0)
		    begin
			     set @rule_value=SUBSTRING(@sup_no,@startIndex,@pointIndex-@startIndex)
			     insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
			     where rule_para like @rule_para and rule_val=substring(@rule_value,1,len(rule_val)) and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
			     set @startIndex=@pointIndex+1
		    end
		    else
			    break
	    End
	    set @rule_value=SUBSTRING(@sup_no,@startIndex,len(@sup_no)-@startIndex+1)
	    insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
	    where rule_para like @rule_para and rule_val=substring(@rule_value,1,len(rule_val)) and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
    end


    --混合（品牌/类别）
    /*类别加载*/
	set @rule_para='CLS%'
	set @range_flag='M'
	
	insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
	where rule_para like @rule_para  and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
	
	/*品牌加载*/
	set @rule_para='BRAND%'
	set @range_flag='M'
	
	insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
	where rule_para like @rule_para  and plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag)
	
    --混合（品牌/类别） END

    /*全场加载*/
	if(@select_flag=1)
	begin
	    set @range_flag='A'
	   	insert into @MyTableVar select distinct plan_no,row_id  from t_pub_plan_detail with(nolock) 
	    where plan_no in (select plan_no from @MyTablePlan where range_flag=@range_flag) 
	end

	set @item_no = '|' + @item_no + '|'
	 create table #temp_result
   (
      plan_no varchar(30) null,
      confirm_date datetime null,
      plan_name varchar(100) null,multiple_flag char(1) null,et_give_qty numeric(16,2) null,
      amt numeric(16,2) null,ex_amt numeric(16,2) null,rule_no varchar(5) null,range_flag char(1) null,
      vip_type varchar(50) null,sect_dis char(1) null,over_nodis char(1) null,  
      is_time char(1) null,time_begin varchar(8) null,time_end varchar(8) null,card_limit char(1) null,orgi_compute char(1) null,  
         orgi_cond char(1) null,pub_flag char(1) null,  rule_describe varchar(60) null,  
         row_id int null,rule_para varchar(20) null,rule_val varchar(500) null,cross_flag char(1) null,notacc_flag char(1) null,
         gift_type varchar(30) null,vipnew_flag char(1) null,vipnew_inqty int null,mutex_plan varchar(255) null, no_paywaylist varchar(600) null, other2 varchar(10) null, other3 varchar(10) null
   )
	/*加载全部数据*/
    if not exists (select * from syscolumns where id = object_id ('t_pub_plan_master') and name = 'mutex_plan' )
    begin
        --wangwu 20210319 210226-143477 增加列存在判断
        insert into #temp_result
	    select t_pub_plan_master.plan_no,t_pub_plan_master.confirm_date,t_pub_plan_master.plan_name,isnull(t_pub_plan_master.multiple_flag,'0') as multiple_flag,t_pub_plan_master.et_give_qty,
	           t_pub_plan_master.amt,t_pub_plan_master.ex_amt,t_pub_plan_master.rule_no,t_pub_plan_master.range_flag,t_pub_plan_master.vip_type,t_pub_plan_master.sect_dis,t_pub_plan_master.over_nodis,
	           t_pub_plan_master.is_time,t_pub_plan_master.time_begin,t_pub_plan_master.time_end,isnull(t_pub_plan_master.card_limit,'0') as card_limit,t_pub_plan_master.orgi_compute,
		       t_pub_plan_master.orgi_cond,ISNULL(t_pub_plan_master.pub_flag,'1') AS pub_flag,
	           (select rule_describe from t_pub_plan_rule temp where temp.rule_no=t_pub_plan_master.rule_no and temp.range_flag=t_pub_plan_master.range_flag) as rule_describe,
		       C.row_id,C.rule_para,C.rule_val,t_pub_plan_master.cross_flag,t_pub_plan_master.notacc_flag,t_pub_plan_master.gift_type,t_pub_plan_master.vipnew_flag as vipnew_flag,t_pub_plan_master.vipnew_inqty as vipnew_inqty
        ,'' as mutex_plan, '' as no_paywaylist, isnull(other2,'') as other2, isnull(other3,'') as other3
	    from t_pub_plan_master with(nolock)
	    inner join (select distinct plan_no,row_id from @MyTableVar) myTable on t_pub_plan_master.plan_no=myTable.plan_no 
	    inner join t_pub_plan_detail C with(nolock) on (myTable.plan_no=C.plan_no and myTable.row_id=C.row_id)
		where (((c.rule_para like 'ONL%' or c.rule_para like 'EXT%') and c.rule_val in(select item_no from @ItemTableVar)) or 
			not ((c.rule_para like 'ONL%' or c.rule_para like 'EXT%'))) --2021.5.13 --2023.10.24 --2023.11.28
	    --where ((C.rule_para not like 'ONL%' AND C.rule_para not like 'EXT%' OR C.rule_para = 'ONL1')
	    --or ((C.rule_para like 'ONL%' OR C.rule_para like 'EXT%') AND @item_no like '%|' + C.rule_val + '|%'))
    end
    else
    begin
        --wangwu 20210412 210318-143704
        if not exists (select * from syscolumns where id = object_id ('t_pub_plan_master') and name = 'no_paywaylist' )
        begin
            insert into #temp_result
            select t_pub_plan_master.plan_no,t_pub_plan_master.confirm_date,t_pub_plan_master.plan_name,isnull(t_pub_plan_master.multiple_flag,'0') as multiple_flag,t_pub_plan_master.et_give_qty,
	               t_pub_plan_master.amt,t_pub_plan_master.ex_amt,t_pub_plan_master.rule_no,t_pub_plan_master.range_flag,t_pub_plan_master.vip_type,t_pub_plan_master.sect_dis,t_pub_plan_master.over_nodis,
	               t_pub_plan_master.is_time,t_pub_plan_master.time_begin,t_pub_plan_master.time_end,isnull(t_pub_plan_master.card_limit,'0') as card_limit,t_pub_plan_master.orgi_compute,
		           t_pub_plan_master.orgi_cond,ISNULL(t_pub_plan_master.pub_flag,'1') AS pub_flag,
	               (select rule_describe from t_pub_plan_rule temp where temp.rule_no=t_pub_plan_master.rule_no and temp.range_flag=t_pub_plan_master.range_flag) as rule_describe,
		           C.row_id,C.rule_para,C.rule_val,t_pub_plan_master.cross_flag,t_pub_plan_master.notacc_flag,t_pub_plan_master.gift_type,t_pub_plan_master.vipnew_flag as vipnew_flag,t_pub_plan_master.vipnew_inqty as vipnew_inqty
            ,t_pub_plan_master.mutex_plan as mutex_plan, '' as no_paywaylist, isnull(other2,'') as other2, isnull(other3,'') as other3
	        from t_pub_plan_master with(nolock)
	        inner join (select distinct plan_no,row_id from @MyTableVar) myTable on t_pub_plan_master.plan_no=myTable.plan_no 
	        inner join t_pub_plan_detail C with(nolock) on (myTable.plan_no=C.plan_no and myTable.row_id=C.row_id)
			where (((c.rule_para like 'ONL%' or c.rule_para like 'EXT%') and c.rule_val in(select item_no from @ItemTableVar)) or 
			not ((c.rule_para like 'ONL%' or c.rule_para like 'EXT%'))) --2021.5.13 --2023.10.24 --2023.11.28
	        --where ((C.rule_para not like 'ONL%' AND C.rule_para not like 'EXT%' OR C.rule_para = 'ONL1')
	        --or ((C.rule_para like 'ONL%' OR C.rule_para like 'EXT%') AND @item_no like '%|' + C.rule_val + '|%'))
        end
        else
        begin
            insert into #temp_result
            select t_pub_plan_master.plan_no,t_pub_plan_master.confirm_date,t_pub_plan_master.plan_name,isnull(t_pub_plan_master.multiple_flag,'0') as multiple_flag,t_pub_plan_master.et_give_qty,
	               t_pub_plan_master.amt,t_pub_plan_master.ex_amt,t_pub_plan_master.rule_no,t_pub_plan_master.range_flag,t_pub_plan_master.vip_type,t_pub_plan_master.sect_dis,t_pub_plan_master.over_nodis,
	               t_pub_plan_master.is_time,t_pub_plan_master.time_begin,t_pub_plan_master.time_end,isnull(t_pub_plan_master.card_limit,'0') as card_limit,t_pub_plan_master.orgi_compute,
		           t_pub_plan_master.orgi_cond,ISNULL(t_pub_plan_master.pub_flag,'1') AS pub_flag,
	               (select rule_describe from t_pub_plan_rule temp where temp.rule_no=t_pub_plan_master.rule_no and temp.range_flag=t_pub_plan_master.range_flag) as rule_describe,
		           C.row_id,C.rule_para,C.rule_val,t_pub_plan_master.cross_flag,t_pub_plan_master.notacc_flag,t_pub_plan_master.gift_type,t_pub_plan_master.vipnew_flag as vipnew_flag,t_pub_plan_master.vipnew_inqty as vipnew_inqty
            ,t_pub_plan_master.mutex_plan as mutex_plan,t_pub_plan_master.no_paywaylist as no_paywaylist, isnull(other2,'') as other2, isnull(other3,'') as other3
	        from t_pub_plan_master with(nolock)
	        inner join (select distinct plan_no,row_id from @MyTableVar) myTable on t_pub_plan_master.plan_no=myTable.plan_no 
	        inner join t_pub_plan_detail C with(nolock) on (myTable.plan_no=C.plan_no and myTable.row_id=C.row_id)
			where (((c.rule_para like 'ONL%' or c.rule_para like 'EXT%') and c.rule_val in(select item_no from @ItemTableVar)) or 
			not ((c.rule_para like 'ONL%' or c.rule_para like 'EXT%'))) --2021.5.13 --2023.10.24 --2023.11.28
        end
    end
    insert into #temp_result
    select distinct a.plan_no,a.confirm_date,a.plan_name,a.multiple_flag,a.et_give_qty,
	               a.amt,a.ex_amt,a.rule_no,a.range_flag,a.vip_type,a.sect_dis,a.over_nodis,
	               a.is_time,a.time_begin,a.time_end,a.card_limit,a.orgi_compute,
		           a.orgi_cond,a. pub_flag,
	               a.rule_describe,
		           a.row_id,'ONL1','NONEITEM',a.cross_flag,a.notacc_flag,a.gift_type,a.vipnew_flag,a.vipnew_inqty
            ,a.mutex_plan,a.no_paywaylist, a.other2, a.other3
    from #temp_result a
    where exists(select 1 from t_pub_plan_detail with(nolock)  
	where t_pub_plan_detail.plan_no = a.plan_no and t_pub_plan_detail.rule_para like 'ONL%'  
	and t_pub_plan_detail.row_id = a.row_id)
	--and a.rule_no!='DD' 
	--and a.rule_no!='DQ'
	
	select * from #temp_result order by plan_no
	
	drop table #temp_result
end;";

    /// <summary>
    /// An upgrade batch for existing databases. Each rule group is inserted only when no row with
    /// that rule_no exists, or for DD and FR no row with range S, so a rerun adds nothing and a
    /// group that already has any row is left as it is. Plans using DM are excluded by
    /// pr_pub_get_promote_new's rule filter. vip_type in t_pub_plan_master and t_pub_plan_flow is
    /// widened to 255 only when syscolumns.length reports less, so the column is never shrunk. The
    /// log table and the detail_b memo column are likewise created only when absent.
    /// </summary>
    public static string upgradeSQL = @" if not exists(select 1 from t_pub_plan_rule where rule_no='FV')
        begin
           insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
            values('FV','A','买满N元送储值','ALL[AMT] >= T1','Send R1','1')
           insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
            values('FV','B','买满N元送储值','BRAND1[AMT] >= T1','Send R1','1')
           insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
            values('FV','C','买满N元送储值','CLS1[AMT] >= T1','Send R1','1')
           insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
            values('FV','I','买满N元送储值','ITEM1[AMT] >= T1','Send R1','1')
        end  
        if not exists(select 1 from t_pub_plan_rule where rule_no='MV')
        begin
           insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
              values('MV','B','混合买满N元送储值','BRAND[AMT] >= T1','Send R1','1')
           insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
              values('MV','C','混合买满N元送储值','CLS[AMT] >= T1','Send R1','1')
           insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
              values('MV','M','混合买满N元送储值','CLS&BRAND[AMT] >= T1','Send R1','1')
        end
        
        --wangwu 20211011 210816-1141993
        if not exists(select 1 from t_pub_plan_rule where rule_no='MH')
        begin
           insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
              values('MH','B','混合M元N件商品','BRAND[AMT] >= T1','Send R1','1')
           insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
              values('MH','C','混合M元N件商品','CLS[AMT] >= T1','Send R1','1')
           insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
              values('MH','M','混合M元N件商品','CLS&BRAND[AMT] >= T1','Send R1','1')
        end

        if not exists(select 1 from t_pub_plan_rule where rule_no='DM')
        begin
            insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
               values('DM','B','任选折','BRAND1[QTY] >= T1','BRAND1[AMT] = R1 * BRAND1[AMT]','1')
            insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
               values('DM','C','任选折','CLS1[QTY] >= T1','CLS1[AMT]=R1 * CLS1[AMT]','1')
            insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
               values('DM','I','任选折','ITEM1[QTY] >= T1','ITEM1[AMT] = R1 * ITEM1 [AMT]','1')
        end

        if not exists(select 1 from t_pub_plan_rule where rule_no='DD' and range_flag = 'S')
        begin
            insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
                values('DD','S','直接折扣','','SUP1[AMT] = R1 * SUP1 [AMT]','0')    
        end
        if not exists(select 1 from t_pub_plan_rule where rule_no='FR' and range_flag = 'S')
        begin
            insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
                values('FR','S','买满N元减M元','SUP1[AMT] >= T1','Reduce R1','1')    
        end
       

        --促销操作日志表
        if not exists(select 1 from sysobjects where name='t_pub_prom_operator_log' and type='U')
          CREATE TABLE t_pub_prom_operator_log
         (
           flow_id numeric(20,0) identity,
           oper_date datetime not null,
           oper_id   varchar(6)  null,
           computer_name varchar(50) null,
           trans_no  varchar(20) null,
           memo      varchar(200) null,
           branch_no varchar(10) null
           primary key(flow_id)
         )
        --会员等级扩展为255
        if (select length from syscolumns where id= OBJECT_ID('t_pub_plan_master') and name = 'vip_type') < 255
        begin
	        alter table t_pub_plan_master alter column vip_type varchar(255) null
        end;
        if (select length from syscolumns where id= OBJECT_ID('t_pub_plan_flow') and name = 'vip_type') < 255
        begin
	        alter table t_pub_plan_flow alter column vip_type varchar(255) null
        end;
        if not exists (select * from syscolumns where id = object_id ('t_pub_plan_detail_b') and name = 'memo' )
        begin
            alter table t_pub_plan_detail_b add memo varchar(255) null;
        end;
        ";

        public static string upgradeSpecSQL = @"        
        if not exists(select 1 from t_pub_plan_rule where rule_no='PM')
        begin
            insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
                values('PM','I','DM促销单','LIMIT T1 & LIMIT T2','ITEM1[AMT] = R1','0')
        end";

        /// <summary>
        /// Adds FW rows for ranges A, B and C only, each with plu_flag '1', when no FW row exists.
        /// pr_pub_get_promote_new checks plu_flag by rule_no alone, so an FW plan passes whenever
        /// the lookup asks for '1'. Its rule_describe subquery matches both rule_no and range_flag,
        /// so it returns null for an FW plan with any other range.
        /// </summary>
        public static string upgradeSpecSQL_FW = @"
        if not exists(select 1 from t_pub_plan_rule where rule_no = 'FW')
        begin
	        insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
	        values('FW','A','买满N元随机立减/送券','ALL[AMT] >= T1','Send R1','1')
	        insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
	        values('FW','B','买满N元随机立减/送券','BRAND1[AMT] >= T1','Send R1','1')
	        insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
	        values('FW','C','买满N元随机立减/送券','CLS1[AMT] >= T1','Send R1','1')
        end";

        /// <summary>
        /// Adds FP rows for ranges B and C when no FP row exists, with quantity conditions and a
        /// Send result. The condition texts use BRAND[QTY] and CLS[QTY] with no index digit, as the
        /// mixed M rules do, not the BRAND1 and CLS1 form of the FQ rows.
        /// </summary>
        public static string upgradeSpecSQL_FP = @"
        if not exists(select 1 from t_pub_plan_rule where rule_no = 'FP')
        begin
	        insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
		        values('FP','B','买满多少个商品低价商品折扣','BRAND[QTY] >= T1','Send R1','1')
	        insert into t_pub_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag)
		        values('FP','C','买满多少个商品低价商品折扣','CLS[QTY] >= T1','Send R1','1')
        end";

        /// <summary>
        /// Creates pr_get_promote_rec without ROW_NUMBER, and its note marks it for SQL Server
        /// 2000. It returns at once when the plan is missing, when rule_no plus range_flag is not
        /// in 'PSI/PTI/PQI/DDI' ('PS' plus 'I' gives 'PSI'), or when vip_type is 'N'. Only
        /// purchases from 180 days ago at midnight onward count. Top-ten-per-card is emulated by
        /// exists(... having count(1) &lt; 10), which keeps a row while fewer than ten rows of that
        /// card rank strictly ahead. Rows tied on every key rank together, so a card can keep more
        /// than ten. The three result sets must keep their order.
        /// </summary>
        public static string CreatePromRecProcSql2000 = @"
--wangwu 20210512 210511-144311 SQL2000时执行
create proc pr_get_promote_rec(@plan_no varchar(20))
	with ENCRYPTION
	as
	begin
		declare @rule char(3),
				@cur_cardid varchar(20),
				@cur_items varchar(500),
				@cur_item_no varchar(500),
				@card_id varchar(20),
				@item_no varchar(30),
				@item_name varchar(50),
				@rec_flag char(1),
				@status char(10),
				@startFlowId numeric(16,0),
				@cnt int,
				@sale_price numeric(16,2),
				@spec_price numeric(16,2),
				@rate numeric(16,2),
				@amt numeric(16,2), 
				@begin_date varchar(10),
				@end_date varchar(10),
				@begin_time varchar(8),
				@end_time varchar(8),
				@b_time varchar(8),
				@e_time varchar(8),
				@is_time char(1),
				@from_date varchar(19),
				@strSpec varchar(100),
				@vip_type varchar(255),
				@vip_type1 char(1)
				
		if not exists(select 1 from t_pub_plan_master where plan_no = @plan_no)
			return
		
		select @rule = rule_no+range_flag,@begin_date = convert(varchar(10),begin_date,121),@end_date = convert(varchar(10),end_date,121),
		@b_time = time_begin,@e_time = time_end,@is_time = is_time,@vip_type = 	vip_type
		from t_pub_plan_master where plan_no = @plan_no
		if CHARINDEX(@rule,'PSI/PTI/PQI/DDI') = 0 return
		if @vip_type = 'N' return
		if @vip_type = '无' or @vip_type = 'Y' 
			set @vip_type1 = '1'
		else
			set @vip_type1 = '0'
			
		select @from_date = CONVERT(varchar(10),DATEADD(dd,-180,getdate()),121)+' 00:00:00' --半年内
		
		create table #temp_flow(flow_id numeric(10,0) identity,item_no varchar(20) null,rate numeric(18,2) null,sale_price numeric(18,2) null,price numeric(18,2) null,
		begin_time varchar(8) null,end_time varchar(8) null,amt numeric(16,2) null)
		insert into #temp_flow(item_no,rate,sale_price,price,begin_time,end_time,amt)
		select item_no,rate,sale_price,price,begin_time,end_time,amt 
		from t_pub_plan_flow where plan_no = @plan_no
		
		--推荐算法1：此会员历史购买过此商品
		create table #temp_his(flow_id numeric(10,0) identity,card_id varchar(20),
		item_no varchar(30) null,item_name varchar(50) null,times int null,qty numeric(16,4) null,last_time datetime null,rec_flag char(1) null)
		insert into #temp_his(card_id,item_no,item_name,times,qty,last_time,rec_flag) 
		select card_id,item_no,item_name,times,qty,last_time,'1' as rec_flag
		from (
				select a.card_id,a.item_no,c.item_name,a.times,a.qty,a.last_time ,(c.sale_price - c.price) as price
				from t_rm_vip_buy_his a,#temp_flow b,t_bd_item_info c 
				where a.item_no = b.item_no
				and a.item_no = c.item_no
				and a.last_time >= @from_date
				and exists(select 1 from t_rm_vip_info where card_id = a.card_id and ('1' = @vip_type1 or charindex(','+rtrim(ltrim(card_type))+',',','+@vip_type+',') > 0))
			) a 
		where exists (select count(1) 
			from (
				select a.card_id,a.item_no,c.item_name,a.times,a.qty,a.last_time,(c.sale_price - c.price) as price
				from t_rm_vip_buy_his a,#temp_flow b,t_bd_item_info c 
				where a.item_no = b.item_no
				and a.item_no = c.item_no
				and a.last_time >= @from_date
				and exists(select 1 from t_rm_vip_info where card_id = a.card_id and ('1' = @vip_type1 or charindex(','+rtrim(ltrim(card_type))+',',','+@vip_type+',') > 0))
			) b
			where b.card_id = a.card_id and (b.times > a.times or (b.times = a.times and b.price > a.price)) having Count(1) < 10) 
		order by card_id,times desc
		
		--推荐算法2：此会员历史购买过与此商品关联购买度高的商品
		create table #temp_rela(flow_id numeric(10,0) identity,card_id varchar(20),item_no varchar(30) null,
		rela_item_no varchar(30) null,rec_flag char(1) null,sim numeric(10,4) null)
		insert into #temp_rela(card_id,rela_item_no,rec_flag,sim)
		select card_id,rela_item_no,'2' as rec_flag,sim
		from (
				select a.*,b.card_id,(c.sale_price - c.price) as price
				from t_rm_like a,t_rm_vip_buy_his b,t_bd_item_info c 
				where tog_times > 1 --排除合买次数 <=1 次的商品
				and a.item_no = b.item_no
				and a.item_no = c.item_no
				and b.last_time >= @from_date
				and exists(select 1 from #temp_flow where item_no = a.rela_item_no)
				and exists(select 1 from t_rm_vip_info where card_id = b.card_id and ('1' = @vip_type1 or charindex(','+rtrim(ltrim(card_type))+',',','+@vip_type+',') > 0))
			) a 
		where exists (select count(1) 
			from (
				select a.*,b.card_id,(c.sale_price - c.price) as price
				from t_rm_like a,t_rm_vip_buy_his b,t_bd_item_info c 
				where tog_times > 1 --排除合买次数 <=1 次的商品
				and a.item_no = b.item_no
				and a.item_no = c.item_no
				and b.last_time >= @from_date
				and exists(select 1 from #temp_flow where item_no = a.rela_item_no)
				and exists(select 1 from t_rm_vip_info where card_id = b.card_id and ('1' = @vip_type1 or charindex(','+rtrim(ltrim(card_type))+',',','+@vip_type+',') > 0))
			) b
			where b.card_id = a.card_id and (b.sim > a.sim or (b.sim = a.sim and b.price > a.price)) having Count(1) < 10) 
		order by a.card_id
		
		--推荐算法3：此会员历史购买过与促销商品同一小类的商品
		create table #temp_clsitem(flow_id numeric(10,0) identity,card_id varchar(20),item_no varchar(30) null,rela_item_no varchar(30) null,
		rela_item_name varchar(50) null,sale_price numeric(16,4) null,rec_flag char(1) null)
		
		
		create table #temp(flow_id numeric(10,0) identity,card_id varchar(20),item_no varchar(30) not null,item_clsno varchar(20))
		insert into #temp(card_id,item_no,item_clsno )
		select a.card_id,a.item_no,b.item_clsno 
		from t_rm_vip_buy_his a,t_bd_item_info b,
		(select distinct i.item_clsno from #temp_flow f,t_bd_item_info i where f.item_no = i.item_no) c
		where not exists (select 1 from #temp_flow where item_no = a.item_no)
		and a.item_no = b.item_no
		and b.item_clsno = c.item_clsno
		and a.last_time >= @from_date
		and exists(select 1 from t_rm_vip_info where card_id = a.card_id and ('1' = @vip_type1 or charindex(','+rtrim(ltrim(card_type))+',',','+@vip_type+',') > 0))
		
		insert into #temp_clsitem(card_id,rela_item_no,rec_flag)
		select card_id,item_no,'3' as rec_flag
		from (
				select cls.card_id,cls.item_no,(i.sale_price - i.price) as price
				from (
					select distinct a.card_id,b.item_no
					from #temp a,
					(select f.item_no,i.item_clsno from #temp_flow f,t_bd_item_info i where f.item_no = i.item_no) b
					where a.item_clsno = b.item_clsno
				) cls,t_bd_item_info i
				where cls.item_no = i.item_no
			) a 
		where exists (select count(1) 
			from (
				select cls.card_id,cls.item_no,(i.sale_price - i.price) as price
				from (
					select distinct a.card_id,b.item_no
					from #temp a,
					(select f.item_no,i.item_clsno from #temp_flow f,t_bd_item_info i where f.item_no = i.item_no) b
					where a.item_clsno = b.item_clsno
				) cls,t_bd_item_info i
				where cls.item_no = i.item_no
			) b
			where b.card_id = a.card_id and b.price > a.price having Count(1) < 10) 
		order by a.card_id
		
		--注：保存关系时还是默认存10条；微信通推3条，前台扫码时可以推更多
		--汇总
		create table #temp_rec(flow_id numeric(10,0) identity,card_id varchar(20) null,item_no varchar(30) null,item_name varchar(50),rec_flag char(1) null)
		insert into #temp_rec(card_id,item_no,item_name,rec_flag)
		select a.card_id,a.item_no,i.item_name,a.rec_flag 
		from (
				select card_id,item_no,rec_flag,flow_id
				from 
				(
					select card_id,item_no,min(rec_flag) as rec_flag,min(flow_id) as flow_id from (
						select card_id,item_no,rec_flag,flow_id from #temp_his
						union all	
						select card_id,rela_item_no as item_no,rec_flag,flow_id from #temp_rela
						union all
						select card_id,rela_item_no as item_no,rec_flag,flow_id from #temp_clsitem
					) u group by card_id,item_no
				) t
			) a,t_bd_item_info i,#temp_flow f
		where exists (select count(1) 
			from (
				select card_id,item_no,rec_flag,flow_id
				from 
				(
					select card_id,item_no,min(rec_flag) as rec_flag,min(flow_id) as flow_id from (
						select card_id,item_no,rec_flag,flow_id from #temp_his
						union all	
						select card_id,rela_item_no as item_no,rec_flag,flow_id from #temp_rela
						union all
						select card_id,rela_item_no as item_no,rec_flag,flow_id from #temp_clsitem
					) u group by card_id,item_no
				) t
			) b
			where b.card_id = a.card_id and (b.rec_flag < a.rec_flag or (b.rec_flag = a.rec_flag and b.item_no < a.item_no)) having Count(1) < 10) 
			and a.item_no = i.item_no
			and a.item_no = f.item_no
		order by a.card_id,a.rec_flag,a.item_no
		
		--将商品拼接成一行
		create table #temp_out(card_id varchar(20) not null,rec_items varchar(500) null,rec_itemno varchar(500) null,status char(10) null)
		--if exists(select top 1 1 from #temp_rec)
		--begin
		--	set @cur_cardid = ''
		--	set @cur_items = ''
		--	set @cur_item_no = ''
		--	set @card_id = ''
		--	set @item_name = ''
		--	set @startFlowId=1 
		--	set @cnt = 0
		--	while (@startFlowId>0) 
		--	Begin 
		--		select @card_id = a.card_id,@item_no = a.item_no,@item_name = a.item_name,@sale_price = f.sale_price,@spec_price = f.price,
		--		@rate = f.rate,@begin_time = f.begin_time,@end_time = f.end_time,@amt = f.amt,@rec_flag = a.rec_flag 
		--		from #temp_rec a,#temp_flow f
		--		where a.flow_id = @startFlowId
		--		and a.item_no = f.item_no
		--		if @@rowcount > 0 
		--		begin
		--			set @cnt = @cnt + 1
		--			set @cur_cardid = @card_id				
		--			if @cnt <=3	--微信通默认推3条信息
		--			begin
		--				if @rule =  'DDI'
		--					set @strSpec = ' '+ convert(varchar(10),@rate*10)+'折'
		--				else if @rule =  'PQI'
		--					set @strSpec = ' 买满数量[' + convert(varchar(10),@amt) + ']特价:'+ convert(varchar(20),@spec_price)	
		--				else
		--					set @strSpec = ' 特价:'+ convert(varchar(20),@spec_price)
		--				set @cur_items = @cur_items + @item_name + @strSpec + '(原价:'+ convert(varchar(20),@sale_price) +')' +  ','
		--				if @rule ='PTI'
		--					set @cur_items = @cur_items +'时段:['+@begin_time + ' -- '+@end_time +']' +  ','
		--			end	
		--			set @cur_item_no = @cur_item_no + rtrim(@item_no) + '/' + @rec_flag + ',' --推送商品关系默认存10条
		--			if not exists(select 1 from #temp_rec where flow_id = (@startFlowId+1) and card_id = @cur_cardid)
		--			begin
		--				set @cur_items = @cur_items + '活动日期:['+@begin_date + ' -- ' + @end_date +']'					
		--				if @is_time = '1'
		--					set @cur_items = @cur_items +',时段:['+@b_time + ' -- '+@e_time +']'
		--					
		--				if exists(select top 1 1 from t_promote_rec_relate where card_id = @card_id and plan_no = @plan_no)
		--					set @status = '已推送'
		--				else
		--					set @status = '未推送'	
		--				insert into #temp_out(card_id,rec_items,rec_itemno,status) values(@cur_cardid,@cur_items,@cur_item_no,@status)
		--				set @cur_cardid =''
		--				set @cur_items =''
		--				set @cur_item_no = ''
		--				set @cnt = 0
		--			end
		--			set @startFlowId = @startFlowId + 1		
		--		end
		--		else
		--			break			
		--	End
		--end
		
        --性能优化：注释部分的逻辑改到促销类库中进行处理
		--注意：返回表的123顺序不要改变
		--返回推送商品信息 表1
		select a.flow_id,a.card_id,a.item_name,a.item_no,a.rec_flag,b.amt,b.begin_time,b.end_time,b.price,b.rate,b.sale_price
		from #temp_rec a,#temp_flow b where a.item_no = b.item_no
		--返回当前促销信息 表2
		select @plan_no as plan_no,@rule as rule_no,@begin_date as begin_date,@end_date as end_date,@is_time as is_time,@b_time as b_time,@e_time as e_time
		--返回会员基本信息 表3
		insert into #temp_out(card_id,status)
		select card_id,'未推送' as status from #temp_rec group by card_id
		update #temp_out set status =  '已推送' from #temp_out 
		where exists(select 1 from t_promote_rec_relate where card_id = #temp_out.card_id and plan_no = @plan_no)

		select a.card_id,b.card_type,d.type_name,isnull(b.branch_no,'') as branch_no,isnull(c.branch_name,'') branch_name,
		b.vip_name,b.vip_sex,b.mobile,b.openid,a.rec_items as item_name,a.rec_itemno as item_no,a.status 
		from #temp_out a,t_rm_vip_info b left join t_bd_branch_info c on b.branch_no = c.branch_no,t_rm_vip_type d
		where a.card_id = b.card_id	
		and b.card_type = d.type_id
		and (len(b.mobile) = 11 or len(b.openid) > 0)
		
		drop table #temp_rela
		drop table #temp_rec
		drop table #temp_his
		drop table #temp
		drop table #temp_out
		drop table #temp_flow 
	end;
";

        /// <summary>
        /// Creates the same pr_get_promote_rec using ROW_NUMBER, so each algorithm keeps exactly
        /// ten rows per card. History is ranked by times and then by sale_price minus price,
        /// related items by sim and then the same difference, and same-class items by that
        /// difference alone. The summary unions all three and keeps the lowest rec_flag per card
        /// and item. It then ranks by rec_flag alone and keeps ten, so order within one rec_flag is
        /// not fixed. When vip_type is neither '无' nor 'Y', ','+card_type+',' must occur in
        /// ','+vip_type+','; card A passes 'A,B'.
        /// </summary>
        public static string CreatePromRecProcSql = @"
--根据促销单获取推荐信息
    create proc pr_get_promote_rec(@plan_no varchar(20))
    with ENCRYPTION
    as
    begin
	    declare @rule char(3),
			    @cur_cardid varchar(20),
			    @cur_items varchar(500),
			    @cur_item_no varchar(500),
			    @card_id varchar(20),
			    @item_no varchar(30),
			    @item_name varchar(50),
			    @rec_flag char(1),
			    @status char(10),
			    @startFlowId numeric(16,0),
			    @cnt int,
			    @sale_price numeric(16,2),
			    @spec_price numeric(16,2),
			    @rate numeric(16,2),
			    @amt numeric(16,2), 
			    @begin_date varchar(10),
			    @end_date varchar(10),
			    @begin_time varchar(8),
			    @end_time varchar(8),
			    @b_time varchar(8),
			    @e_time varchar(8),
			    @is_time char(1),
			    @from_date varchar(19),
			    @strSpec varchar(100),
			    @vip_type varchar(255),
			    @vip_type1 char(1)
			
	    if not exists(select 1 from t_pub_plan_master where plan_no = @plan_no)
		    return
	
	    select @rule = rule_no+range_flag,@begin_date = convert(varchar(10),begin_date,121),@end_date = convert(varchar(10),end_date,121),
	    @b_time = time_begin,@e_time = time_end,@is_time = is_time,@vip_type = 	vip_type
	    from t_pub_plan_master where plan_no = @plan_no
	    if CHARINDEX(@rule,'PSI/PTI/PQI/DDI') = 0 return
	    if @vip_type = 'N' return
	    if @vip_type = '无' or @vip_type = 'Y' 
		    set @vip_type1 = '1'
	    else
		    set @vip_type1 = '0'
		
	    select @from_date = CONVERT(varchar(10),DATEADD(dd,-180,getdate()),121)+' 00:00:00' --半年内
	
	    create table #temp_flow(flow_id numeric(10,0) identity,item_no varchar(20) null,rate numeric(18,2) null,sale_price numeric(18,2) null,price numeric(18,2) null,
	    begin_time varchar(8) null,end_time varchar(8) null,amt numeric(16,2) null)
	    insert into #temp_flow(item_no,rate,sale_price,price,begin_time,end_time,amt)
	    select item_no,rate,sale_price,price,begin_time,end_time,amt 
	    from t_pub_plan_flow where plan_no = @plan_no
	
	    --推荐算法1：此会员历史购买过此商品
	    create table #temp_his(flow_id numeric(10,0) identity,card_id varchar(20),
	    item_no varchar(30) null,item_name varchar(50) null,times int null,qty numeric(16,4) null,last_time datetime null,rec_flag char(1) null)
	    insert into #temp_his(card_id,item_no,item_name,times,qty,last_time,rec_flag) 
	    select card_id,item_no,item_name,times,qty,last_time,'1' as rec_flag
	    from (
		    select row_number () over (partition by a.card_id order by a.times desc,c.sale_price - c.price desc) rn,
		    a.card_id,a.item_no,c.item_name,a.times,a.qty,a.last_time 
		    from t_rm_vip_buy_his a,#temp_flow b,t_bd_item_info c 
		    where a.item_no = b.item_no
		    and a.item_no = c.item_no
		    and a.last_time >= @from_date
		    and exists(select 1 from t_rm_vip_info where card_id = a.card_id and ('1' = @vip_type1 or charindex(','+rtrim(ltrim(card_type))+',',','+@vip_type+',') > 0))
	    ) w
	    where w.rn <=10
	    order by card_id,times desc
	
	    --推荐算法2：此会员历史购买过与此商品关联购买度高的商品
	    create table #temp_rela(flow_id numeric(10,0) identity,card_id varchar(20),item_no varchar(30) null,
	    rela_item_no varchar(30) null,rec_flag char(1) null,sim numeric(10,4) null)
	    insert into #temp_rela(card_id,rela_item_no,rec_flag,sim)
	    select card_id,rela_item_no,'2' as rec_flag,sim
	    from (
		    select row_number () over (partition by b.card_id order by a.sim desc,c.sale_price - c.price desc) rn,
		    a.*,b.card_id 
		    from t_rm_like a,t_rm_vip_buy_his b,t_bd_item_info c 
		    where tog_times > 1 --排除合买次数 <=1 次的商品
		    and a.item_no = b.item_no
		    and a.item_no = c.item_no
		    and b.last_time >= @from_date
		    and exists(select 1 from #temp_flow where item_no = a.rela_item_no)
		    and exists(select 1 from t_rm_vip_info where card_id = b.card_id and ('1' = @vip_type1 or charindex(','+rtrim(ltrim(card_type))+',',','+@vip_type+',') > 0))
	    ) w
	    where w.rn <=10
	    order by card_id
	
	    --推荐算法3：此会员历史购买过与促销商品同一小类的商品
	    create table #temp_clsitem(flow_id numeric(10,0) identity,card_id varchar(20),item_no varchar(30) null,rela_item_no varchar(30) null,
	    rela_item_name varchar(50) null,sale_price numeric(16,4) null,rec_flag char(1) null)
	
	
	    create table #temp(flow_id numeric(10,0) identity,card_id varchar(20),item_no varchar(30) not null,item_clsno varchar(20))
	    insert into #temp(card_id,item_no,item_clsno )
	    select a.card_id,a.item_no,b.item_clsno 
	    from t_rm_vip_buy_his a,t_bd_item_info b,
	    (select distinct i.item_clsno from #temp_flow f,t_bd_item_info i where f.item_no = i.item_no) c
	    where not exists (select 1 from #temp_flow where item_no = a.item_no)
	    and a.item_no = b.item_no
	    and b.item_clsno = c.item_clsno
	    and a.last_time >= @from_date
	    and exists(select 1 from t_rm_vip_info where card_id = a.card_id and ('1' = @vip_type1 or charindex(','+rtrim(ltrim(card_type))+',',','+@vip_type+',') > 0))
	
	    insert into #temp_clsitem(card_id,rela_item_no,rec_flag)
	    select card_id,item_no,'3' as rec_flag from
	    (
		    select row_number () over (partition by cls.card_id order by i.sale_price - i.price desc) rn,
		    cls.card_id,cls.item_no 
		    from (
			    select distinct a.card_id,b.item_no
			    from #temp a,
			    (select f.item_no,i.item_clsno from #temp_flow f,t_bd_item_info i where f.item_no = i.item_no) b
			    where a.item_clsno = b.item_clsno
		    ) cls,t_bd_item_info i
		    where cls.item_no = i.item_no
	    ) w
	    where w.rn <=10
	
	    --注：保存关系时还是默认存10条；微信通推3条，前台扫码时可以推更多
	    --汇总
	    create table #temp_rec(flow_id numeric(10,0) identity,card_id varchar(20) null,item_no varchar(30) null,item_name varchar(50),rec_flag char(1) null)
	    insert into #temp_rec(card_id,item_no,item_name,rec_flag)
	    select w.card_id,w.item_no,i.item_name,w.rec_flag  
	    from (
		    select row_number () over (partition by card_id order by rec_flag) rn,
		    card_id,item_no,rec_flag,flow_id
		    from 
		    (
			    select card_id,item_no,min(rec_flag) as rec_flag,min(flow_id) as flow_id from (
				    select card_id,item_no,rec_flag,flow_id from #temp_his
				    union all	
				    select card_id,rela_item_no as item_no,rec_flag,flow_id from #temp_rela
				    union all
				    select card_id,rela_item_no as item_no,rec_flag,flow_id from #temp_clsitem
			    ) u group by card_id,item_no
		    ) t
	    ) w,t_bd_item_info i,#temp_flow f
	    where w.rn <=10 
	    and w.item_no = i.item_no
	    and w.item_no = f.item_no
	    order by w.card_id,w.rec_flag,w.item_no
	
	    --将商品拼接成一行
	    create table #temp_out(card_id varchar(20) not null,rec_items varchar(500) null,rec_itemno varchar(500) null,status char(10) null)
	    --if exists(select top 1 1 from #temp_rec)
	    --begin
		--    set @cur_cardid = ''
		--    set @cur_items = ''
		--    set @cur_item_no = ''
		--    set @card_id = ''
		--    set @item_name = ''
		--    set @startFlowId=1 
		--    set @cnt = 0
		--    while (@startFlowId>0) 
		--    Begin 
		--	    select @card_id = a.card_id,@item_no = a.item_no,@item_name = a.item_name,@sale_price = f.sale_price,@spec_price = f.price,
		--	    @rate = f.rate,@begin_time = f.begin_time,@end_time = f.end_time,@amt = f.amt,@rec_flag = a.rec_flag 
		--	    from #temp_rec a,#temp_flow f
		--	    where a.flow_id = @startFlowId
		--	    and a.item_no = f.item_no
		--	    if @@rowcount > 0 
		--	    begin
		--		    set @cnt = @cnt + 1
		--		    set @cur_cardid = @card_id				
		--		    if @cnt <=3	--微信通默认推3条信息
		--		    begin
		--			    if @rule =  'DDI'
		--				    set @strSpec = ' '+ convert(varchar(10),@rate*10)+'折'
		--			    else if @rule =  'PQI'
		--				    set @strSpec = ' 买满数量[' + convert(varchar(10),@amt) + ']特价:'+ convert(varchar(20),@spec_price)	
		--			    else
		--				    set @strSpec = ' 特价:'+ convert(varchar(20),@spec_price)
		--			    set @cur_items = @cur_items + @item_name + @strSpec + '(原价:'+ convert(varchar(20),@sale_price) +')' +  ','
		--			    if @rule ='PTI'
		--				    set @cur_items = @cur_items +'时段:['+@begin_time + ' -- '+@end_time +']' +  ','
		--		    end	
		--		    set @cur_item_no = @cur_item_no + rtrim(@item_no) + '/' + @rec_flag + ',' --推送商品关系默认存10条
		--		    if not exists(select 1 from #temp_rec where flow_id = (@startFlowId+1) and card_id = @cur_cardid)
		--		    begin
		--			    set @cur_items = @cur_items + '活动日期:['+@begin_date + ' -- ' + @end_date +']'					
		--			    if @is_time = '1'
		--				    set @cur_items = @cur_items +',时段:['+@b_time + ' -- '+@e_time +']'
		--				
		--			    if exists(select top 1 1 from t_promote_rec_relate where card_id = @card_id and plan_no = @plan_no)
		--				    set @status = '已推送'
		--			    else
		--				    set @status = '未推送'	
		--			    insert into #temp_out(card_id,rec_items,rec_itemno,status) values(@cur_cardid,@cur_items,@cur_item_no,@status)
		--			    set @cur_cardid =''
		--			    set @cur_items =''
		--			    set @cur_item_no = ''
		--			    set @cnt = 0
		--		    end
		--		    set @startFlowId = @startFlowId + 1		
		--	    end
		--	    else
		--		    break			
		--    End
	    --end
	    
        --性能优化：注释部分的逻辑改到促销类库中进行处理
		--注意：返回表的123顺序不要改变
		--返回推送商品信息 表1
		select a.flow_id,a.card_id,a.item_name,a.item_no,a.rec_flag,b.amt,b.begin_time,b.end_time,b.price,b.rate,b.sale_price
		from #temp_rec a,#temp_flow b where a.item_no = b.item_no
		--返回当前促销信息 表2
		select @plan_no as plan_no,@rule as rule_no,@begin_date as begin_date,@end_date as end_date,@is_time as is_time,@b_time as b_time,@e_time as e_time
		--返回会员基本信息 表3
		insert into #temp_out(card_id,status)
		select card_id,'未推送' as status from #temp_rec group by card_id
		update #temp_out set status =  '已推送' from #temp_out 
		where exists(select 1 from t_promote_rec_relate where card_id = #temp_out.card_id and plan_no = @plan_no)

	    select a.card_id,b.card_type,d.type_name,isnull(b.branch_no,'') as branch_no,isnull(c.branch_name,'') branch_name,
	    b.vip_name,b.vip_sex,b.mobile,b.openid,a.rec_items as item_name,a.rec_itemno as item_no,a.status 
	    from #temp_out a,t_rm_vip_info b left join t_bd_branch_info c on b.branch_no = c.branch_no,t_rm_vip_type d
	    where a.card_id = b.card_id	
	    and b.card_type = d.type_id
	    and (len(b.mobile) = 11 or len(b.openid) > 0)
	
	    drop table #temp_rela
	    drop table #temp_rec
	    drop table #temp_his
	    drop table #temp
	    drop table #temp_out
	    drop table #temp_flow 
    end;";

        public static string CreatePromRecProcSql_11 = @"
--根据促销单获取推荐信息
    create proc pr_get_promote_rec_11(@plan_no varchar(20),@byVipType varchar(20) = '',@cardIdList varchar(6000) = '',@productId varchar(10) = '')
    with ENCRYPTION
    as
    begin
	    declare @rule char(3),
			    @cur_cardid varchar(20),
			    @cur_items varchar(500),
			    @cur_item_no varchar(500),
			    @card_id varchar(20),
			    @item_no varchar(30),
			    @item_name varchar(50),
			    @rec_flag char(1),
			    @status char(10),
			    @startFlowId numeric(16,0),
			    @cnt int,
			    @sale_price numeric(16,2),
			    @spec_price numeric(16,2),
			    @rate numeric(16,2),
			    @amt numeric(16,2), 
			    @begin_date varchar(10),
			    @end_date varchar(10),
			    @begin_time varchar(8),
			    @end_time varchar(8),
			    @b_time varchar(8),
			    @e_time varchar(8),
			    @is_time char(1),
			    @from_date varchar(19),
			    @strSpec varchar(100),
			    @vip_type varchar(255),
			    @vip_type1 char(1)
			
	    if not exists(select 1 from t_pub_plan_master where plan_no = @plan_no)
		    return
	    
	    select @rule = rule_no+range_flag,@begin_date = convert(varchar(10),begin_date,121),@end_date = convert(varchar(10),end_date,121),
	    @b_time = time_begin,@e_time = time_end,@is_time = is_time,@vip_type = 	vip_type
	    from t_pub_plan_master where plan_no = @plan_no
	    if CHARINDEX(@rule,'PSI/PTI/PQI/DDI') = 0 return
	    if @vip_type = 'N' return
	    if @vip_type = '无' or @vip_type = 'Y' 
		    set @vip_type1 = '1'
	    else
		    set @vip_type1 = '0'
		if @byVipType = ''
            set @byVipType = '%'
        
        --加载会员列表
        declare @flag char(1)
        declare @pointIndex int 
        declare @startIndex int 
        declare @tmpCardId varchar(20)
        declare @CardIdTableVar table(card_id varchar(20) primary key)
        if len(@cardIdList) > 0 
        begin
            set @startIndex=1 
            while (@startIndex>0) 
            Begin 
	            set @pointIndex=CharIndex('|',@cardIdList,@startIndex) 
	            if(@pointIndex>0)
	            begin
		            set @tmpCardId=SUBSTRING(@cardIdList,@startIndex,@pointIndex-@startIndex)                        
		            insert into @CardIdTableVar select @tmpCardId 
		            set @startIndex=@pointIndex+1
	            end
	            else
		            break
            End
            set @tmpCardId=SUBSTRING(@cardIdList,@startIndex,len(@cardIdList)-@startIndex+1)
            if len(@tmpCardId) > 0 and not exists(select 1 from @CardIdTableVar where card_id = @tmpCardId)
                insert into @CardIdTableVar select @tmpCardId
            set @flag = '1'
        end
        else
            set @flag = '0'

	    select @from_date = CONVERT(varchar(10),DATEADD(dd,-180,getdate()),121)+' 00:00:00' --半年内
	
	    create table #temp_flow(flow_id numeric(10,0) identity,item_no varchar(20) null,rate numeric(18,2) null,sale_price numeric(18,2) null,price numeric(18,2) null,
	    begin_time varchar(8) null,end_time varchar(8) null,amt numeric(16,2) null)
	    insert into #temp_flow(item_no,rate,sale_price,price,begin_time,end_time,amt)
	    select item_no,rate,sale_price,price,begin_time,end_time,amt 
	    from t_pub_plan_flow where plan_no = @plan_no
	
	    --推荐算法1：此会员历史购买过此商品
	    create table #temp_his(flow_id numeric(10,0) identity,card_id varchar(20),
	    item_no varchar(30) null,item_name varchar(50) null,times int null,qty numeric(16,4) null,last_time datetime null,rec_flag char(1) null)
	    insert into #temp_his(card_id,item_no,item_name,times,qty,last_time,rec_flag) 
	    select card_id,item_no,item_name,times,qty,last_time,'1' as rec_flag
	    from (
		    select row_number () over (partition by a.card_id order by a.times desc,c.sale_price - c.price desc) rn,
		    a.card_id,a.item_no,c.item_name,a.times,a.qty,a.last_time 
		    from t_rm_vip_buy_his a,#temp_flow b,t_bd_item_info c 
		    where a.item_no = b.item_no
		    and a.item_no = c.item_no
		    and a.last_time >= @from_date
		    and exists(select 1 from t_cloundvip_info where card_id = a.card_id and card_type like @byVipType and ('1' = @vip_type1 or charindex(','+rtrim(ltrim(card_type))+',',','+@vip_type+',') > 0))
            and (@flag = '0' or (@flag = '1' and exists(select 1 from @CardIdTableVar where card_id = a.card_id)))
	    ) w
	    where w.rn <=10
	    order by card_id,times desc
	
	    --推荐算法2：此会员历史购买过与此商品关联购买度高的商品
	    create table #temp_rela(flow_id numeric(10,0) identity,card_id varchar(20),item_no varchar(30) null,
	    rela_item_no varchar(30) null,rec_flag char(1) null,sim numeric(10,4) null)
	    insert into #temp_rela(card_id,rela_item_no,rec_flag,sim)
	    select card_id,rela_item_no,'2' as rec_flag,sim
	    from (
		    select row_number () over (partition by b.card_id order by a.sim desc,c.sale_price - c.price desc) rn,
		    a.*,b.card_id 
		    from t_rm_like a,t_rm_vip_buy_his b,t_bd_item_info c 
		    where tog_times > 1 --排除合买次数 <=1 次的商品
		    and a.item_no = b.item_no
		    and a.item_no = c.item_no
		    and b.last_time >= @from_date
		    and exists(select 1 from #temp_flow where item_no = a.rela_item_no)
		    and exists(select 1 from t_cloundvip_info where card_id = b.card_id and card_type like @byVipType and ('1' = @vip_type1 or charindex(','+rtrim(ltrim(card_type))+',',','+@vip_type+',') > 0))
            and (@flag = '0' or (@flag = '1' and exists(select 1 from @CardIdTableVar where card_id = b.card_id)))
	    ) w
	    where w.rn <=10
	    order by card_id
	
	    --推荐算法3：此会员历史购买过与促销商品同一小类的商品
	    create table #temp_clsitem(flow_id numeric(10,0) identity,card_id varchar(20),item_no varchar(30) null,rela_item_no varchar(30) null,
	    rela_item_name varchar(50) null,sale_price numeric(16,4) null,rec_flag char(1) null)
	
	
	    create table #temp(flow_id numeric(10,0) identity,card_id varchar(20),item_no varchar(30) not null,item_clsno varchar(20))
	    insert into #temp(card_id,item_no,item_clsno )
	    select a.card_id,a.item_no,b.item_clsno 
	    from t_rm_vip_buy_his a,t_bd_item_info b,
	    (select distinct i.item_clsno from #temp_flow f,t_bd_item_info i where f.item_no = i.item_no) c
	    where not exists (select 1 from #temp_flow where item_no = a.item_no)
	    and a.item_no = b.item_no
	    and b.item_clsno = c.item_clsno
	    and a.last_time >= @from_date
	    and exists(select 1 from t_cloundvip_info where card_id = a.card_id and card_type like @byVipType and ('1' = @vip_type1 or charindex(','+rtrim(ltrim(card_type))+',',','+@vip_type+',') > 0))
	    and (@flag = '0' or (@flag = '1' and exists(select 1 from @CardIdTableVar where card_id = a.card_id)))

	    insert into #temp_clsitem(card_id,rela_item_no,rec_flag)
	    select card_id,item_no,'3' as rec_flag from
	    (
		    select row_number () over (partition by cls.card_id order by i.sale_price - i.price desc) rn,
		    cls.card_id,cls.item_no 
		    from (
			    select distinct a.card_id,b.item_no
			    from #temp a,
			    (select f.item_no,i.item_clsno from #temp_flow f,t_bd_item_info i where f.item_no = i.item_no) b
			    where a.item_clsno = b.item_clsno
		    ) cls,t_bd_item_info i
		    where cls.item_no = i.item_no
	    ) w
	    where w.rn <=10
	
	    --注：保存关系时还是默认存10条；微信通推3条，前台扫码时可以推更多
	    --汇总
	    create table #temp_rec(flow_id numeric(10,0) identity,card_id varchar(20) null,item_no varchar(30) null,item_name varchar(50),rec_flag char(1) null)
	    insert into #temp_rec(card_id,item_no,item_name,rec_flag)
	    select w.card_id,w.item_no,i.item_name,w.rec_flag  
	    from (
		    select row_number () over (partition by card_id order by rec_flag) rn,
		    card_id,item_no,rec_flag,flow_id
		    from 
		    (
			    select card_id,item_no,min(rec_flag) as rec_flag,min(flow_id) as flow_id from (
				    select card_id,item_no,rec_flag,flow_id from #temp_his
				    union all	
				    select card_id,rela_item_no as item_no,rec_flag,flow_id from #temp_rela
				    union all
				    select card_id,rela_item_no as item_no,rec_flag,flow_id from #temp_clsitem
			    ) u group by card_id,item_no
		    ) t
	    ) w,t_bd_item_info i,#temp_flow f
	    where w.rn <=10 
	    and w.item_no = i.item_no
	    and w.item_no = f.item_no
	    order by w.card_id,w.rec_flag,w.item_no
	
	    --将商品拼接成一行
	    create table #temp_out(card_id varchar(20) not null,rec_items varchar(500) null,rec_itemno varchar(500) null,status char(10) null)
	    --if exists(select top 1 1 from #temp_rec)
	    --begin
		--    set @cur_cardid = ''
		--    set @cur_items = ''
		--    set @cur_item_no = ''
		--    set @card_id = ''
		--    set @item_name = ''
		--    set @startFlowId=1 
		--    set @cnt = 0
		--    while (@startFlowId>0) 
		--    Begin 
		--	    select @card_id = a.card_id,@item_no = a.item_no,@item_name = a.item_name,@sale_price = f.sale_price,@spec_price = f.price,
		--	    @rate = f.rate,@begin_time = f.begin_time,@end_time = f.end_time,@amt = f.amt,@rec_flag = a.rec_flag 
		--	    from #temp_rec a,#temp_flow f
		--	    where a.flow_id = @startFlowId
		--	    and a.item_no = f.item_no
		--	    if @@rowcount > 0 
		--	    begin
		--		    set @cnt = @cnt + 1
		--		    set @cur_cardid = @card_id				
		--		    if @cnt <=3	--微信通默认推3条信息
		--		    begin
		--			    if @rule =  'DDI'
		--				    set @strSpec = ' '+ convert(varchar(10),@rate*10)+'折'
		--			    else if @rule =  'PQI'
		--				    set @strSpec = ' 买满数量[' + convert(varchar(10),@amt) + ']特价:'+ convert(varchar(20),@spec_price)	
		--			    else
		--				    set @strSpec = ' 特价:'+ convert(varchar(20),@spec_price)
		--			    set @cur_items = @cur_items + @item_name + @strSpec + '(原价:'+ convert(varchar(20),@sale_price) +')' +  ','
		--			    if @rule ='PTI'
		--				    set @cur_items = @cur_items +'时段:['+@begin_time + ' -- '+@end_time +']' +  ','
		--		    end	
		--		    set @cur_item_no = @cur_item_no + rtrim(@item_no) + '/' + @rec_flag + ',' --推送商品关系默认存10条
		--		    if not exists(select 1 from #temp_rec where flow_id = (@startFlowId+1) and card_id = @cur_cardid)
		--		    begin
		--			    set @cur_items = @cur_items + '活动日期:['+@begin_date + ' -- ' + @end_date +']'					
		--			    if @is_time = '1'
		--				    set @cur_items = @cur_items +',时段:['+@b_time + ' -- '+@e_time +']'
		--				
		--			    if exists(select top 1 1 from t_promote_rec_relate where card_id = @card_id and plan_no = @plan_no)
		--				    set @status = '已推送'
		--			    else
		--				    set @status = '未推送'	
		--			    insert into #temp_out(card_id,rec_items,rec_itemno,status) values(@cur_cardid,@cur_items,@cur_item_no,@status)
		--			    set @cur_cardid =''
		--			    set @cur_items =''
		--			    set @cur_item_no = ''
		--			    set @cnt = 0
		--		    end
		--		    set @startFlowId = @startFlowId + 1		
		--	    end
		--	    else
		--		    break			
		--    End
	    --end
	    
        --性能优化：注释部分的逻辑改到促销类库中进行处理
		--注意：返回表的123顺序不要改变
		--返回推送商品信息 表1
		select a.flow_id,a.card_id,a.item_name,a.item_no,a.rec_flag,b.amt,b.begin_time,b.end_time,b.price,b.rate,b.sale_price
		from #temp_rec a,#temp_flow b where a.item_no = b.item_no
		--返回当前促销信息 表2
		select @plan_no as plan_no,@rule as rule_no,@begin_date as begin_date,@end_date as end_date,@is_time as is_time,@b_time as b_time,@e_time as e_time
		--返回会员基本信息 表3
		insert into #temp_out(card_id,status)
		select card_id,'未推送' as status from #temp_rec group by card_id
		update #temp_out set status =  '已推送' from #temp_out 
		where exists(select 1 from t_promote_rec_relate where card_id = #temp_out.card_id and plan_no = @plan_no)
        
        select a.card_id,isnull(e.card_type,'') as card_type,isnull(d.type_name,'') as type_name,e.branch_no,f.branch_name,
	    e.vip_name,'' as vip_sex,e.mobile,'' as openid,a.rec_items as item_name,a.rec_itemno as item_no,a.status 
	    from #temp_out a
        left join t_cloundvip_info e on a.card_id = e.card_id
        left join t_rm_vip_type d on d.type_id = e.card_type 
		left join t_bd_branch_info f on f.branch_no = e.branch_no
	    drop table #temp_rela
	    drop table #temp_rec
	    drop table #temp_his
	    drop table #temp
	    drop table #temp_out
	    drop table #temp_flow 
    end;";

        /// <summary>
        /// Creates pr_get_promote_rec_11 with the same parameters as the full version, and its note
        /// marks it as the SQL Server 2000 form. It returns with no result set when the plan is
        /// missing. Otherwise it selects twelve constant columns from the freshly created, empty
        /// #temp_out. That gives one result set with the member column names and zero rows, not the
        /// three sets of the full version.
        /// </summary>
        public static string CreatePromRecProcSql_11_2000 = @"
    --根据促销单获取推荐信息
    create proc pr_get_promote_rec_11(@plan_no varchar(20),@byVipType varchar(20) = '',@cardIdList varchar(6000) = '',@productId varchar(10) = '')
    with ENCRYPTION
    as
    begin
		--商云11-SQL2000下不支持此功能，这里不返回数据
	    if not exists(select 1 from t_pub_plan_master where plan_no = @plan_no)
		    return
  
	    create table #temp_out(card_id varchar(20) not null,rec_items varchar(500) null,rec_itemno varchar(500) null,status char(10) null)
	    
        select '' as card_id,'' as card_type,'' as type_name,'' as branch_no,'' branch_name,
	    '' as vip_name,'' as vip_sex,'' as mobile,'' as openid,'' as item_name,'' as item_no,'' as status 
	    from #temp_out a
        
	    drop table #temp_out
    end;";

        public static string CreateProcUpdateVardescription = @"
        create procedure pr_pub_update_sys_vardescription
            @type_no varchar(2),
            @parentname varchar(255)
            with encryption
        as
            begin
		        update  t_sys_vardescription
					        set     description = '启用后促销查询报表，将与分页方式进行显示以提升查询性能'
					        where   type_no = @type_no
							        and parentname = @parentname
							        and objectname = 'groupBoxEx1>chk_prom_page_query'
							
		        update  t_sys_vardescription
					        set     description = '启用后总部录入促销方案时促销门店将默认为总部'
					        where   type_no = @type_no
							        and parentname = @parentname
							        and objectname = 'groupBoxEx1>chk_default_headquarters'
							
		        update  t_sys_vardescription
					        set     description = '启用后前台优惠过的商品参与按结算键时执行的买满促销计算'
					        where   type_no = @type_no
							        and parentname = @parentname
							        and objectname = 'groupBoxEx2>chk_pos_cx_ma_sepcitem'

		        update  t_sys_vardescription
					        set     description = '此选项在未启用“前台优惠过的商品参与买满促销”选项时才可设置，启用后，前台销售的会员价、会员折扣的商品将参与买满促销计算'
					        where   type_no = @type_no
							        and parentname = @parentname
							        and objectname = 'groupBoxEx2>chk_pos_cx_ma_sepcitemex'
							
		        update  t_sys_vardescription
					        set     description = '[买满N元送购物券、买满N个商品加M元送赠品/礼券方案(包含混合模式)]后台做了2个或多个相同促销范围的促销方案，启用此选项后，前台销售时，促销方案只可选择一个，否则可以多选'
					        where   type_no = @type_no
							        and parentname = @parentname
							        and objectname = 'groupBoxEx2>chkPlanSendItem'						

		        update  t_sys_vardescription
					        set     description = '启用后前台销售界面录入商品时将根据当前商品提示促销信息'
					        where   type_no = @type_no
							        and parentname = @parentname
							        and objectname = 'groupBoxEx2>chkSpHint'	

		        update  t_sys_vardescription
					        set     description = '前台联网登录，此参数启用后，促销方案下载本地时将自动删除掉已过期的数据，当前台使用SCS模式或使用断网销售时可提升促销计算速度'
					        where   type_no = @type_no
							        and parentname = @parentname
							        and objectname = 'groupBoxEx2>chkLocalDelExpire'
							
		        update  t_sys_vardescription
					        set     description = '启用后前台小票打印时将不打印促销AI推送信息'
					        where   type_no = @type_no
							        and parentname = @parentname
							        and objectname = 'groupBoxEx2>chkNoAIQrcode'	

		        update  t_sys_vardescription
					        set     description = '启用后前台保留最近X天促销日志'
					        where   type_no = @type_no
							        and parentname = @parentname
							        and objectname = 'groupBoxEx2>chkLogDays'	

		        update  t_sys_vardescription
					        set     description = '如果当前商品即做了特价，又满足直接折扣促销，此参数启用后，商品仅计算特价，不计算直接折扣'
					        where   type_no = @type_no
							        and parentname = @parentname
							        and objectname = 'groupBoxEx2>chk_pos_ps_nopu'

                update  t_sys_vardescription
					        set     description = '启用后前台促销计算时小数位数的处理将按照4位小数进行四舍五入，否则按2位小数进行四舍五入'
					        where   type_no = @type_no
							        and parentname = @parentname
							        and objectname = 'groupBoxEx2>chkPromCaculate4Decimal'
					
	        end";
        /// <summary>
        /// Creates fn_getplanbranch, which concatenates the names of a plan's branches, each
        /// preceded by '|'. Branches named X and Y give '|X|Y', and a plan with no branch rows
        /// gives ''. The inner join leaves out branch codes that have no t_bd_branch_info row. With
        /// no ORDER BY, the order of the names is not fixed.
        /// </summary>
        public static string CreateFnplanbranch = @"
create function fn_getplanbranch(@plan_no varchar(50))
returns varchar(1000)
as
begin
	declare @code varchar(1000)
	set @code = ''
	
	select @code = @code + '|' + a.branch_name 
	from t_bd_branch_info a with(nolock),t_pub_plan_branch b with(nolock) where a.branch_no = b.branch_no and b.plan_no = @plan_no

	return @code
end";

        /// <summary>
        /// Adds five columns to t_pub_plan_master, each only if absent, so a partly applied run
        /// completes on retry. The columns are nullable and added without WITH VALUES, so rows that
        /// already exist get NULL rather than '0'. The '0' default fills is_vip_day, is_spec_day,
        /// spec_day_type and spec_valid_type only for later inserts that omit them. vip_day_list
        /// has no default.
        /// </summary>
        public static string AlterDbSql = @"
                if not exists (select * from syscolumns where id = object_id ('t_pub_plan_master') and name = 'is_vip_day' )
                begin
                   alter table t_pub_plan_master add is_vip_day char(1) null DEFAULT '0'
                end;
                if not exists (select * from syscolumns where id = object_id ('t_pub_plan_master') and name = 'vip_day_list' )
                begin
                   alter table t_pub_plan_master add vip_day_list varchar(100) NULL
                end;
                if not exists (select * from syscolumns where id = object_id ('t_pub_plan_master') and name = 'is_spec_day' )
                begin
                   alter table t_pub_plan_master add is_spec_day char(1) null DEFAULT '0'
                end;
                if not exists (select * from syscolumns where id = object_id ('t_pub_plan_master') and name = 'spec_day_type' )
                begin
                    alter table t_pub_plan_master add spec_day_type char(1) null DEFAULT '0' 
                end;
                if not exists (select * from syscolumns where id = object_id ('t_pub_plan_master') and name = 'spec_valid_type' )
                begin
                    alter table t_pub_plan_master add spec_valid_type char(1) null DEFAULT '0' 
                end;
        ";

        /// <summary>
        /// Adds four columns to t_pub_plan_sendext under the same per-column guard. is_Specsav
        /// defaults to '0', pay_rate defaults to 100, and the other two have no default; as with
        /// AlterDbSql, existing rows get NULL. It also widens t_pub_plan_detail.rule_val to
        /// varchar(500) when syscolumns reports a shorter length, which matches the width
        /// CreateDbSql gives new databases.
        /// </summary>
        public static string AlterDbSqlSpec = @"
                if not exists (select * from syscolumns where id = object_id ('t_pub_plan_sendext') and name = 'is_Specsav' )
                begin
                   alter table t_pub_plan_sendext add is_Specsav char(1) null DEFAULT '0'
                end;
                if not exists (select * from syscolumns where id = object_id ('t_pub_plan_sendext') and name = 'send_Specsav' )
                begin
                   alter table t_pub_plan_sendext add send_Specsav varchar(100) NULL
                end;
                if not exists (select * from syscolumns where id = object_id ('t_pub_plan_sendext') and name = 'check_cls' )
                begin
                   alter table t_pub_plan_sendext add check_cls varchar(255) null
                end;
                if not exists (select * from syscolumns where id = object_id ('t_pub_plan_sendext') and name = 'pay_rate' )
                begin
                    alter table t_pub_plan_sendext add pay_rate numeric(16,4) null DEFAULT 100 
                end;
                if (select length from syscolumns where id = object_id('t_pub_plan_detail') and name = 'rule_val') < 500
                begin
	                alter table t_pub_plan_detail alter column rule_val varchar(500) null
                end
        ";
    }
}
