/*
 * Builds the SQL Server script text for a product recommendation feature: a fixed table-creation
 * script, plus five stored-procedure definitions that InitProcList puts into procDic under the
 * procedure's name. InitProcList first asks the server for its version. It then splices fragments
 * chosen by that version and by the caller's product id into each procedure body, so one key can
 * hold different text for different servers and products. Two of the procedures fold new sales
 * rows into co-purchase and member-history tables, recording how far they got in t_sys_system. The
 * other three read those tables and return paged recommendation lists with current promotion
 * prices. procDic is shared static state that each InitProcList call clears and refills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Management;

namespace PubConsole.Reco
{
    /// <summary>
    /// 商品关联推荐数据初始化类
    /// CreateTime:2017-11-28
    /// </summary>
    static class InitSQL_Reco
    {
        /// <summary>
        /// Formatted once, when the class's static fields are first initialized, so it holds that
        /// moment rather than the time it is read.
        /// </summary>
        public static string builDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        /// <summary>
        /// 需要重新构建
        /// </summary>
        public static bool NeedReExec = true;
        /// <summary>
        /// 创建表
        /// </summary>
        public static string CreateTbSql = @"
--创建物品购买次数表
if not exists(select 1 from sysobjects where name ='t_rm_item_sale_times' and type='U')
   create table t_rm_item_sale_times
   (
      item_no varchar(30) not null,
      item_times  int null,--主货号总购买的次数
      primary key(item_no)
   )
--创建物品关联购买表
if not exists(select 1 from sysobjects where name ='t_rm_like' and type='U')
   create table t_rm_like
   (
      item_no varchar(30) not null, --主货号
      rela_item_no varchar(30) not null,--关联购买货号
      tog_times int null, --起购买的次数 
      sim decimal(10,4) null --相似度
      primary key(item_no,rela_item_no)
   )
--创建不需被推荐的商品表
if not exists(select 1 from sysobjects where name ='t_rm_like_ext' and type='U')
   create table t_rm_like_ext
   (
      item_no varchar(30) not null,
	  memo    varchar(50) null,
	  primary key(item_no)
    )
--建立店家推荐的商品表
if not exists(select 1 from sysobjects where name ='t_rm_item_hot' and type='U')
   create table t_rm_item_hot
   (
      item_no varchar(30) not null,
	  memo    varchar(50) null,
	  order_no int null --商品顺序
	  primary key(item_no)
    )
--创建会员购买历史表
if not exists(select 1 from sysobjects where name ='t_rm_vip_buy_his' and type='U')
   create table t_rm_vip_buy_his
   (
      card_id varchar(30) not null, --主货号
      item_no varchar(30) not null,--关联购买货号
      times int null, --商品购买的次数 
      qty numeric(16,4)   null,--累计购买数量
      last_time datetime null, --最后一次购买日期
      primary key(card_id,item_no)
   );
";

        /// <summary>
        /// 存储过程字字典
        /// </summary>
        public static Dictionary<string, string> procDic = new Dictionary<string, string>();
        /// <summary>
        /// Fills procDic with the five procedure scripts for one server and one product. helper
        /// runs a single scalar query. product_id picks table layouts and promotion sources by
        /// substring search in slash-joined lists: "sxposflag10" is found in
        /// "hbposepro/sxposflag10" at index 10, and a fragment such as "posflag" would match as
        /// well. This method only builds the script text and never runs it.
        /// </summary>
        public static void InitProcList(string product_id, DBHelper helper)
        {
            // Clearing first lets a second call succeed, because Dictionary.Add throws on a key
            // that is already present.
            procDic.Clear();
            // @@version returns the server's version banner, and only its text is inspected below.
            object v = helper.GetSingle("select @@version");
            string ver = "";
            string SpSpecPromSupp = "0";
            // A null or DBNull reply becomes "0". That text holds no version marker, so it takes
            // the ROW_NUMBER path below.
            if (object.Equals(v, null) || object.Equals(v, DBNull.Value))
            {
                ver = "0";
            }
            else
            {
                ver = v.ToString();
            }
            // A banner containing "- 8.00." marks SQL Server 2000, which has no ROW_NUMBER() OVER.
            // With SpSpecPromSupp "0", the read procedures number rows through an IDENTITY column
            // filled by an ordered insert. With "1" they use ROW_NUMBER().
            if (ver.IndexOf("- 8.00.") != -1)
            {
                SpSpecPromSupp = "0";
            }
            else
            {
                SpSpecPromSupp = "1";
            }
            //--------------------------
            //--商品计算推荐相似度过程
            //--------------------------
            string mSql = @"
--商品相似度计算存储过程（根据物品协同过滤算法计算（采用余弦相似度计算公式）,客户端可每日调用计算一次）
create proc pr_gen_item_like
WITH ENCRYPTION
as 
begin
   declare @com_no numeric(18,0),
           @max_com_no numeric(18,0),
           @temp_no varchar(20),
		   @b_com numeric(18,0),
		   @e_com numeric(18,0)
   --取上次计算的最大COM_NO
   select @temp_no = rtrim(sys_var_value) from t_sys_system with(nolock) where sys_var_id='recoitem_com_no'
   if len(@temp_no) > 0 and isnumeric(@temp_no) = 1
      select @com_no = CONVERT(numeric(18,0),@temp_no) + 1
   else
      select @com_no = 1 ";
            // The script so far reads the last processed com_no from t_sys_system
            // (recoitem_com_no) and starts one past it, or at 1 when the value is blank or not
            // numeric. These products keep sale lines in t_rm_possale and the others in
            // t_rm_saleflow. The largest com_no there is the end of this run: a stored 500 with
            // new rows up to 820 processes 501 to 820.
            if ("hbposepro/sxposflag10".IndexOf(product_id) >= 0)
            {
                mSql += @"
                   select @max_com_no = max(com_no) from t_rm_possale with(nolock) where com_no >=@com_no ";
            }
            else
            {
                mSql += @"
                   select @max_com_no = max(com_no) from t_rm_saleflow with(nolock) where com_no >=@com_no ";
            }
            // When there are no new rows, @max_com_no is null and the procedure returns before
            // changing anything. @e_com is set to @max_com_no, so a single pass covers the whole
            // range. #temp_flow keeps one row per distinct item and sale flow, so an item sold
            // twice on one ticket counts once.
            mSql += @"
   if @max_com_no is null or @max_com_no = 0
      return
   
   if exists(select 1 from sysobjects where name ='#temp_flow' and type='U')
      drop table #temp_flow
	create table #temp_flow(item_no varchar(30) not null,flow_no varchar(30) not null,primary key(item_no,flow_no))
   if exists(select 1 from sysobjects where name ='#temp_i_count' and type='U')
      drop table #temp_i_count
   create table #temp_i_count(item_no varchar(30) not null,i_count int null,primary key(item_no))

    if exists(select 1 from sysobjects where name ='#t_rm_like_temp' and type='U')
	  drop table #t_rm_like_temp
    create table #t_rm_like_temp
    (
       item_no varchar(30) not null, --主货号
       rela_item_no varchar(30) not null,--关联购买货号
       tog_times int null, --起购买的次数 
       sim decimal(10,4) null --相似度，根据物品协同过滤选法计算（采用余弦相似度计算公式）
       primary key(item_no,rela_item_no)
    )
	select @b_com = @com_no
	SET XACT_ABORT ON --以下语句有出错时，事务全部回滚
    --while @b_com <= @max_com_no
    --begin
       --为减少占用服务器缓存，每批处理200万行，跨批处理的临界单，可能存在计算错误，但此错误可忽略不计
       --使用循环在SQL2000中会发生无法响应的情况
       select @e_com = @max_com_no

       --if @e_com > @max_com_no
	      --select @e_com = @max_com_no

	   truncate table #temp_flow
	   truncate table #temp_i_count
	   truncate table #t_rm_like_temp
	   truncate table #t_rm_like_temp ";
            // Same product split as for the upper bound. The table that feeds #temp_flow has to be
            // the one @max_com_no was read from, or the stored com_no would move past rows that
            // were never read.
            if ("hbposepro/sxposflag10".IndexOf(product_id) >= 0)
            {
                // For these products the flow number lives on t_rm_posflow, joined to the sale
                // lines by pos_no. The range bounds reach the dynamic statement as sp_executesql
                // parameters.
                mSql += @" 
               exec sp_executesql N' insert into #temp_flow(item_no,flow_no)
               select distinct d.item_no,m.flow_no from t_rm_possale d with(nolock),t_rm_posflow m with(nolock)
	            where d.pos_no = m.pos_no and d.com_no >=@com_no1 and d.com_no <=@max_com_no1',
               N'@com_no1 numeric(18,0),@max_com_no1 numeric(18,0)',@com_no1=@b_com,@max_com_no1=@e_com ";
            }
            else
            {
                // Other products carry flow_no on t_rm_saleflow itself, so the distinct item and
                // flow pairs are read straight from it.
                mSql += @" 
               insert into #temp_flow(item_no,flow_no)
                select distinct item_no,flow_no from t_rm_saleflow  with(nolock) where com_no >= @b_com and com_no <= @e_com ";
            }
            // #temp_i_count holds, per item, how many distinct flows it appeared in during this
            // run. The self-join on flow_no with differing items gives every ordered pair, so a
            // pair is stored both as (A,B) and as (B,A). Items missing from t_bd_item_info drop
            // out in the join. Sale counts are added before t_rm_like is touched, so the
            // similarity reads totals that already include this run. Similarity = together count /
            // sqrt(countA * countB), rounded to 4 places, or 0 when either count is missing or
            // zero. Example: A in 4 flows, B in 9, together in 3 gives 3 / sqrt(36) = 0.5.
            mSql += @"
       insert into #temp_i_count(item_no,i_count)
       select item_no, COUNT(distinct flow_no) 
	   from #temp_flow group by item_no
       
	   --更新商品购买次数
       insert into #t_rm_like_temp(item_no,rela_item_no,tog_times) 
       select b.item_no, c.item_no,tog_times = COUNT(distinct c.flow_no)
       from #temp_flow c,
	    #temp_flow b,
	    t_bd_item_info e with(nolock),t_bd_item_info f with(nolock)
       where c.flow_no = b.flow_no and b.item_no <> c.item_no 
        and  b.item_no = e.item_no 
	    and c.item_no = f.item_no --and left(e.item_clsno,4) <> left(f.item_clsno,4)
        group by b.item_no, c.item_no
        order by tog_times,b.item_no, c.item_no

        begin tran --开始事务
		--更新商品购买次数
		update t_rm_item_sale_times set item_times = isnull(item_times,0) + a.i_count
		from #temp_i_count a
		where t_rm_item_sale_times.item_no = a.item_no
		 if @@ERROR <> 0
		    goto error
		insert into t_rm_item_sale_times(item_no,item_times)
		select a.item_no,a.i_count from #temp_i_count a
		where not exists(select 1 from t_rm_item_sale_times with(nolock) where t_rm_item_sale_times.item_no=a.item_no)
		if @@ERROR <> 0
		   goto error
		--更新商品合买次数
        update t_rm_like set tog_times = t_rm_like.tog_times + a.tog_times,
	        sim = 
			(case when isnull(b.item_times,0)= 0 or isnull(c.item_times,0)= 0  then 0 else
			round((t_rm_like.tog_times + a.tog_times) / sqrt((convert(bigint,b.item_times) * convert(bigint,c.item_times))),4) end)
	       from  #t_rm_like_temp a,t_rm_item_sale_times b with(nolock),t_rm_item_sale_times c with(nolock)
		   where t_rm_like.item_no = a.item_no and t_rm_like.rela_item_no = a.rela_item_no and
		   t_rm_like.item_no = b.item_no and t_rm_like.rela_item_no = c.item_no 
	    if @@ERROR <> 0
		    goto error
	    insert into t_rm_like(item_no,rela_item_no,tog_times,sim)
	       select a.item_no,a.rela_item_no,a.tog_times,
		   case when isnull(b.item_times,0)= 0 or isnull(c.item_times,0)= 0  then 0 else 
		   round(a.tog_times / sqrt(convert(bigint,b.item_times) * convert(bigint,c.item_times)),4) end
		   from #t_rm_like_temp a,t_rm_item_sale_times b with(nolock),t_rm_item_sale_times c with(nolock)
	      where a.item_no = b.item_no and a.rela_item_no = c.item_no 
		  and not exists(select 1 from t_rm_like with(nolock) where t_rm_like.item_no = a.item_no and t_rm_like.rela_item_no = a.rela_item_no)
		if @@ERROR <> 0
		   goto error

       if exists(select 1 from t_sys_system with(nolock) where sys_var_id ='recoitem_com_no')
           update t_sys_system set sys_var_value = convert(varchar(20),@e_com) where sys_var_id='recoitem_com_no'
       else
          insert into t_sys_system(sys_var_id,sys_var_name,sys_var_value)
	      values('recoitem_com_no','recoitem_com_no',convert(varchar(20),@e_com))
	   if @@ERROR <> 0
		   goto error
       commit tran  --提交事务
	   --select @b_com = @e_com + 1
   --end
   truncate table #temp_flow
   drop table #temp_flow
   truncate table #temp_i_count
   drop table #temp_i_count
   truncate table #t_rm_like_temp
   drop table #t_rm_like_temp
   return
   error:
        rollback tran
        RAISERROR('推荐商品日结失败！',16,1)
        return
end";
            // Existing pairs add the new together count before sim is recomputed, and new pairs
            // are inserted. The stored com_no is written inside the same transaction, so a failed
            // run rolls everything back and the next run covers the same range again.
            procDic.Add("pr_gen_item_like", mSql);
            // Member purchase history build. It uses the same scheme of a stored last com_no,
            // under the key recovip_com_no, and counts only lines with sell_way 'A' and a
            // non-blank member card.
            mSql = @"
--统计会员购买历史存储过程（客户端可每日调用计算一次，只统计购买，不统计退货）
create proc pr_gen_vip_buy_his
WITH ENCRYPTION
as 
begin
  declare @com_no numeric(18,0),
           @max_com_no numeric(18,0),
           @temp_no varchar(20),
		   @b_com numeric(18,0),
		   @e_com numeric(18,0)
   --取上次计算的最大COM_NO
   select @temp_no = rtrim(sys_var_value) from t_sys_system where sys_var_id='recovip_com_no'
   if len(@temp_no) > 0 and isnumeric(@temp_no) = 1
      select @com_no = CONVERT(numeric(18,0),@temp_no) + 1
   else
      select @com_no = 1 ";
            // Upper bound of the run, taken from the product's sale-line table as in the
            // item-similarity procedure.
            if ("hbposepro/sxposflag10".IndexOf(product_id) >= 0)
            {
                mSql += @"
                   select @max_com_no = max(com_no) from t_rm_possale where com_no >=@com_no ";
            }
            else
            {
                mSql += @"
                   select @max_com_no = max(com_no) from t_rm_saleflow where com_no >=@com_no ";
            }
            // #temp_vip_flow holds raw lines with quantity and time. It has an index but no
            // primary key, so repeated lines from a source read without DISTINCT stay and are
            // summed below. #temp_vip_qty and the history temp table are keyed by item and card,
            // so each gets one row per pair.
            mSql += @"
   if @max_com_no is null or @max_com_no = 0
      return
   if exists(select 1 from sysobjects where name ='#temp_vip_flow' and type='U')
      drop table #temp_vip_flow
	create table #temp_vip_flow(item_no varchar(30) not null,card_id varchar(30) not null,
	flow_no varchar(30) not null,sale_qnty numeric(16,4) null,oper_date datetime null)
	create index i_item_no_card on #temp_vip_flow(item_no,card_id,flow_no)

   if exists(select 1 from sysobjects where name ='#temp_vip_qty' and type='U')
      drop table #temp_vip_qty
   create table #temp_vip_qty(item_no varchar(30) not null,card_id varchar(30) not null,
         qty numeric(16,4) null,oper_date datetime null,primary key(item_no,card_id))

    if exists(select 1 from sysobjects where name ='#t_rm_vip_buy_his_temp' and type='U')
	  drop table #t_rm_vip_buy_his_temp
    create table #t_rm_vip_buy_his_temp
    (
      card_id varchar(30) not null, --主货号
      item_no varchar(30) not null,--关联购买货号
      times int null, --商品购买的次数 
      qty numeric(16,4)   null,--累计购买数量
      last_time datetime null, --最后一次购买日期
      primary key(card_id,item_no)
    )
	select @b_com = @com_no
	SET XACT_ABORT ON --以下语句有出错时，事务全部回滚
    --while @b_com <= @max_com_no
    --begin
       --为减少占用服务器缓存，每批处理200万行，跨批处理的临界单，可能存在计算错误，但此错误可忽略不计
       select @e_com = @max_com_no 

	   truncate table #temp_vip_flow
	   truncate table #temp_vip_qty
	   truncate table #t_rm_vip_buy_his_temp ";
            // There are three sources for the member card. POS products take vip_no from
            // t_rm_posflow joined on pos_no. The second list takes vip_no from the payment row
            // with flow_id 1 of the same flow_no. All others use card_id on the sale line. A
            // product id is tested against the first list before the second, so an id found in
            // both takes the first branch.
            if ("hbposepro/sxposflag10".IndexOf(product_id) >= 0)
            {
                // Inside the N'...' string, ''A'' is an escaped quote, so the dynamic query
                // filters on sell_way = 'A'.
                mSql += @"
        exec sp_executesql N' insert into #temp_vip_flow(item_no,card_id,flow_no,sale_qnty,oper_date)
        select a.item_no,b.vip_no,b.flow_no,a.sale_qnty,b.oper_date from t_rm_possale a,t_rm_posflow b 
        where a.pos_no = b.pos_no and a.com_no >=@com_no1 and a.com_no <=@max_com_no1
       and a.sell_way=''A'' and len(rtrim(b.vip_no)) > 0 ',
       N'@com_no1 numeric(18,0),@max_com_no1 numeric(18,0)',@com_no1=@b_com,@max_com_no1=@e_com ";
            }
            else if ("hbposv10/hbposv11/estore10/hbposev9/okbh11".IndexOf(product_id) >= 0)
            {
                // Only payment rows with flow_id 1 are joined, and that row's vip_no becomes the
                // member card for every line of the flow.
                mSql += @"
        insert into #temp_vip_flow(item_no,card_id,flow_no,sale_qnty,oper_date)
        select distinct a.item_no,b.vip_no,a.flow_no,a.sale_qnty,a.oper_date from t_rm_saleflow a,t_rm_payflow b 
        where a.com_no >= @b_com and a.com_no <= @e_com
	    and a.flow_no = b.flow_no and b.flow_id = 1
       and a.sell_way='A' and len(rtrim(b.vip_no)) > 0 ";
            }
            else
            {
                // Default source: card_id on the sale line. DISTINCT over item, card, flow,
                // quantity and time collapses identical lines on one ticket into one.
                mSql += @" 
       exec sp_executesql N' insert into #temp_vip_flow(item_no,card_id,flow_no,sale_qnty,oper_date)
       select distinct item_no,card_id,flow_no,sale_qnty,oper_date from t_rm_saleflow  where com_no >=@com_no1 and com_no <=@max_com_no1
       and sell_way=''A'' and len(rtrim(card_id)) > 0 ',
       N'@com_no1 numeric(18,0),@max_com_no1 numeric(18,0)',@com_no1=@b_com,@max_com_no1=@e_com";
            }
            // For each item and card, qty is the summed sale quantity, last_time is the latest
            // oper_date and times is the number of distinct flows. Example: a card buys an item on
            // one ticket as lines of 1 and 2, and once more on another ticket; that gives qty 4
            // and times 2. The transaction adds times and qty to existing rows, replaces
            // last_time, inserts new pairs and then stores @e_com. Any error rolls all of this
            // back, including the stored com_no.
            mSql += @"
   --购买数量
       insert into #temp_vip_qty(item_no,card_id,qty,oper_date)
          select item_no,card_id,sum(sale_qnty),max(oper_date)
	      from #temp_vip_flow group by item_no,card_id
       --购买次数
       insert into #t_rm_vip_buy_his_temp(item_no,card_id,times)
          select item_no,card_id, COUNT(distinct flow_no) 
	     from #temp_vip_flow group by item_no,card_id
       update #t_rm_vip_buy_his_temp set qty = a.qty,last_time = a.oper_date
       from  #temp_vip_qty a where #t_rm_vip_buy_his_temp.item_no  = a.item_no and
       #t_rm_vip_buy_his_temp.card_id= a.card_id
       begin tran --开始事务
       
       update t_rm_vip_buy_his set times = t_rm_vip_buy_his.times + a.times,
	                              qty = t_rm_vip_buy_his.qty + a.qty,
								  last_time = a.last_time
							  from #t_rm_vip_buy_his_temp a
							  where t_rm_vip_buy_his.item_no = a.item_no and
							        t_rm_vip_buy_his.card_id = a.card_id
	   if @@ERROR <> 0
		   goto error
	   insert into t_rm_vip_buy_his(card_id,item_no,times,qty,last_time)
	         select card_id,item_no,times,qty,last_time from #t_rm_vip_buy_his_temp b
		    where not exists(select 1 from t_rm_vip_buy_his where t_rm_vip_buy_his.item_no = b.item_no and
		       t_rm_vip_buy_his.card_id = b.card_id)
		if @@ERROR <> 0
		    goto error
		 						  
	   if @e_com > @max_com_no
	      select @e_com = @max_com_no
       if exists(select 1 from t_sys_system where sys_var_id ='recovip_com_no')
          update t_sys_system set sys_var_value = convert(varchar(20),@e_com) where sys_var_id='recovip_com_no'
       else
          insert into t_sys_system(sys_var_id,sys_var_name,sys_var_value)
	      values('recovip_com_no','recovip_com_no',convert(varchar(20),@e_com))
	   if @@ERROR <> 0
		   goto error
       commit tran
	    --select @b_com = @e_com + 1
   --end
   truncate table #temp_vip_flow
   drop table #temp_vip_flow
   truncate table #temp_vip_qty
   drop table #temp_vip_qty
   truncate table #t_rm_vip_buy_his_temp
   drop table #t_rm_vip_buy_his_temp
   return
   error:
        rollback tran
        RAISERROR('会员购买记录日结失败！',16,1)
end";
            procDic.Add("pr_gen_vip_buy_his", mSql);
            // Related-item lookup for one or more purchased items. The loop appends a comma and
            // peels items off the front, trimming spaces and skipping blanks, repeats and items
            // listed in t_rm_like_ext. For example, '1001, 1002,1001' yields 1001 and 1002.
            mSql = @"
--@item_no：购买的货号（支持多个，以逗号隔开1001,1002）,@branch_no：登录机构（或仓库）@QtyPerBat：每批显示商品数  @batch：批次 
create proc pr_get_rela_item(@item_no varchar(255),@branch_no varchar(10),@QtyPerBat int = 5,@batch int = 1 )
WITH ENCRYPTION
as
begin  
    create table #temp_queryItem
	(
	   item_no varchar(30) not null
	)
	declare @temp_itemlist varchar(256),
	        @temp_itemno varchar(30)
	select @temp_itemlist = @item_no +','
	while CHARINDEX(',',@temp_itemlist) > 0
	begin
	    select @temp_itemno = left(@temp_itemlist,CHARINDEX(',',@temp_itemlist) - 1)
		select @temp_itemlist = substring(@temp_itemlist,CHARINDEX(',',@temp_itemlist) + 1,len(@temp_itemlist) - len(@temp_itemno) - 1)
		select @temp_itemno = ltrim(rtrim(@temp_itemno))
		if len(@temp_itemno) > 0 and not exists(select 1 from #temp_queryItem where item_no = @temp_itemno)
        and not exists(select 1 from  t_rm_like_ext where item_no = @temp_itemno)
		   insert into #temp_queryItem(item_no)
		   values(@temp_itemno)
	end 
    create table #temp_rela( item_no varchar(30) null,item_times int null,rela_item_no varchar(30) null,
	rela_item_name varchar(50) null,rela_item_size varchar(50) null,rela_unit_no varchar(50) null,rela_item_times int null,tog_times int null,
    sim numeric(16,4) null,row_num int null,
	sale_price numeric(16,4) null,spec_price numeric(16,4) null,spec_enddate varchar(255) null,
	spec_flag varchar(255) null)
    declare @max_num int
    create table #rownum(row_num numeric(16, 0) IDENTITY(1, 1) NOT NULL,item_no varchar(30) null,rela_item_no varchar(30) null,tog_times int null,
	                sim numeric(16,4) null,item_times int null,rela_item_times int null) 
";
            // Candidates are t_rm_like rows whose main item is in the query list and whose related
            // item is neither queried nor excluded, with tog_times above 1. Numbering runs by sim
            // descending across all queried items together, not per item. Only rows up to
            // @QtyPerBat * 5 are kept, which is 25 with the default 5.
            if (SpSpecPromSupp == "0")
            {
                // SQL Server 2000 path: #rownum's IDENTITY numbers rows in the insert's ORDER BY
                // order. select a.* depends on t_rm_like's column order (item_no, rela_item_no,
                // tog_times, sim) matching the first four target columns.
                mSql += @"
	                insert into #rownum(item_no,rela_item_no,tog_times,sim,item_times,rela_item_times)
	                select a.*,main.item_times as item_times,tog.item_times as rela_item_times
	                from t_rm_like a,#temp_queryItem qi,t_rm_item_sale_times main,t_rm_item_sale_times tog
	                where a.item_no = qi.item_no and a.item_no = main.item_no and a.rela_item_no = tog.item_no
	                and tog.item_no not in(select item_no from #temp_queryItem)  
                    and tog.item_no not in(select item_no from t_rm_like_ext)	
	                and tog_times > 1
	                order by sim desc
                    insert into #temp_rela(item_no,item_times,rela_item_no,rela_item_name,rela_item_size,rela_unit_no,
	                rela_item_times,tog_times,sim,row_num,sale_price ,spec_price,spec_enddate,spec_flag)
                    select b.item_no, item_times,rela_item_no,rela_item_name = d.item_name,rela_item_size = d.item_size,
                    rela_unit_no = isnull(un.code_name,d.unit_no),
	                rela_item_times, tog_times, sim,row_num,sale_price = isnull(e.sale_price,d.sale_price),null,null,null
	                from
	                #rownum b,
	                t_bd_item_info d left join t_bd_base_code un on un.type_no='UN' and d.unit_no = un.code_id 
	                left join t_pc_branch_price e on d.item_no = e.item_no and e.branch_no = @branch_no
	                where b.rela_item_no = d.item_no 
	                and row_num <= @QtyPerBat * 5
	                order by b.item_no,sim desc 
                ";
            }
            else
            {
                // Same selection, numbered with ROW_NUMBER() in a derived table. The unit name
                // comes from base code type 'UN', else the raw unit_no. The branch price comes
                // from t_pc_branch_price, else the item's own sale_price.
                mSql += @"
                    insert into #temp_rela(item_no,item_times,rela_item_no,rela_item_name,rela_item_size,rela_unit_no,
	                rela_item_times,tog_times,sim,row_num,sale_price ,spec_price,spec_enddate,spec_flag)
                    select b.item_no, item_times,rela_item_no,rela_item_name = d.item_name,rela_item_size = d.item_size,
                    rela_unit_no = isnull(un.code_name,d.unit_no),
	                rela_item_times, tog_times, sim,row_num,sale_price = isnull(e.sale_price,d.sale_price),null,null,null
	                from
	                (select a.*,main.item_times as item_times,tog.item_times as rela_item_times,
	                 ROW_NUMBER() OVER(order by sim desc) as row_num
	                from t_rm_like a,#temp_queryItem qi,t_rm_item_sale_times main,t_rm_item_sale_times tog
	                where a.item_no = qi.item_no and a.item_no = main.item_no and a.rela_item_no = tog.item_no
	                and tog.item_no not in(select item_no from #temp_queryItem)  
                    and tog.item_no not in(select item_no from t_rm_like_ext)	
	                and tog_times > 1 --排除合买次数 <=1 次的商品
	                ) b, 
	                t_bd_item_info d left join t_bd_base_code un on un.type_no='UN' and d.unit_no = un.code_id 
	                left join t_pc_branch_price e on d.item_no = e.item_no and e.branch_no = @branch_no
	                where b.rela_item_no = d.item_no 
	                and row_num <= @QtyPerBat * 5
	                order by b.item_no,sim desc 
";
            }
            // A use_Pub_PromIF value of '1' reads the t_pub_plan tables. Any other value, or a
            // missing row, compares as not true and takes the product-specific source.
            mSql += @"
    if(select sys_var_value from t_sys_system where sys_var_id='use_Pub_PromIF') = '1'
	begin ";
            // For these products spec_flag also carries the begin date, rule code, times and rate
            // or amount, joined by '/'. Rules PSI, PTI, DDI and PQI qualify. A plan counts only if
            // it is approved, covers the branch, is in its date range and has '1' at today's
            // DATEPART(dw) position of its week string. The most recently confirmed plan wins, and
            // only non-member plans (vip_type 'N', null or '无') apply.
            if ("hbposv10/hbposv11/hbposepro/okbh11".IndexOf(product_id) >= 0)
            {
                mSql += @"  
	   update #temp_rela set spec_flag = (select a.spec_flag
	   from (SELECT top 1 convert(varchar(20),a.price) +'/' +convert(varchar(10),a.end_date,121) +'/' + convert(varchar(10),a.begin_date,121) + '/' + 
         a.rule_no + '/' + isnull(a.begin_time,'') +'/'+ isnull(a.end_time,'') + '/' + convert(varchar(20),case when a.rule_no='DDI' then isnull(a.rate,0) else isnull(a.amt,0) end) as spec_flag 
        FROM t_pub_plan_flow a, t_pub_plan_master b, t_pub_plan_branch c
		WHERE a.item_no =#temp_rela.rela_item_no AND c.branch_no = @branch_no
			 AND a.begin_date <= getdate()
			 AND a.end_date   >= getdate()
			 AND a.rule_no in('PSI','PTI','DDI','PQI')
             and (substring(b.week, DATEPART(dw, getdate()), 1) = '1')
			 AND b.plan_no = a.plan_no
			 AND c.plan_no = a.plan_no
			 and b.approve_flag = '1'
			 and (b.vip_type = 'N' or b.vip_type is null or b.vip_type = '无')
			 order by b.confirm_date desc ) a) ";
            }
            else
            {
                // Other products take only PSI rules and build the short 'price/end date' flag.
                mSql += @"  
	       update #temp_rela set spec_flag = (select a.spec_flag
	       from (SELECT top 1 convert(varchar(20),a.price) +'/' +convert(varchar(10),a.end_date,121) as spec_flag 
            FROM t_pub_plan_flow a, t_pub_plan_master b, t_pub_plan_branch c
		    WHERE a.item_no =#temp_rela.rela_item_no AND c.branch_no = @branch_no
			 AND a.begin_date <= getdate()
			 AND a.end_date   >= getdate()
			 AND a.rule_no='PSI'
             and (substring(b.week, DATEPART(dw, getdate()), 1) = '1')
			 AND b.plan_no = a.plan_no
			 AND c.plan_no = a.plan_no
			 and b.approve_flag = '1'
			 and (b.vip_type = 'N' or b.vip_type is null or b.vip_type = '无')
			 order by b.confirm_date desc ) a) ";
            }
            mSql += @"  
    end
    else
    begin 
       ";
            // Without the public promotion flag, these products read t_rm_spec_price rows with
            // special_type '0' whose other3 starts with 'PS'. Dates are compared as yyyy-mm-dd
            // text, so the whole start and end days count. The highest flow_no wins.
            if ("hbposv10/hbposv11/estore10/hbposepro/hbposev9/sxposflag10/okbh11".IndexOf(product_id) >= 0)
            {
                mSql += @"
          update #temp_rela set spec_flag = ( select a.spec_flag
	      from (select top 1 convert(varchar(20),spe.spe_price) +'/' +convert(varchar(10),spe.end_date,121) as spec_flag 
            from t_rm_spec_price spe
            where (spe.branch_no=@branch_no) 
            and (spe.item_no=#temp_rela.rela_item_no)
	        and spe.special_type='0' and left(spe.other3,2)='PS'
            and (substring(week, DATEPART(dw, getdate()), 1) = '1')
            and (convert(char(10),getdate(),121) between convert(char(10),start_date,121) and convert(char(10),end_date,121)) 
            Order By flow_no desc ) a) ";
            }
            else
            {
                // Other products use the t_rm_plan tables, with the same PSI, week and approval
                // rules as the public plans.
                mSql += @" 
        update #temp_rela  set spec_flag = (select a.spec_flag
	    from (SELECT top 1 convert(varchar(20),a.price) +'/' +convert(varchar(10),a.end_date,121) as spec_flag  
        FROM t_rm_plan_flow a, t_rm_plan_master b, t_rm_plan_branch c
		WHERE a.item_no =#temp_rela.rela_item_no AND c.branch_no = @branch_no
			 AND a.begin_date <= getdate()
			 AND a.end_date   >= getdate()
			 AND a.rule_no='PSI'
             and (substring(b.week, DATEPART(dw, getdate()), 1) = '1')
			 AND b.plan_no = a.plan_no
			 AND c.plan_no = a.plan_no
			 and b.approve_flag = '1'
			 and (b.vip_type = 'N' or b.vip_type is null or b.vip_type = '无')
			 order by b.confirm_date desc ) a) ";
            }
            // spec_flag is "price/end date..." so the text before the first '/' becomes
            // spec_price. An out-of-range @batch falls back to page 1. With @QtyPerBat 5, batch 3
            // returns rows 11 to 15. Batches above 5 are rejected here, matching the cap
            // of @QtyPerBat * 5 rows.
            mSql += @"
    end
    update #temp_rela set spec_price = left(spec_flag,charindex('/',spec_flag) - 1),
	       Spec_enddate = right(spec_flag,len(spec_flag) - charindex('/',spec_flag))
	      where not (spec_flag is null)
	select @max_num = max(row_num) from #temp_rela
	--每批@QtyPerBat个，共5批
	if @batch <=0 or @batch > 5 or (@batch - 1) * @QtyPerBat + 1 > @max_num
	   select @batch = 1
	select item_no,item_times,rela_item_no,rela_item_name,rela_item_size,rela_unit_no,rela_item_times,tog_times,sim,row_num,
	 max_num=@max_num,sale_price,spec_price,Spec_enddate
	 from #temp_rela where row_num between (@batch - 1) * @QtyPerBat + 1 and  @batch * @QtyPerBat
	 order by row_num asc
    drop table #rownum
	drop table #temp_rela
    drop table #temp_queryItem
end
";
            // With the longer flag format, everything after the first '/' lands in Spec_enddate,
            // so that column holds the end date followed by the remaining fields. When no
            // candidate qualifies, @max_num is null, the reset test is not true and the final
            // select returns no rows.
            procDic.Add("pr_get_rela_item", mSql);
            // Member recommendations for one card. The card type is lower-cased and becomes blank
            // when unknown; it is later matched against plan vip_type. #temp_his takes the five
            // history rows with the latest last_time, ties broken by purchase count, leaving out
            // excluded items. Its IDENTITY flow_id numbers them 1 to 5 in that order for the loop
            // below.
            mSql = @"
--@card_id：会员卡ID,@branch_no：登录机构（或仓库） @QtyPerBat：每批显示商品数 @batch：批次 
create proc pr_get_vip_rela_item(@card_id varchar(30),@branch_no varchar(10),@QtyPerBat int = 5,@batch int = 1 )
WITH ENCRYPTION
as
begin  
    declare @max_num int
	declare @item_no varchar(30)
	declare @i int
	declare @max_i int
	declare @card_type varchar(10)
	select @card_type = card_type from t_rm_vip_info with(nolock) where card_id =@card_id 
	select @card_type = lower(isnull(rtrim(@card_type),''))
	--取最近5次购买记录
	create table #temp_his(flow_id numeric(10,0) identity,item_no varchar(30) null,
	item_name varchar(50) null,item_size varchar(50) null,unit_no varchar(50) null,
	item_clsno varchar(20) null,price numeric(16,4),sale_price numeric(16,4) null,times int null,
	qty numeric(16,4) null,last_time datetime null,spec_price numeric(16,4) null,spec_enddate varchar(255) null,spec_flag varchar(255) null)

	insert into #temp_his(item_no,item_name,item_size,unit_no,item_clsno,price,sale_price,times,qty,last_time)
     select top 5 a.item_no,b.item_name,b.item_size,isnull(un.code_name,b.unit_no),b.item_clsno,price =isnull(c.price,b.price), sale_price = isnull(c.sale_price,b.sale_price),times,qty,last_time
	 from t_rm_vip_buy_his a,
     t_bd_item_info b 
     left join t_bd_base_code un on un.type_no='UN' and b.unit_no = un.code_id 
     left join t_pc_branch_price c on c.branch_no=@branch_no
	 and b.item_no = c.item_no 
	 where a.card_id=@card_id 
	 and a.item_no = b.item_no and b.item_no not in(select item_no from t_rm_like_ext)
	 order by last_time desc,times desc";
            // row_num comes from IDENTITY on SQL Server 2000 and from ROW_NUMBER() otherwise, so
            // the column is declared either way.
            if (SpSpecPromSupp == "0")
            {
                mSql += @"
	            --每个商品推荐10个同小类的价格相近的商品，按毛利从高到低排序，共50个
	            --rec_flag:推荐方式：0：曾经购买，当前有特价，1：与曾经购买的商品同一类别的商品
	            create table #temp_rela(item_no varchar(30) not null,rela_item_no varchar(30) not null,
	            rela_item_name varchar(50) null,rela_item_size varchar(50) null,rela_unit_no varchar(50) null,row_num int IDENTITY(1, 1) not null,
	            sale_price numeric(16,4) null,spec_price numeric(16,4) null,spec_enddate varchar(255) null,spec_flag varchar(255) null,
	            rec_flag char(1) null)";
            }
            else
            {
                mSql += @"
	            --每个商品推荐10个同小类的价格相近的商品，按毛利从高到低排序，共50个
	            --rec_flag:推荐方式：0：曾经购买，当前有特价，1：与曾经购买的商品同一类别的商品
	            create table #temp_rela(item_no varchar(30) not null,rela_item_no varchar(30) not null,
	            rela_item_name varchar(50) null,rela_item_size varchar(50) null,rela_unit_no varchar(50) null,row_num int not null,
	            sale_price numeric(16,4) null,spec_price numeric(16,4) null,spec_enddate varchar(255) null,spec_flag varchar(255) null,
	            rec_flag char(1) null)";
            }
            // #temp_clsitem gathers both kinds of candidate before ranking. rec_flag '0' marks a
            // past purchase now on promotion and '1' a same-class alternative. profit is the
            // margin used for ordering.
            mSql += @"
    create table #temp_clsitem(item_no varchar(30) not null,rela_item_no varchar(30) not null,
	rela_item_name varchar(50) null,rela_item_size varchar(50) null,rela_unit_no varchar(50) null,
	sale_price numeric(16,4) null,profit numeric(16,4) null,spec_flag varchar(255) null,rec_flag char(1) null)

    if(select sys_var_value from t_sys_system where sys_var_id='use_Pub_PromIF') = '1'
	begin	";
            // Promotion lookup for the history items themselves. Unlike the non-member lists,
            // plans whose vip_type is '无', 'Y' or this card's type qualify. Neither public-plan
            // variant here checks the week string.
            if ("hbposv10/hbposv11/hbposepro/okbh11".IndexOf(product_id) >= 0)
            {
                mSql += @"
       --如最近购买的商品有特价，则也加入推荐列表
	   update #temp_his set spec_flag = ( select a.spec_flag
	   from (SELECT top 1 convert(varchar(20),a.price) +'/' +convert(varchar(10),a.end_date,121) +'/' + convert(varchar(10),a.begin_date,121) + '/' + 
         a.rule_no + '/' + isnull(a.begin_time,'') +'/'+ isnull(a.end_time,'') + '/' + convert(varchar(20),case when a.rule_no='DDI' then isnull(a.rate,0) else isnull(a.amt,0) end) as spec_flag 
	   FROM t_pub_plan_flow a, t_pub_plan_master b, t_pub_plan_branch c
		WHERE a.item_no =#temp_his.item_no AND c.branch_no = @branch_no
			 AND a.begin_date <= getdate()
			 AND a.end_date   >= getdate()
			 AND a.rule_no in('PSI','PTI','DDI','PQI')
			 AND b.plan_no = a.plan_no
			 AND c.plan_no = a.plan_no
			 and b.approve_flag = '1'
			 and (b.vip_type = '无' or b.vip_type='Y' or b.vip_type = @card_type)
			 order by b.confirm_date desc ) a) ";
            }
            else
            {
                mSql += @"
       --如最近购买的商品有特价，则也加入推荐列表
	   update #temp_his set spec_flag = ( select a.spec_flag
	   from (SELECT top 1 convert(varchar(20),a.price) +'/' +convert(varchar(10),a.end_date,121) as spec_flag
	   FROM t_pub_plan_flow a, t_pub_plan_master b, t_pub_plan_branch c
		WHERE a.item_no =#temp_his.item_no AND c.branch_no = @branch_no
			 AND a.begin_date <= getdate()
			 AND a.end_date   >= getdate()
			 AND a.rule_no='PSI'
			 AND b.plan_no = a.plan_no
			 AND c.plan_no = a.plan_no
			 and b.approve_flag = '1'
			 and (b.vip_type = '无' or b.vip_type='Y' or b.vip_type = @card_type)
			 order by b.confirm_date desc ) a) ";
            }
            mSql += @"
	end
    else
    begin
       ";
            // Fallback promotion lookup for the history items. Each alternative closes the outer
            // begin block itself, which is why its fragment ends with 'end'.
            if ("hbposv10/hbposv11/estore10/hbposepro/hbposev9/sxposflag10/okbh11".IndexOf(product_id) >= 0)
            {
                mSql += @"
       
        update #temp_his set spec_flag = ( select a.spec_flag
	      from (select top 1 convert(varchar(20),spe.spe_price) +'/' +convert(varchar(10),spe.end_date,121) as spec_flag  
            from t_rm_spec_price spe
            where (spe.branch_no=@branch_no)
            and (spe.item_no=#temp_his.item_no)
	        and spe.special_type='0' and left(spe.other3,2)='PS'
            and (substring(spe.week, DATEPART(dw, getdate()), 1) = '1')
            and (convert(char(10),getdate(),121) between convert(char(10),start_date,121) and convert(char(10),end_date,121)) 
            Order By flow_no desc ) a)
	end ";
            }
            else
            {
                mSql += @"
      --更新推荐列表商品特价
	   update #temp_his set spec_flag = ( select a.spec_flag
	   from (SELECT top 1 convert(varchar(20),a.price) +'/' +convert(varchar(10),a.end_date,121) as spec_flag 
       FROM t_rm_plan_flow a, t_rm_plan_master b, t_rm_plan_branch c
		WHERE a.item_no =#temp_his.item_no AND c.branch_no = @branch_no
			 AND a.begin_date <= getdate()
			 AND a.end_date   >= getdate()
			 AND a.rule_no='PSI'
             and (substring(b.week, DATEPART(dw, getdate()), 1) = '1')
			 AND b.plan_no = a.plan_no
			 AND c.plan_no = a.plan_no
			 and b.approve_flag = '1'
			 and (b.vip_type = '无' or b.vip_type='Y' or b.vip_type = @card_type)
			 order by b.confirm_date desc ) a) 
    end ";
            }
            // History items with a promotion enter as rec_flag '0' with margin (sale_price -
            // price) / sale_price, or 0 when sale_price is not positive: sale 10 and cost 7 give
            // 0.3. The loop walks flow_id 1 to @max_i; with an empty history @max_i is null and
            // the loop never runs. Each item adds up to 10 items of the same item_clsno with
            // sale_price within 20% of it (sale 10 accepts 8 to 12). These must not be excluded or
            // already present, and are taken best margin first.
            mSql += @"
	insert into #temp_clsitem(item_no,rela_item_no,rela_item_name,rela_item_size,rela_unit_no,sale_price,spec_flag,
	   profit,rec_flag)
	  select a.item_no,a.item_no,a.item_name,a.item_size,a.unit_no,a.sale_price,a.spec_flag,
	  (case when a.sale_price > 0 then 
		 (a.sale_price - a.price)/a.sale_price else 0 end),'0'
	    from #temp_his a
		where not (spec_flag is null) 
    
    select @item_no =''
	select @max_i = max(flow_id) from #temp_his
	select @i = 1
	while @i <=@max_i
	begin
	   	select @item_no =  item_no from #temp_his where flow_id=@i
	    insert into #temp_clsitem(item_no,rela_item_no,rela_item_name,rela_item_size,rela_unit_no,sale_price,profit,rec_flag)
	     select top 10 a.item_no,b.item_no,b.item_name,b.item_size,isnull(un.code_name,b.unit_no),sale_price = isnull(c.sale_price,b.sale_price),
	     (case when isnull(c.sale_price,b.sale_price) > 0 then 
		 (isnull(c.sale_price,b.sale_price) - isnull(c.price,b.price))/isnull(c.sale_price,b.sale_price) else 0 end),'1'
	    from #temp_his a,
        t_bd_item_info b 
        left join t_bd_base_code un on un.type_no='UN' and b.unit_no = un.code_id 
        left join t_pc_branch_price c on c.branch_no=@branch_no
	    and b.item_no = c.item_no
	    where a.item_clsno = b.item_clsno and not exists(select 1 from #temp_clsitem  where #temp_clsitem.rela_item_no = b.item_no) 
	     and a.item_no=@item_no and a.item_no <> b.item_no 
		 and b.item_no not in(select item_no from t_rm_like_ext) 
		 and not exists(select 1 from #temp_clsitem c where b.item_no = c.item_no or b.item_no = c.rela_item_no)
		 and abs(a.sale_price - b.sale_price) <= (a.sale_price *0.20) --价格相差20%左右
	     order by (case when b.sale_price > 0 then (b.sale_price - b.price)/b.sale_price else 0 end) desc
	    select @i = @i + 1
    end";
            // Ranking puts promoted past purchases first, then alternatives by margin descending.
            // The 2000 path depends on IDENTITY following the insert's ORDER BY.
            if (SpSpecPromSupp == "0")
            {
                mSql += @"
	        insert into #temp_rela(item_no,rela_item_no,rela_item_name,rela_item_size,rela_unit_no,sale_price,spec_flag,rec_flag)
	        select a.item_no,a.rela_item_no,a.rela_item_name,a.rela_item_size,a.rela_unit_no,a.sale_price,spec_flag,rec_flag
	        from #temp_clsitem a
	        order by rec_flag asc, profit desc";
            }
            else
            {
                mSql += @"
	        insert into #temp_rela(item_no,rela_item_no,rela_item_name,rela_item_size,rela_unit_no,row_num,sale_price,spec_flag,rec_flag)
	        select a.item_no,a.rela_item_no,a.rela_item_name,a.rela_item_size,a.rela_unit_no,a.row_num,a.sale_price,spec_flag,rec_flag
	        from 
	        (select *,ROW_NUMBER() OVER(order by rec_flag asc,profit desc) as row_num
	         from #temp_clsitem 
	        ) a
	        order by a.row_num asc";
            }
            // Promotions are looked up again only for alternatives (rec_flag '1'), because rows
            // with rec_flag '0' already carry the flag set on #temp_his.
            mSql += @"
    if(select sys_var_value from t_sys_system where sys_var_id='use_Pub_PromIF') = '1'
	begin	
	   --更新推荐列表商品特价
";
            // Member-aware public plans, this time with the week test. The listed products get the
            // longer flag format.
            if ("hbposv10/hbposv11/hbposepro/okbh11".IndexOf(product_id) >= 0)
            {
                mSql += @"
	   update #temp_rela set spec_flag = ( select a.spec_flag
	   from (SELECT top 1 convert(varchar(20),a.price) +'/' +convert(varchar(10),a.end_date,121) +'/' + convert(varchar(10),a.begin_date,121) + '/' + 
         a.rule_no + '/' + isnull(a.begin_time,'') +'/'+ isnull(a.end_time,'') + '/' + convert(varchar(20),case when a.rule_no='DDI' then isnull(a.rate,0) else isnull(a.amt,0) end) as spec_flag 
       FROM t_pub_plan_flow a, t_pub_plan_master b, t_pub_plan_branch c
		WHERE a.item_no =#temp_rela.rela_item_no AND c.branch_no = @branch_no
			 AND a.begin_date <= getdate()
			 AND a.end_date   >= getdate()
			 AND a.rule_no in('PSI','PTI','DDI','PQI')
             and (substring(b.week, DATEPART(dw, getdate()), 1) = '1')
			 AND b.plan_no = a.plan_no
			 AND c.plan_no = a.plan_no
			 and b.approve_flag = '1'
			 and (b.vip_type = '无' or b.vip_type='Y' or b.vip_type = @card_type)
			 order by b.confirm_date desc ) a)
       where rec_flag ='1' ";
            }
            else
            {
                mSql += @"
	   update #temp_rela set spec_flag = ( select a.spec_flag
	   from (SELECT top 1 convert(varchar(20),a.price) +'/' +convert(varchar(10),a.end_date,121) as spec_flag 
       FROM t_pub_plan_flow a, t_pub_plan_master b, t_pub_plan_branch c
		WHERE a.item_no =#temp_rela.rela_item_no AND c.branch_no = @branch_no
			 AND a.begin_date <= getdate()
			 AND a.end_date   >= getdate()
			 AND a.rule_no='PSI'
             and (substring(b.week, DATEPART(dw, getdate()), 1) = '1')
			 AND b.plan_no = a.plan_no
			 AND c.plan_no = a.plan_no
			 and b.approve_flag = '1'
			 and (b.vip_type = '无' or b.vip_type='Y' or b.vip_type = @card_type)
			 order by b.confirm_date desc ) a)
       where rec_flag ='1' ";
            }
            mSql += @"
	end
    else
    begin
       ";
            // Fallback special-price source for the alternatives, following the same date, week
            // and flow_no rules as the non-member list.
            if ("hbposv10/hbposv11/estore10/hbposepro/hbposev9/sxposflag10/okbh11".IndexOf(product_id) >= 0)
            {
                mSql += @"
      --更新推荐列表商品特价
	   update #temp_rela set spec_flag = ( select a.spec_flag
	      from (select top 1 convert(varchar(20),spe.spe_price) +'/' +convert(varchar(10),spe.end_date,121) as spec_flag  
            from t_rm_spec_price spe
            where (spe.branch_no=@branch_no) 
            and (spe.item_no=#temp_rela.rela_item_no)
	        and spe.special_type='0' and left(spe.other3,2)='PS'
            and (substring(spe.week, DATEPART(dw, getdate()), 1) = '1')
            and (convert(char(10),getdate(),121) between convert(char(10),start_date,121) and convert(char(10),end_date,121)) 
            Order By flow_no desc ) a)
           where rec_flag ='1' ";
            }
            else
            {
                mSql += @"
      --更新推荐列表商品特价
	   update #temp_rela set spec_flag = ( select a.spec_flag
	   from (SELECT top 1 convert(varchar(20),a.price) +'/' +convert(varchar(10),a.end_date,121) as spec_flag 
       FROM t_rm_plan_flow a, t_rm_plan_master b, t_rm_plan_branch c
		WHERE a.item_no =#temp_rela.rela_item_no AND c.branch_no = @branch_no
			 AND a.begin_date <= getdate()
			 AND a.end_date   >= getdate()
			 AND a.rule_no='PSI'
             and (substring(b.week, DATEPART(dw, getdate()), 1) = '1')
			 AND b.plan_no = a.plan_no
			 AND c.plan_no = a.plan_no
			 and b.approve_flag = '1'
			 and (b.vip_type = '无' or b.vip_type='Y' or b.vip_type = @card_type)
			 order by b.confirm_date desc ) a)
       where rec_flag ='1' ";
            }
            // Split and paging as in the related-item list, but with up to 10 batches. Five
            // history items can each add 10 alternatives, plus up to 5 promoted history items, so
            // at most 55 rows exist.
            mSql += @"
    end
	update #temp_rela set spec_price = left(spec_flag,charindex('/',spec_flag) - 1),
	       Spec_enddate = right(spec_flag,len(spec_flag) - charindex('/',spec_flag))
	      where not (spec_flag is null)
	select @max_num = max(row_num) from #temp_rela
	--每批@QtyPerBat个，共10批
	if @batch <=0 or @batch > 10 or (@batch - 1) * @QtyPerBat + 1 > @max_num
	   select @batch = 1
	select item_no,rela_item_no,rela_item_name,rela_item_size,rela_unit_no,row_num,max_num = @max_num,sale_price,spec_price,spec_enddate,rec_flag
	 from #temp_rela where (row_num between (@batch - 1) * @QtyPerBat + 1 and  @batch * @QtyPerBat)
	 order by row_num asc
	drop table #temp_his
	drop table #temp_clsitem
	drop table #temp_rela
end ";
            procDic.Add("pr_get_vip_rela_item", mSql);
            // Shop-chosen items from t_rm_item_hot, ordered by order_no. They are joined to
            // t_bd_item_info, so hot items missing there drop out. Unit and price fall back as in
            // the other lists.
            mSql = @"
--获取店家推荐商品列表
--@branch_no：登录机构（或仓库） @QtyPerBat :每批商品个数 @batch：批次
create proc pr_get_hot_reco_item(@branch_no varchar(10),@QtyPerBat int = 5,@batch int = 1 )
WITH ENCRYPTION
as
begin 
  declare @max_num int";
            // Row numbers follow order_no, through IDENTITY on SQL Server 2000 or ROW_NUMBER()
            // otherwise.
            if (SpSpecPromSupp == "0")
            {
                mSql += @"
                    create table #temp_item(row_num int IDENTITY(1, 1) not null,item_no varchar(30) null,
	                item_name varchar(50) null,item_size varchar(50) null,unit_no varchar(50) null,sale_price numeric(16,4) null,
	                spec_price numeric(16,4) null,spec_enddate varchar(255) null,spec_flag varchar(255) null,order_no int null)
	                insert into #temp_item(item_no,item_name,item_size,unit_no,sale_price,order_no)
                    select a.item_no, b.item_name,b.item_size,isnull(un.code_name,b.unit_no),
	                sale_price = isnull(c.sale_price,b.sale_price),a.order_no
	                from t_rm_item_hot a, t_bd_item_info b left join t_bd_base_code un on un.type_no='UN' and b.unit_no = un.code_id  
	                left join t_pc_branch_price c on b.item_no = c.item_no and c.branch_no = @branch_no
	                where a.item_no = b.item_no 
	                order by a.order_no asc";
            }
            else
            {
                mSql += @"
                    create table #temp_item(item_no varchar(30) null,
	                item_name varchar(50) null,item_size varchar(50) null,unit_no varchar(50) null,sale_price numeric(16,4) null,
	                spec_price numeric(16,4) null,spec_enddate varchar(255) null,spec_flag varchar(255) null,order_no int null,row_num int null)
                    insert into #temp_item(item_no,item_name,item_size,unit_no,sale_price,order_no,row_num)
                    select a.item_no, b.item_name,b.item_size,isnull(un.code_name,b.unit_no),
	                sale_price = isnull(c.sale_price,b.sale_price),a.order_no,
	                ROW_NUMBER() OVER(order by a.order_no asc) as row_num
	                from t_rm_item_hot a, t_bd_item_info b left join t_bd_base_code un on un.type_no='UN' and b.unit_no = un.code_id  
	                left join t_pc_branch_price c on b.item_no = c.item_no and c.branch_no = @branch_no
	                where a.item_no = b.item_no 
	                order by a.order_no asc";
            }
            // Whatever the product, this list uses only non-member public PSI plans and the short
            // 'price/end date' flag.
            mSql += @"
	if(select sys_var_value from t_sys_system where sys_var_id='use_Pub_PromIF') = '1'
	begin
	    update #temp_item set spec_flag = ( select a.spec_flag
	    from (SELECT top 1 convert(varchar(20),a.price) +'/' +convert(varchar(10),a.end_date,121) as spec_flag
	    FROM t_pub_plan_flow a, t_pub_plan_master b, t_pub_plan_branch c
		WHERE a.item_no =#temp_item.item_no AND c.branch_no = @branch_no
			 AND a.begin_date <= getdate()
			 AND a.end_date   >= getdate()
			 AND a.rule_no='PSI'
             and (substring(b.week, DATEPART(dw, getdate()), 1) = '1')
			 AND b.plan_no = a.plan_no
			 AND c.plan_no = a.plan_no
			 and b.approve_flag = '1'
			 and (b.vip_type = 'N' or b.vip_type is null or b.vip_type = '无')
			 order by b.confirm_date desc ) a)
	end
    else
    begin ";
            // Fallback special-price source, with the same rules as in the other two list
            // procedures.
            if ("hbposv10/hbposv11/estore10/hbposepro/hbposev9/sxposflag10/okbh11".IndexOf(product_id) >= 0)
            {
                mSql += @"
          update #temp_item  set spec_flag = ( select a.spec_flag
	      from (select top 1 convert(varchar(20),spe.spe_price) +'/' +convert(varchar(10),spe.end_date,121) as spec_flag  
            from t_rm_spec_price spe
            where (spe.branch_no=@branch_no)
            and (spe.item_no=#temp_item.item_no)
	        and spe.special_type='0' and left(spe.other3,2)='PS'
            and (substring(spe.week, DATEPART(dw, getdate()), 1) = '1')
            and (convert(char(10),getdate(),121) between convert(char(10),start_date,121) and convert(char(10),end_date,121)) 
            Order By flow_no desc) a)";
            }
            else
            {
                mSql += @"
        update #temp_item set spec_flag = ( select a.spec_flag
	    from (SELECT top 1 convert(varchar(20),a.price) +'/' +convert(varchar(10),a.end_date,121) as spec_flag
        FROM t_rm_plan_flow a, t_rm_plan_master b, t_rm_plan_branch c
		WHERE a.item_no =#temp_item.item_no AND c.branch_no = @branch_no
			 AND a.begin_date <= getdate()
			 AND a.end_date   >= getdate()
			 AND a.rule_no='PSI'
             and (substring(b.week, DATEPART(dw, getdate()), 1) = '1')
			 AND b.plan_no = a.plan_no
			 AND c.plan_no = a.plan_no
			 and b.approve_flag = '1'
			 and (b.vip_type = 'N' or b.vip_type is null or b.vip_type = '无')
			 order by b.confirm_date desc ) a)";
            }
            // @max_num is the row count rather than max(row_num), and @batch has no upper limit;
            // it resets to 1 only when not positive or when it starts past the last row. Example:
            // with 12 hot items and @QtyPerBat 5, batch 3 returns rows 11 and 12. Batch 4 would
            // start at 16, which is past 12, so it falls back to rows 1 to 5.
            mSql += @"
    end
    update #temp_item set spec_price = left(spec_flag,charindex('/',spec_flag) - 1),
	       Spec_enddate = right(spec_flag,len(spec_flag) - charindex('/',spec_flag))
	      where not (spec_flag is null)
	select @max_num = count(*) from #temp_item
	--每批5个，共5批
	if @batch <=0 or  (@batch - 1) * @QtyPerBat + 1 > @max_num
	   select @batch = 1
	select item_no,item_name,item_size,unit_no,sale_price,spec_price,spec_enddate,row_num,max_num = @max_num
	 from #temp_item where row_num between (@batch - 1) * @QtyPerBat + 1 and  @batch * @QtyPerBat
	 order by row_num asc
	drop table #temp_item
end
";
            procDic.Add("pr_get_hot_reco_item", mSql);
        }
        /// <summary>
        /// 升级用的SQL
        /// </summary>
        public static string upgradeSQL = "";
    }
}
