/*
 * Holds the T-SQL that builds and upgrades the gift-voucher schema and defines its stored
 * procedures, but it only stores this text and never runs it. CreateTbSql creates tables and
 * indexes only when they are missing. upgradeSQL then widens and adds columns on
 * t_pub_gift_certificate. InitProcList fills procDic with one CREATE PROCEDURE script per
 * procedure name. All state is static and shared, and procDic is empty until InitProcList has run.
 * The table script has to run before upgradeSQL and before any procedure is used, because both
 * read or alter the tables it creates.
 */
namespace PubConsole.Gift
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Static and internal, so every caller in the assembly shares one copy of the scripts and of
    /// procDic; there is no per-instance state to set up or dispose.
    /// </summary>
    internal static class InitSQL_Gift
    {
        /// <summary>
        /// Set once by the static initialiser from the local clock, when the class is first
        /// touched, as 24-hour text in year-month-day hour:minute:second order. Later calls to
        /// InitProcList do not refresh it.
        /// </summary>
        public static string builDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        /// <summary>
        /// Starts as an empty string; InitProcList writes its scripts into procDic, not into this
        /// field, so reading it gives no procedure text.
        /// </summary>
        public static string CreateProcSql = "";
        /// <summary>
        /// Every CREATE is guarded by an existence check, so the script can run again on a database
        /// that already has these objects. Tables are looked up by name and type 'U' in sysobjects,
        /// and the two certificate indexes by name in sysindexes. An existing table keeps its old
        /// columns, which is why column changes live in upgradeSQL. The type-branch, extitem and
        /// cnotgift tables each key on the type id plus a second column, so a pair cannot be stored
        /// twice. t_pub_gift_branch is keyed by an identity column, so it accepts repeated
        /// voucher-and-branch pairs.
        /// </summary>
        public static string CreateTbSql = "\r\n--礼券类别\r\nif not exists(select 1 from sysobjects where name='t_pub_gift_class' and type='U')\r\n CREATE TABLE t_pub_gift_class(\r\n\t[gift_class_id] [varchar](4) NOT NULL,\r\n\t[gift_class_name] [varchar](20) NOT NULL,\r\n\t[memo] [varchar](50) NULL,\r\n\tprimary key(gift_class_id)\r\n) ;\r\n--礼券类型\r\nif not exists(select 1 from sysobjects where name='t_pub_gift_type' and type='U')\r\n  CREATE TABLE t_pub_gift_type(\r\n\t[gift_type_id] [varchar](4) NOT NULL,\r\n\t[gift_type_name] [varchar](20) NULL,\r\n\t[type_flag] [char](1) NULL,\r\n\t[gift_range] [varchar](255) NULL,\r\n\t[Gift_cond] [char](1) NULL,\r\n\t[Gift_sum] [numeric](16, 2) NULL,\r\n    [not_giftflag] [varchar](1) NOT NULL  default('0'),\r\n\t[not_promotion_item] [varchar](1) NULL,\r\n\t[gift_class_id] [varchar](4) NULL,\r\n\t[gift_type] [char](1) NOT NULL default('0'),\r\n\t[iorgi_flag] [char](1) NULL,\r\n\t[double_use] [char](1) NULL,\r\n\t[not_spec_item] [varchar](1) NULL,\r\n\t[vipsale_ispv] [char](1) NULL,\r\n\t[keep_send_lqorgift] [char](1) NOT NULL  default('0'),\r\n\t[everyday_usernum] [int] NULL,\r\n    PRIMARY KEY (gift_type_id)\r\n) ;\r\nif not exists(select 1 from sysobjects where name='t_pub_gift_type_branch' and type='U')\r\n  CREATE TABLE t_pub_gift_type_branch(\r\n\t[gift_type_id] [varchar](4) NOT NULL,\r\n\t[use_branch] [varchar](6) NOT NULL,\r\nPRIMARY KEY ([gift_type_id],[use_branch])\r\n);\r\nif not exists(select 1 from sysobjects where name='t_pub_gift_type_extitem' and type='U')\r\n  CREATE TABLE t_pub_gift_type_extitem(\r\n\t[gift_type_id] [varchar](4) NOT NULL,\r\n\t[item_no] [varchar](20) NOT NULL,\r\nPRIMARY KEY ([gift_type_id],[item_no])\r\n);\r\nif not exists(select 1 from sysobjects where name='t_pub_gift_type_cnotgift' and type='U')\r\n  CREATE TABLE t_pub_gift_type_cnotgift(\r\n\t[gift_type_id] [varchar](4) NOT NULL,\r\n\t[gift_type_no] [varchar](4) NOT NULL,\r\n   PRIMARY KEY ([gift_type_id],[gift_type_no])\r\n);\r\nif not exists(select 1 from sysobjects where name='t_pub_gift_certificate' and type='U')\r\n  CREATE TABLE t_pub_gift_certificate(\r\n\t[giftcert_no] [char](20) NOT NULL,\r\n\t[gift_type] [char](4) NULL,\r\n\t[gift_money] [numeric](18, 2) NULL,\r\n\t[oper_id] [char](6) NULL,\r\n\t[oper_date] [datetime] NULL,\r\n\t[status] [char](1) NULL,\r\n\t[begin_date] [datetime] NULL,\r\n\t[end_date] [datetime] NULL,\r\n    [send_branch] [char](6) NULL,\r\n\t[flow_no] [varchar](30) NULL,\r\n\t[pay_oper] [char](6) NULL,\r\n\t[pay_date] [datetime] NULL,\r\n\t[pay_branch] [char](6) NULL,\r\n\t[card_id] [varchar](20) NULL,\r\n    [vmplan_no] [varchar](20) NULL,\r\n    [sale_flow_no] [varchar](30) NULL,\r\n    [bag_no] [varchar](20) NULL,\r\n    [Savelist_flowno] [varchar](20) NULL,\r\n\t[memo] [varchar](255) NULL,\r\n\t[memo1] [varchar](255) NULL,\r\n\tprimary key (giftcert_no)\r\n);\r\nif not exists(select 1 from sysindexes where [name]='t_pub_gift_card_id_index')\r\n   CREATE NONCLUSTERED INDEX [t_pub_gift_card_id_index] ON [dbo].[t_pub_gift_certificate] ([card_id]);\r\nif not exists(select 1 from sysindexes where [name]='t_pub_gift_type_index')\r\n   CREATE NONCLUSTERED INDEX [t_pub_gift_type_index] ON [dbo].[t_pub_gift_certificate] ([gift_type]);\r\n--列设置表\r\nif not exists(select 1 from sysobjects where name='t_pub_sys_columns' and type='U')\r\n   CREATE TABLE [dbo].t_pub_sys_columns(\r\n\t[frm_id] [varchar](100) NOT NULL,\r\n\t[table_id] [smallint] NOT NULL,\r\n\t[oper_id] [char](6) NOT NULL,\r\n\t[frm_name] [varchar](100) NULL,\r\n\t[oper_date] [datetime] NULL,\r\n\t[page_size] [int] NULL,\r\n\t[def_page_size] [int] NULL,\r\n\t[col_id] [varchar](1000) NULL,\r\n\t[col_order] [varchar](200) NULL,\r\n\t[col_name] [varchar](1500) NULL,\r\n\t[col_flag] [varchar](200) NULL,\r\n\t[col_format] [varchar](200) NULL,\r\n\t[col_defname] [varchar](1500) NULL,\r\n\t[col_width] [varchar](1000) NULL,\r\n\t[col_defwidth] [varchar](1000) NULL,\r\n\t[col_visible] [varchar](200) NULL,\r\n\t[col_defvisible] [varchar](200) NULL,\r\n\t[col_print] [varchar](200) NULL,\r\n\tprimary key([frm_id],[table_id],[oper_id])\r\n) ;\r\n\r\nif not exists(select 1 from sysobjects where name='t_pub_gift_branch' and type='U')\r\nCREATE TABLE t_pub_gift_branch(\r\n\t[flow_id] [decimal](16, 0) IDENTITY(1,1) NOT NULL,\r\n\t[Gift_no] [varchar](20) NOT NULL,\r\n\t[Gift_flow] [varchar](20) NOT NULL,\r\n\t[Gift_branch] [varchar](6) NOT NULL,\r\n\t[Use_branch] [varchar](6) NOT NULL,\r\n\tprimary key([flow_id])\r\n);\r\n";
        /// <summary>
        /// Maps each procedure name to the full text of its CREATE PROCEDURE script, and the key
        /// always equals the name inside the script. Each value is a single CREATE PROCEDURE with
        /// only comments before it, and T-SQL requires such a statement to be alone in its batch.
        /// So the values have to be sent one per batch, not joined into one. CREATE also fails when
        /// a procedure with that name already exists in the database.
        /// </summary>
        public static Dictionary<string, string> procDic = new Dictionary<string, string>();
        /// <summary>
        /// Public and writable; it starts as true, and no member of this class reads or sets it
        /// afterwards.
        /// </summary>
        public static bool NeedReExec = true;
        /// <summary>
        /// Each change is guarded so that a second run does nothing. card_id is widened to
        /// varchar(50) only while syscolumns reports a length of 20 or less. A table made by
        /// CreateTbSql has varchar(20), so 20 &lt;= 20 triggers the alter; afterwards the length is
        /// 50 and the test fails. pay_amt and source_type are added only when absent, and
        /// source_type gets default '0'. The script alters t_pub_gift_certificate, so it has to run
        /// after CreateTbSql has created that table.
        /// </summary>
        public static string upgradeSQL = "\r\n\t\tif (select length from syscolumns where id= OBJECT_ID('t_pub_gift_certificate') and name = 'card_id') <= 20\r\n        begin\r\n\t        alter table t_pub_gift_certificate alter column card_id varchar(50) null\r\n        end;\r\n\r\n\t\tif not exists (select * from syscolumns where id = object_id ('t_pub_gift_certificate') and name = 'pay_amt' )\r\n\t\tbegin\r\n\t\t\talter table t_pub_gift_certificate add pay_amt numeric(18, 4) null;\r\n\t\tend;\r\n\r\n        if not exists (select * from syscolumns where id = object_id ('t_pub_gift_certificate') and name = 'source_type' )\r\n        begin\r\n\t        alter table t_pub_gift_certificate add source_type char(1) default('0');\r\n        end;";

        /// <summary>
        /// Empties procDic and refills it with eleven scripts in a fixed order; no database is
        /// touched here. Besides the tables from CreateTbSql, the scripts use t_bd_item_info,
        /// t_bd_item_multi_unit, t_bd_branch_info, t_rm_vip_info, wxsf_gift_cert_item and
        /// t_sys_operator_log, plus the functions fn_sxstr_tab, fn_sxstr_cls and fn_sxstr_brand.
        /// None of these is created by this class, so all of them must exist before the procedures
        /// are called.
        /// </summary>
        public static void InitProcList()
        {
            // One buffer is reused for every script. Each Add stores the value str holds at that
            // moment. Because .NET strings are immutable, assigning the next script to str leaves
            // the entries already stored unchanged.
            string str;
            // Dictionary.Add throws ArgumentException when the key is already present. Clearing
            // first is what lets InitProcList be called more than once without failing on the
            // first name.
            procDic.Clear();

            //--返回会员可用礼券列表
            //--@card_id：会员ID
            str = @"
            --返回会员可用礼券列表
            --@card_id：会员ID
            create proc pr_Pub_VipGiftCertQuery(@card_id varchar(40))
            WITH ENCRYPTION
            as
            begin
               SELECT giftcert_no,gift_type,gift_money,begin_date,end_date
                FROM t_pub_gift_certificate
                where card_id = @card_id and status = '1' 
                and GETDATE() between begin_date and end_date
            end;";
            // The script above lists a member's usable vouchers: those with status '1' whose
            // begin_date and end_date window contains the current moment, both ends included. It
            // compares full datetimes, so a voucher whose end_date is midnight at the start of a
            // day is already excluded at 10:00 that day. pr_pub_wxsf_use_certificate_query
            // compares dates only and would still accept that voucher at 10:00. A NULL card_id
            // matches no row and returns an empty set with the same five columns.
            procDic.Add("pr_Pub_VipGiftCertQuery", str);

            //--返回礼券类别
            str = @"
            --返回礼券类别
            create proc pr_Pub_GiftClass_query(@gift_class_id varchar(4))
            WITH ENCRYPTION
            as
            begin
	            if LEN(@gift_class_id) = 0
		            set @gift_class_id = '%'
               SELECT gift_class_id,gift_class_name,memo
                FROM t_pub_gift_class
                where gift_class_id like @gift_class_id
            end;";
            // An empty id becomes '%', so the LIKE returns every class; an id of only spaces does
            // too, because LEN ignores trailing blanks. Any other value is used as a LIKE pattern:
            // '01' returns only that class, while '0%' returns every class whose id starts with 0.
            // A NULL id makes LEN return NULL, skips the replacement, and matches nothing, so the
            // result is an empty set.
            procDic.Add("pr_Pub_GiftClass_query", str);

            //--返回礼券类型
            str = @"
            --返回礼券类型
            create proc pr_Pub_GiftType_query(@gift_type_id varchar(4))
            WITH ENCRYPTION
            as
            begin
               if len(@gift_type_id) = 0 
	              set @gift_type_id = '%'
               SELECT gift_type_id,--类型编码
		            gift_type_name,--类型名称
		            type_flag,	--0 通用,1 品类,2 品牌,3 商品
		            gift_range, --券范围
		            Gift_cond,	--券使用条件 按金额 1/按数量 2
		            Gift_sum,	--买满X个可用
		            not_giftflag, --不可与其他礼券同时使用
		            not_promotion_item,--不可购买促销商品
		            gift_class_id, --类别编码
		            gift_type,--0 代金券，1折扣券
		            iorgi_flag, --前台使用此类型礼券付款时，商品恢复原价
		            double_use, --翻倍使用
		            not_spec_item, --不可购买特价商品（售价小于原价即认为特价）
		            vipsale_ispv, --如为会员消费，则恢复会员价
		            keep_send_lqorgift,--保留销售单中赠送的礼券及赠品
		            everyday_usernum --每会员每天可使用礼券X张
                FROM t_pub_gift_type 
                where gift_type_id like @gift_type_id
            end;";
            // Uses the same empty-to-'%' rule and LIKE matching as the class query and returns
            // every setting column of each matching type. The two wxsf voucher checks further down
            // read type_flag, gift_range, Gift_cond, Gift_sum and gift_type from this same table.
            // Changing what a column value means here also changes how those procedures accept or
            // describe vouchers.
            procDic.Add("pr_Pub_GiftType_query", str);

            // Issues one voucher. The duplicate-number check and the type-exists check run before
            // the transaction starts, and each ends the call with one row whose result is '0' and
            // whose message names the offending value. Only when both pass does the insert run
            // inside the transaction. Every path returns exactly one row with result '1' or '0'
            // and a message, so callers read that row rather than the procedure's return value.
            str = @"
            --礼券添加
            --@giftcert_no：券号
            --@gift_type:券类型
            --@gift_money:券面值/折扣
            --@oper_id:操作员ID
            --@begin_date:起始日期
            --@end_date:截止日期
            --@send_branch:发送门店
            --@card_id:会员ID
            --@vmplan_no:会员营销方案号
            --@sale_flow_no:销售流水号
            --@bag_no:券包号
            --@Savelist_flowno:储值流水号
            --@memo:备注
            create proc pr_Pub_GiftCertAdd(
	            @giftcert_no char(20),
	            @gift_type char(4),
	            @gift_money numeric(18,2),
	            @oper_id char(6),
	            @begin_date datetime,
	            @end_date datetime,
	            @send_branch char(6),		
	            @card_id varchar(20),
	            @vmplan_no varchar(20),
	            @sale_flow_no varchar(30),
	            @bag_no varchar(20),
	            @Savelist_flowno varchar(20),
	            @memo varchar(255)
            )
            WITH ENCRYPTION
            as
            begin
	
	            if exists(select 1 from t_pub_gift_certificate where giftcert_no=@giftcert_no)
	            begin
		            select '0' AS [result],'礼券号码['+@giftcert_no+']已经存在，添加失败' AS [message]
		            return 
	            end
	
	            if not exists(select 1 from t_pub_gift_type where gift_type_id = @gift_type)
	            begin
		            select '0' AS [result],'礼券类型['+@gift_type+']不存在，添加失败' AS [message]
		            return 
	            end
	
	            set xact_abort on 
	            BEGIN TRANSACTION
	
               INSERT INTO t_pub_gift_certificate
		               (giftcert_no,gift_type,gift_money,oper_id,oper_date,
		               status,begin_date,end_date,send_branch,flow_no,
		               pay_oper,pay_date,pay_branch,card_id,vmplan_no,
		               sale_flow_no,bag_no,Savelist_flowno,memo,memo1)
	             VALUES
		               (@giftcert_no,@gift_type,@gift_money,@oper_id,getdate(),
		               '1',@begin_date,@end_date,@send_branch,NULL,
		               NULL,NULL,NULL,@card_id,@vmplan_no,
		               @sale_flow_no,@bag_no,@Savelist_flowno,@memo,NULL)
	            if @@error<>0 
		            begin 
			            rollback tran 
			            select '0' AS [result],'礼券添加失败' AS [message]
			            return 
		            end
		            else   
		            begin 
			            commit tran 
			            select '1' AS [result],'礼券添加成功' AS [message]
			            return 
		            end		   
			   
            end;";
            // The new row always starts in status '1', with oper_date taken from the server clock.
            // flow_no, pay_oper, pay_date, pay_branch and memo1 are left NULL; the redeem
            // procedures fill those payment columns later. Per the parameter notes, gift_money
            // holds either a face value or a discount, depending on the type.
            procDic.Add("pr_Pub_GiftCertAdd", str);

            // @optType selects one of three updates. '0' redeems by voucher number: it sets status
            // '2' and the payment columns from the parameters and the server clock, without
            // checking the current status. '1' ignores @giftcert_no and sets status '4' on every
            // voucher whose savelist_flowno equals @flow_no and that is still in status '1', so
            // one call can void several vouchers. '2' puts a voucher back to status '1', sets
            // flow_no, pay_oper and pay_branch to empty strings and sets pay_date to NULL.
            str = @"
            create proc pr_Pub_GiftCertUse(
	            @optType char(1),
	            @giftcert_no char(20),
	            @flow_no varchar(30),
	            @pay_oper char(6),
	            @pay_branch char(6),
	            @memo varchar(255)
            )
            WITH ENCRYPTION
            as
            begin
	            if @optType = '0'
	            UPDATE t_pub_gift_certificate SET status = '2', flow_no = @flow_no, pay_oper = @pay_oper, pay_date = GETDATE(), pay_branch = @pay_branch,memo = @memo WHERE giftcert_no = @giftcert_no
	            else if @optType = '1'
	            UPDATE t_pub_gift_certificate SET status = '4', memo = @memo
                                    WHERE savelist_flowno = @flow_no AND status = '1'
	            else if @optType = '2'					
	            UPDATE t_pub_gift_certificate SET status = '1', flow_no = '', pay_oper = '', pay_date = null, pay_branch = '',memo = @memo WHERE giftcert_no = @giftcert_no
	
	            if @@error<>0 or @@rowcount = 0
		            select '0' AS [result],'可能礼券已被删除或状态已发生变化!' AS [message]
	            else
		            select '1' AS [result],'礼券核销成功' AS [message]	
            end;";
            // The final check treats zero updated rows the same as an error. For example, option
            // '0' with a number that is not in the table, or option '1' when no status-'1' voucher
            // carries that savelist flow number, returns result '0' with the deleted-or-changed
            // message. @@error and @@rowcount are read in the same IF, so both still describe the
            // UPDATE. Every call ends with one result row holding result and message.
            procDic.Add("pr_Pub_GiftCertUse", str);


            /*
              此过程用于礼券中台原路退线上订单礼券状态更新,
              当启用礼券中台的情况下,由标准产品pr_wxsf_orderback_return_giftcert调用
            */
            str = @"
            /*
              此过程用于礼券中台原路退线上订单礼券状态更新,
              当启用礼券中台的情况下,由标准产品pr_wxsf_orderback_return_giftcert调用
            */
            CREATE PROCEDURE pr_pub_wxsf_orderback_return_giftcert
            (
	            @orderno VARCHAR(50),		--线上订单号
	            @giftcert_no VARCHAR(50),	--礼品号
	            @code CHAR(1) OUT,			--（0：失败  1：成功）
	            @message VARCHAR(100) OUT	--（失败message）
            )	
            WITH encryption
            AS 
            BEGIN
	            /*
	            --[status]:1 可用；2 已用；4 作废 3不可用 0 搁置5已过期
	            */
	            --SET XACT_ABORT ON
	            BEGIN TRANSACTION
	            IF @giftcert_no = '' OR @giftcert_no IS NULL
	            BEGIN
		            IF exists (SELECT 1 FROM t_pub_gift_certificate WHERE flow_no = @orderno)
		            BEGIN
			            update t_pub_gift_certificate 
			            set [status]='1',pay_oper= null,pay_date=null,flow_no=null,pay_branch=null,memo1=null
			            WHERE flow_no=@orderno  			
			            IF @@ERROR <> 0
			            BEGIN
				            SET @message = '更新礼券状态失败，请检查['+@orderno+']单是否使用了礼券!'
				            GOTO my_err
			            END
		            END		 
	            END
	            ELSE
	            BEGIN
		            update t_pub_gift_certificate 
		            set [status]='1',pay_oper= null,pay_date=null,flow_no=null,pay_branch=null,memo1=null
		            WHERE flow_no=@orderno 
		            AND giftcert_no = @giftcert_no		
		            IF @@ERROR <> 0
		            BEGIN
			            SET @message = '更新礼券状态失败，请检查['+@orderno+']单是否使用了礼券['+@giftcert_no+']!'
			            GOTO my_err
		            END
	            END
	
	            COMMIT TRANSACTION
	            SET @code = '1'
	            SET @message = '处理礼券成功！'	
	            RETURN
	
	            my_err:
		            ROLLBACK TRANSACTION
		            SET @code = '0'
		            RAISERROR(@message,16,1)
		            RETURN
            END;
            ";
            // The script above undoes online-order redemptions for a refund. With an empty or NULL
            // @giftcert_no it resets every voucher whose flow_no equals the order number;
            // otherwise it resets only that voucher on that order. Reset means status '1' and NULL
            // pay_oper, pay_date, flow_no, pay_branch and memo1, whatever the previous status was.
            // If nothing matches, no row changes, but the call still commits and returns @code
            // '1'. On an update error it jumps to my_err, rolls back, sets @code '0' and raises
            // @message at severity 16.
            procDic.Add("pr_pub_wxsf_orderback_return_giftcert", str);


            // Checks one member voucher against an online sale and, if it passes, marks it used
            // and returns n_status '1'. Checks run in a fixed order, and the first failure returns
            // one row with n_status '2' and the reason in the error column. The order is: voucher
            // not on this card, status not '1', outside its dates, branch refused, type missing,
            // discount type, no matching sale lines, threshold not met. Dates are compared as
            // 10-character yyyy-mm-dd text, so the whole end day counts. Type flags outside '0' to
            // '4' skip the sale checks.
            str = @"
            --功能:线上使用会员礼券
            create proc pr_pub_wxsf_use_certificate_query--礼券发放信息查询
            (  
	            @giftcert_no char(20),	--礼券号码
	            @flow_no char(18),		--礼券使用 单号
	            @card_id varchar(20),	--礼券发放会员卡号
	            @pay_oper char(6),		--券使用操作人
	            @pay_branch char(6),	--券使用门店
	            @sale_flow varchar(255) --以(货号,数量,金额|)形式；将销售单商品一条条拼接 例: 01001,1.00,5.00|
            )
            as
            begin
	            declare
		                @n_gift_type	char(4),	  --券类别
		                @n_gift_money	numeric(16,2),--券面值
		                @n_oper_id		char(6),	--券发放人
		                @n_oper_date	datetime,	--礼券发放日期
		                @n_status		char(1),	--券状态，1:成功 ;2:失败
		                @n_begin_date	datetime,	--券发放日期
		                @n_end_date		datetime,	--券有效期截止日期
		                @n_send_branch	char(6),	--券发放门店
		                @n_pay_oper		char(6),	--券使用操作人
		                @n_flow_no		char(18),	--礼券使用单号
		                @n_pay_date		datetime,	--券使用日期
		                @n_pay_branch	char(6),	--券使用门店
		                @n_card_id		varchar(20),	--礼券发放会员卡号
		                @n_type_flag	char(1),	--礼券类型
		                @n_gift_range	varchar(255), --礼券范围
		                @n_gift_cond	char(1),	--使用条件
		                @n_gift_sum		numeric(16,2),--买满数量/金额		

		                @para			varchar(255),		--拆分单条记录
		                @pos			int,
		                @pos_old		int,
		                @pos1			int,
		                @pos2			int,
		                @start			int,
		                @item_no		varchar(20),		--商品编码		
		                @item_qty		numeric(16,2),	--商品数量
		                @item_money		numeric(16,2),	--商品金额
		                @item_clsno		varchar(20),	--商品类别	
		                @item_brand		varchar(20),	--商品品牌
		                @count			int,				--统计个数
		                @sum_qty		numeric(16,2),	--单笔总数量
		                @sum_amt		numeric(16,2),	--单笔总金额
		                @error			varchar(50),		--返回信息
		                @n_gift_type_flag	char(1)		--zhaoliu 20180320 券类型 0.代金券 1.折扣券
	
	            --临时表
	            CREATE TABLE #sale_item(
		            Id bigint IDENTITY(1,1) NOT NULL,	
		            item_no	   varchar(20) NULL,	 
		            item_clsno varchar(20) NULL,
		            item_brand varchar(20) NULL,
		            qty			numeric(18, 4) NULL,	
		            amount		numeric(18, 4) NULL
	            )	

	            if @giftcert_no is null set @giftcert_no = ''
	            if @card_id is null set @card_id = ''
	            if @flow_no is null set @flow_no = ''
	            if @sale_flow is null set @sale_flow = ''

	            set @n_pay_date = GETDATE()	--当前系统时间
	            set @n_status = ''	--券使用状态返回值		
	

	            if exists(select 1 from t_pub_gift_certificate with(nolock) where card_id = @card_id and giftcert_no = @giftcert_no)
	            begin
		            if exists(select 1 from t_pub_gift_certificate with(nolock) where card_id = @card_id and giftcert_no = @giftcert_no and status ='1')
		            begin
			            if exists(select 1 from t_pub_gift_certificate with(nolock) where card_id = @card_id and giftcert_no = @giftcert_no and 
												            status ='1' and (convert(char(10),@n_pay_date,121) between convert(char(10),begin_date,121) and convert(char(10),end_date,121)))
			            begin
				            if @pay_branch is null set @pay_branch = ''
				            if @pay_oper is null set @pay_oper = ''

				            --对使用门店的权限判断--begin
				            if @pay_branch <> '' and exists(select 1 from t_pub_gift_branch where Gift_no = @giftcert_no)
				            begin
					            if not exists(select 1 from t_pub_gift_branch with(nolock) where Gift_no = @giftcert_no and (use_branch = @pay_branch or use_branch = 'ALL'))--如果有使用门店范围
					            begin
						            set @error = '该门店没有此礼券的使用权限'
						            set @n_status = '2'
						            select @n_status as n_status,@error as error 
						            return
					            end
				            end
				            --对使用门店的权限判断--end

				            --对礼券的类型判断 begin
				            select @n_gift_type = gift_type from t_pub_gift_certificate with(nolock) where giftcert_no = @giftcert_no--查出该券号的[券类别]
				            if exists(select 1 from t_pub_gift_type with(nolock) where gift_type_id = @n_gift_type )
				            begin
					            --取出 该券类别的设置项：type_flag:券范围,gift_range:券使用范围,Gift_cond 券使用条件,Gift_sum 买满数量/金额 ，gift_type 券类型
					            select @n_type_flag = type_flag ,@n_gift_range =gift_range ,@n_gift_cond = Gift_cond ,@n_gift_sum = Gift_sum,@n_gift_type_flag = gift_type
					            from t_pub_gift_type with(nolock) where gift_type_id = @n_gift_type 
					
					            --zhaoliu 20180320
					            if @n_gift_type_flag = '1' 
					            begin
						            set @error = '暂无法使用折扣券'
						            set @n_status = '2'
						            select @n_status as n_status ,@error as error
						            return
					            end	
					
					            ------@n_type_flag	'0'--[通用券]	'1'--[品类券]	'2'--[品牌券]	'3'--[单品券]	'4'--[计次项目]   //sunqi 20210303 210222-143440
					            if @n_type_flag = '0' or @n_type_flag = '1' or @n_type_flag = '2' or @n_type_flag = '3' or @n_type_flag = '4'
					            begin
								
						            set @count = 0
						            set @item_qty = 0
						            set @item_money = 0
						            set @pos = CHARINDEX('|',@sale_flow)
						            set @pos_old = 0
						
						            while @pos > 1 --分割数据符号|(1)
						            begin
							            if @pos_old = 0		--拆出单条记录
								            set @para = SUBSTRING(@sale_flow,1 ,@pos - 1) 
							            else
								            set @para = SUBSTRING(@sale_flow,@pos_old + 1 ,@pos - @pos_old - 1) 
							
							            set @pos1 = CHARINDEX(',',@para)
							
							            if  @pos1 > 1 --字段分隔符号,(2)
							            begin
								            set @pos2 = CHARINDEX(',',@para,@pos1 + 1)
								            set @item_no = SUBSTRING(@para,1,@pos1 - 1)
								            set @item_qty = cast(SUBSTRING(@para,@pos1 + 1 ,@pos2 - @pos1 - 1) as numeric(16,2))
								            set @item_money = cast(SUBSTRING(@para,@pos2 + 1,datalength(@para) - @pos2) as numeric(16,2))
								
								            select @item_clsno = null,@item_brand = null
								            if len(@item_no)>0
								            begin
									            SELECT @item_clsno = item_clsno,@item_brand = item_brand FROM t_bd_item_info with(nolock) 
									            left join 	t_bd_item_multi_unit on t_bd_item_info.item_no = t_bd_item_multi_unit.unit_id
									            WHERE t_bd_item_info.item_no = @item_no or t_bd_item_multi_unit.item_no = @item_no
									
									            insert into #sale_item(item_no,item_clsno,item_brand,qty,amount)
									            values(@item_no,@item_clsno,@item_brand,@item_qty,@item_money)
								            end
							            end
							            else
							            begin
								            set @error = '数据格式提供错误'
								            set @n_status = '2'
								            select @n_status as n_status,@error as error
								            return
							            end

							            set @pos_old = @pos
							            set @start = @pos + 1
							            set @pos = CHARINDEX('|',@sale_flow,@start)--查找下一个
						            end 

						            if @n_type_flag = '0' or @n_type_flag = '4' --通用券
						            begin
							            select @count = count(1),@sum_qty = sum(qty),@sum_amt = sum(amount) from #sale_item
						            end 
						            if @n_type_flag = '1' --品类券
						            begin
							            select @count = count(1),@sum_qty = sum(qty),@sum_amt = sum(amount) from #sale_item 
							            where #sale_item.item_clsno in(select rangeno from dbo.fn_sxstr_tab(@n_gift_range))
						            end 
						            if @n_type_flag = '2' --品牌券
						            begin
							            select @count = count(1),@sum_qty = sum(qty),@sum_amt = sum(amount) from #sale_item 
							            where #sale_item.item_brand in(select rangeno from dbo.fn_sxstr_tab(@n_gift_range))
						            end 
						            if @n_type_flag = '3' --商品券
						            begin
							            select @count = count(1),@sum_qty = sum(qty),@sum_amt = sum(amount) from #sale_item 
							            where #sale_item.item_no in(select rangeno from dbo.fn_sxstr_tab(@n_gift_range))
						            end 
						
						            --满足条件记录
						            if @count <= 0 
						            begin
							            set @error = '不满足礼券使用条件'
							            set @n_status = '2'
							            select @n_status as n_status ,@error as error
							            return
						            end	
						            --判断券是否可用 按买满金额/数量可用
			
						            if isnull(@n_gift_sum,0) > 0 
						            begin
							            if @n_gift_cond = '1' 
							            begin
								            if isnull(@n_gift_sum,0) > @sum_amt 
								            begin
									            set @error = '不满足礼券使用条件'
									            set @n_status = '2'
									            select @n_status as n_status ,@error as error
									            return
								            end
							            end 
							            else
							            begin
								            if isnull(@n_gift_sum,0) > @sum_qty 
								            begin
									            set @error = '不满足礼券使用条件'
									            set @n_status = '2'
									            select @n_status as n_status,@error as error
									            return
								            end 
							            end 	 
						            end 
					            end					
				            end
				            else
				            begin
					            set @error = '礼券的券类别不存在'
					            set @n_status = '2'
					            select @n_status as n_status,@error as error
					            return 
				            end
				            --对礼券的类型判断 end

				            --礼券使用后更新表 
				            update t_pub_gift_certificate 
				            set status ='2',flow_no = @flow_no,pay_date = @n_pay_date,pay_oper = @pay_oper,pay_branch = @pay_branch
				            where card_id = @card_id and giftcert_no = @giftcert_no and status ='1'
				            if @@rowcount = 0
				            begin
					            set @error = '礼券已使用'
					            set @n_status = '2'
					            select @n_status as n_status,@error as error
					            return
				            end
				
				            set @n_status = '1'
				            select @n_status as n_status,'礼券使用成功' as error
				            return	
			            end
			            else
			            begin
				            set @error = '礼券不在使用有效期内'
				            set @n_status = '2'
				            select @n_status as n_status,@error as error
				            return
			            end
		            end
		            else
		            begin
			            set @error = '礼券已使用'
			            set @n_status = '2'
			            select @n_status as n_status,@error as error
			            return
		            end
	            end
	            else
	            begin
		            set @error = '礼券不存在或不属于此会员卡'
		            set @n_status = '2'
		            select @n_status as n_status,@error as error
		            return
	            end
                drop table #sale_item
            end
            ";
            // @sale_flow is split on '|' into records, and each record on ',' into item, quantity
            // and amount. For '01001,1.00,5.00|02002,2,8.5|', the first '|' is at 16, so para is
            // '01001,1.00,5.00'; its commas at 6 and 11 give item 01001, qty 1.00 and amount 5.00.
            // Text after the last '|' is never read, so an empty or NULL sale yields no lines and
            // the voucher is refused. The branch check uses only t_pub_gift_branch. Gift_sum is
            // compared with the matched amount when Gift_cond is '1', otherwise with quantity:
            // with Gift_sum 100, 95 fails and 100 passes.
            procDic.Add("pr_pub_wxsf_use_certificate_query", str);

            // @oper_type 'C' returns one row of three counts for a card, 'G' returns detail rows,
            // and any other value returns nothing. Both modes join t_rm_vip_info on card_id, so
            // vouchers of a card with no member row never appear. Both also leave out types whose
            // gift_type is '1'. Status-'1' vouchers are split by end_date against the current
            // moment: later counts as unused, earlier as expired, and a voucher ending at exactly
            // that moment is in neither. card_id and oper_id are trimmed first; @begin_date and
            // @end_date are never read.
            str = @"
            --功能:会员画像
            create proc pr_pub_wxsf_vip_course
            (  
	            @oper_type	char(1),		--C.礼券使用情况(张数)  G.礼券使用情况明细	
	            @begin_date	datetime,		--预留
	            @end_date	datetime,		--预留
	            @oper_id	varchar(4),		--营销员编码
	            @card_id	varchar(20)		--会员卡号
            )
            as
            begin
	            set nocount on -- 

	            declare		@oper_date_gi	datetime,
				            @birthday		datetime,
				            @cur_birthday	datetime,
				            @li_year		int,
				            @li_dfmonth		int,
				            @li_month		int,
				            @li_day			int,
				            @vip_age		varchar(50),
				            @vip_birthday	varchar(50)
					
	            set @card_id = LTRIM(RTRIM(@card_id)) 
	            set @oper_id = LTRIM(RTRIM(@oper_id)) 
 
	
	            declare		@li_use			int,
				            @li_notuse		int,
				            @li_past		int

	            if @oper_type = 'C'		--C.礼券使用情况
	            begin
		            select @li_use = isnull(count(1),0) from t_pub_gift_certificate g with(nolock),t_rm_vip_info v with(nolock),t_pub_gift_type t with(nolock) 
			            where g.card_id = v.card_id and g.gift_type = t.gift_type_id and status= '2' and g.card_id=@card_id and isnull(v.oper_id,'') like @oper_id and t.gift_type <> '1'
		            select @li_notuse = isnull(count(1),0) from t_pub_gift_certificate g with(nolock),t_rm_vip_info v with(nolock),t_pub_gift_type t with(nolock)  
			            where g.card_id = v.card_id and g.gift_type = t.gift_type_id and status= '1' and end_date > getdate() and 
				              g.card_id=@card_id and isnull(v.oper_id,'') like @oper_id and t.gift_type <> '1'
		            select @li_past = isnull(count(1),0) from t_pub_gift_certificate g with(nolock),t_rm_vip_info v with(nolock),t_pub_gift_type t with(nolock) 
			            where g.card_id = v.card_id and g.gift_type = t.gift_type_id and status= '1' and end_date < getdate() and g.card_id=@card_id and isnull(v.oper_id,'') like @oper_id and t.gift_type <> '1'

		            select @li_use as use_num,		--已使用张数
			               @li_notuse as not_usenum,--未使用张数
			               @li_past	as past_num		--已过期张数 
	            end

	            if @oper_type = 'G'		--G.礼券使用情况明细
	            begin
		            select x.giftcert_no,		--券号
			               t.gift_type_name, ---券类型名称
			               x.gift_money,		--券面额
			               x.begin_date,		--有效期始
			               x.end_date,			--有效期止
			               x.status,			--状态
			               (case when isnull(gift_sum,0)>0 then (case gift_cond when '1' then '买满'+cast(gift_sum as varchar(10))+'元' else '买满'+cast(gift_sum as varchar(10))+'件' end   ) 
				            else '' end) as Gift_sum,  --金额/数量限制
			               (case when isnull(gift_range,'')<>'' then (case type_flag when '1' then '购买类别('+dbo.fn_sxstr_cls(gift_range,'1')+')' when '2' then '购买品牌('+dbo.fn_sxstr_cls(gift_range,'2')+')' 
					            when '3' then '购买商品('+dbo.fn_sxstr_cls(gift_range,'3')+')' else '全场' end ) else '全场' end) as 	gift_range --券类别/品牌/商品限制
		            from(	
		            select g.giftcert_no,g.gift_type,g.gift_money,g.begin_date,g.end_date,g.oper_date,'已使用' as status 
		            from t_pub_gift_certificate g with(nolock),t_rm_vip_info v with(nolock) 
		            where g.card_id = v.card_id and status= '2' and g.card_id like @card_id and isnull(v.oper_id,'') like @oper_id
		            union all
		            select g.giftcert_no,g.gift_type,g.gift_money,g.begin_date,g.end_date,g.oper_date,'未使用' as status 
		            from t_pub_gift_certificate g with(nolock),t_rm_vip_info v with(nolock) 
		            where g.card_id = v.card_id and status= '1' and end_date > getdate() and g.card_id like @card_id and isnull(v.oper_id,'') like @oper_id
		            union all
		            select g.giftcert_no,g.gift_type,g.gift_money,g.begin_date,g.end_date,g.oper_date,'已过期' as status
		            from t_pub_gift_certificate g with(nolock),t_rm_vip_info v with(nolock)  
		            where g.card_id = v.card_id and status= '1' and end_date < getdate() and g.card_id like @card_id and isnull(v.oper_id,'') like @oper_id
		            ) x,t_pub_gift_type t with(nolock)
		            where x.gift_type = t.gift_type_id and t.gift_type <> '1'
		            order by status
	            end

	            set nocount off --
            end
            ";
            // In 'C', all three counts match isnull(v.oper_id,'') LIKE @oper_id, so with @oper_id
            // '%' each of them matches every operator.
            // In 'G', the card is also matched with LIKE. With Gift_sum 100 and Gift_cond
            // '1', a detail row's condition reads '买满100.00元'; any other Gift_cond gives '件'. Type
            // flags 1 to 3 get a range label from fn_sxstr_cls, and all others get '全场'. Rows are
            // sorted by the status label text.
            procDic.Add("pr_pub_wxsf_vip_course", str);


            // Marks a member voucher used by an online order. The log row is inserted first, and
            // nothing here rolls it back, so a call whose update fails still leaves its log entry.
            // The update touches only a voucher that is still status '1' and belongs to @card_id.
            // It sets status '2', the order flow number, the branch, the server time, a fixed
            // memo1 text, and the same fixed operator id that the log row uses.
            str = @"
            --功能:线上使用券 
            create proc pr_pub_wxsf_gift_certificate_use --会员礼券发放信息查询
            (  
	            @flow_no varchar(30),
	            @branch_no varchar(20),
	            @card_id varchar(20),
	            @giftcert_no varchar(20)	--礼券发放会员卡号
            )
            as
            begin
                 --zhouba 20210108   有些产品没有branch_no 列，故去掉
                 insert t_sys_operator_log(oper_date,oper_id,computer_name,trans_no,description,memo)
                       values(getdate(),'1001','线上调用','更新礼券状态','线上使用线下礼券，更新状态为已用',@giftcert_no)
		
	             update t_pub_gift_certificate set [status]='2'
	             ,pay_oper='1001'
	             ,pay_date=getdate()
	             ,flow_no=@flow_no
	             ,pay_branch=@branch_no
	             ,memo1='线上使用了此券'
	              where [status]='1' and card_id = @card_id and giftcert_no=@giftcert_no
	  
	            IF @@error <> 0 OR @@ROWCOUNT = 0
	            BEGIN
		            RAISERROR('更新礼券状态失败！',16,1)
	            END	
            end";
            // When no row is updated, for example because the voucher is already used or belongs
            // to another card, the procedure raises a severity-16 error instead of returning a
            // row. Success returns no result set at all, so callers can detect failure only
            // through that raised error.
            procDic.Add("pr_pub_wxsf_gift_certificate_use", str);


            // Lists the member's vouchers that could pay for the order whose lines are stored in
            // wxsf_gift_cert_item under the trimmed @flow_no. Nothing is checked unless that order
            // has lines and the card owns at least one voucher. Otherwise the final SELECT still
            // runs over empty temp tables and returns no rows, with the same columns. An order
            // line is loaded only when its item_no exists in t_bd_item_info. A cursor walks
            // status-'1' vouchers whose datetime window contains the current moment. Each voucher
            // is either skipped or written to #ues_gift with its condition text and branch list.
            str = @"
            --功能:会员本单可用优惠券 
            create proc pr_pub_wxsf_gift_certificate_ordercan--会员礼券发放信息查询
            (  
	            @flow_no	varchar(30),--线上券号
	            @card_id	varchar(20),--礼券归属会员卡号
	            @pay_branch	varchar(6)	--券使用门店	
            )
            as
            begin
	            declare	@giftcert_no	varchar(20),
			            @gift_type		varchar(4),
			            @gift_money		numeric(16,4),
			            @status			char(1),
			            @begin_date		datetime,
			            @end_date		datetime,
			            @card_no		varchar(20),
			            @type_flag		char(1),	--礼券类型
			            @gift_range		varchar(255), --礼券范围
			            @gift_ranname	varchar(1000), --礼券范围中文显示 	
			            @gift_cond		char(1),	--使用条件
			            @gift_sum		numeric(16,2),--买满数量/金额
			            @sum_qty		numeric(16,2),	--单笔总数量
			            @sum_amt		numeric(16,2),	--单笔总金额	
			            @count			int,			--统计个数
			            @condstr1		varchar(100),	--券范围	
			            @condstr2		varchar(100),	--券范围	
			            @condition		varchar(300),	--券使用条件
			            @ll_row			int,
			            @ll_cnt			int,
			            @use_branchstr	varchar(1000),
			            @branch_name	varchar(30),
			            @gift_type_flag	varchar(1),
						@gift_range_temp varchar(1000)

	            CREATE TABLE #sale_item(
		            Id bigint IDENTITY(1,1) NOT NULL,	
		            item_no	   varchar(20) NULL,	 
		            item_clsno varchar(20) NULL,
		            item_brand varchar(20) NULL,
		            qty			numeric(18, 4) NULL,	
		            amount		numeric(18, 4) NULL
		            )
	
	            CREATE TABLE #ues_gift(
		            giftcert_no varchar(20) NOT NULL,	
		            gift_type	varchar(4) NULL,	 
		            gift_money  numeric(16,4) NULL,
		            begin_date  datetime NULL,
		            end_date	datetime NULL,
		            condition   varchar(300) NULL,
		            use_branch	varchar(1000) NULL
		            )


	            CREATE TABLE #gift_usebranch(
		            flow_id		  int	IDENTITY(1,1) NOT NULL,	
		            branch_no	  varchar(6)  NOT NULL,	
		            branch_name   varchar(30) NULL
	            )

	            set nocount on --	
	
	            set @flow_no = RTRIM(LTRIM(@flow_no))

	            if exists(select 1 from wxsf_gift_cert_item  with(nolock) where flow_no = @flow_no)
	            begin
		            if exists(select 1 from t_pub_gift_certificate  with(nolock) where card_id = @card_id) 
		            begin

			            insert into #sale_item(item_no,item_clsno,item_brand,qty,amount)
			            select a.item_no,b.item_clsno,b.item_brand,a.qty,a.amount
			            from wxsf_gift_cert_item a with(nolock),t_bd_item_info b with(nolock) where a.item_no = b.item_no and a.flow_no = @flow_no

			            declare ordercan_gift cursor for
				            select giftcert_no,gift_type,gift_money,status,begin_date,end_date,card_id from t_pub_gift_certificate with(nolock)
				            where  status = '1' and card_id = @card_id and (getdate() >= begin_date and getdate() <= end_date)

			            OPEN ordercan_gift
			
			            FETCH NEXT FROM ordercan_gift INTO @giftcert_no, @gift_type,@gift_money,@status,@begin_date,@end_date,@card_no
			            WHILE @@FETCH_STATUS = 0
			            BEGIN
				            set @count = 0
				            set @sum_qty = 0
				            set @sum_amt = 0
				
				            set @gift_type = ltrim(rtrim(@gift_type))

				            --检查是否有门店使用权限
				            if @pay_branch <> '' and exists(select 1 from t_pub_gift_branch with(nolock) where Gift_no = @giftcert_no)
				            begin
					            if not exists(select 1 from t_pub_gift_branch with(nolock) where Gift_no = @giftcert_no and (use_branch = @pay_branch or use_branch = 'ALL'))--如果有使用门店范围
					            begin
						            FETCH NEXT FROM ordercan_gift INTO @giftcert_no, @gift_type,@gift_money,@status,@begin_date,@end_date,@card_no
						            continue
					            end
				            end
                            
                            --检查是否有门店使用权限
				            if @pay_branch <> '' and exists(select 1 from t_pub_gift_type_branch with(nolock) where gift_type_id = @gift_type)
				            begin
					            if not exists(select 1 from t_pub_gift_type_branch with(nolock) where gift_type_id = @gift_type and (use_branch = @pay_branch or use_branch = 'ALL'))--如果有使用门店范围
					            begin
						            FETCH NEXT FROM ordercan_gift INTO @giftcert_no, @gift_type,@gift_money,@status,@begin_date,@end_date,@card_no
						            continue
					            end
				            end
				
				            set @condstr1 = ''
				            set @condstr2 = ''
				            --券使用条件
				            select @type_flag = type_flag ,@gift_range =gift_range ,@gift_cond = Gift_cond ,@gift_sum = Gift_sum,@gift_type_flag = gift_type
				            from t_pub_gift_type with(nolock) where gift_type_id = @gift_type 
				
				            -- gift_type 0.代金券  1.折扣券 过滤折扣券 zhaoliu 20180323
				            --if @gift_type_flag = '1'
				            --begin
				            --	FETCH NEXT FROM ordercan_gift INTO @giftcert_no, @gift_type,@gift_money,@status,@begin_date,@end_date,@card_no
				            --	continue
				            --end
				
				            ---@type_flag	'0'--[通用券]	'1'--[品类券]	'2'--[品牌券]	'3'--[单品券]	'4'--[计次项目]   //sunqi 20210303 210222-143440
				            if @type_flag = '0' or @type_flag = '4'
				            begin
					            select @count = count(1),@sum_qty = sum(qty),@sum_amt = sum(amount) from #sale_item
					            set @condstr1 = '全场'
				            end 
				            if @type_flag = '1'
				            begin
								--220515-1246615 中台礼券查询不到的问题
								set @gift_range_temp=@gift_range
								if Right(@gift_range_temp,1) <> '|'
									begin
										set @gift_range_temp=@gift_range+'|'
									end
					            --20200520 设置券可用类别为0101(二级类别)，如商品所属类别为010101（三级类别），券不可用，需优化
					            select @count = count(1),@sum_qty = sum(qty),@sum_amt = sum(amount) from #sale_item 
            --					where left(#sale_item.item_clsno,2) in(select rangeno from dbo.fn_sxstr_tab(@gift_range))
					            where exists(select 1 from dbo.fn_sxstr_tab(@gift_range_temp) r where charindex(r.rangeno,#sale_item.item_clsno) = 1)

					            if len(@gift_range) > 0
						            set @gift_ranname = dbo.fn_sxstr_cls(@gift_range,'1') 
						            set @condstr1 = '购买类别('+@gift_ranname+')下商品'
				            end 
				            if @type_flag = '2'
				            begin
								set @gift_range_temp=@gift_range
								if Right(@gift_range_temp,1) <> '|'
									begin
										set @gift_range_temp=@gift_range+'|'
									end
					            select @count = count(1),@sum_qty = sum(qty),@sum_amt = sum(amount) from #sale_item 
            --					where left(#sale_item.item_brand,2) in(select rangeno from dbo.fn_sxstr_tab(@gift_range))
					            where exists(select 1 from dbo.fn_sxstr_tab(@gift_range_temp) r where charindex(r.rangeno,#sale_item.item_brand) = 1)
					            if len(@gift_range) > 0
						            set @gift_ranname = dbo.fn_sxstr_brand(@gift_range,'2') 
						            set @condstr1 = '购买品牌('+@gift_ranname+')下商品'
				            end 
				            if @type_flag = '3'
				            begin
					            if len(@gift_range) > 0
					            begin
						            if CHARINDEX('|',@gift_range) = 1 
						            set @gift_range = SUBSTRING(@gift_range,2,LEN(@gift_range)-1) + '|'
						
						            select @count = count(1),@sum_qty = sum(qty),@sum_amt = sum(amount) from #sale_item 
						            where #sale_item.item_no in(select rangeno from dbo.fn_sxstr_tab(@gift_range))
						
						            set @gift_ranname = dbo.fn_sxstr_cls(@gift_range,'3') 
					            end
					            else
					            begin
						            set @count = 0
						            set @gift_ranname = ''
					            end
					
					            set @condstr1 = '购买商品('+@gift_ranname+')'
				            end 
				
				            --满足条件记录
				            if @count <= 0 
				            begin
					            FETCH NEXT FROM ordercan_gift INTO @giftcert_no, @gift_type,@gift_money,@status,@begin_date,@end_date,@card_no
					            continue
				            end	
				            --判断券是否可用 按买满金额/数量可用
				            if isnull(@gift_sum,0) > 0 
				            begin
					            if @gift_cond = '1' 
					            begin
						            if isnull(@gift_sum,0) > @sum_amt 
						            begin
							            FETCH NEXT FROM ordercan_gift INTO @giftcert_no, @gift_type,@gift_money,@status,@begin_date,@end_date,@card_no
							            continue
						            end		
						            else
							            set @condstr2 = ',买满'+RTRIM(LTRIM(CAST(@gift_sum as varchar(15))))+'元可用'	
					            end 
					            else
					            begin
						            if isnull(@gift_sum,0) > @sum_qty 
						            begin
							            FETCH NEXT FROM ordercan_gift INTO @giftcert_no, @gift_type,@gift_money,@status,@begin_date,@end_date,@card_no
							            continue
						            end		
						            else
							            set @condstr2 = ',买满'+RTRIM(LTRIM(CAST(@gift_sum as varchar(15))))+'件可用'	
					            end 	 
				            end 
				
				            set @condition = @condstr1 + @condstr2
				
				            --增加使用门店
				
				            set @use_branchstr = ''
				
				            if exists(select 1 from t_pub_gift_type_branch with(nolock) where gift_type_id = @gift_type)
				            begin	
					            insert into #gift_usebranch(branch_no,branch_name)
					            select t.use_branch, b.branch_name 
					            from t_pub_gift_type_branch t,t_bd_branch_info b where (t.use_branch = b.branch_no )
					            and gift_type_id like @gift_type
					            union 
					            select t.use_branch,'所有门店' as branch_name
					            from t_pub_gift_type_branch t where t.use_branch ='ALL' 
					            and gift_type_id like @gift_type
					
					
					            select @ll_cnt = COUNT(1) from #gift_usebranch
					            set @ll_row = 1 
					            set @use_branchstr = ''
					
					            while @ll_row <=@ll_cnt
					            begin
						            set @branch_name = ''
						            select @branch_name = branch_name from #gift_usebranch where flow_id = @ll_row
						            set @use_branchstr = @use_branchstr + '|' + LTRIM(RTRIM(@branch_name))
						            set @ll_row = @ll_row + 1
					            end
	
					            TRUNCATE TABLE #gift_usebranch
				            end
				            else
				            begin
					            set @use_branchstr = '|所有门店'
				            end
				
				
				            --可用的写入临时表
				            insert into #ues_gift(giftcert_no,gift_type,gift_money,begin_date,end_date,condition,use_branch)
				            values(@giftcert_no,@gift_type,@gift_money,@begin_date,@end_date,@condition,@use_branchstr)
				
				            FETCH NEXT FROM ordercan_gift INTO @giftcert_no, @gift_type,@gift_money,@status,@begin_date,@end_date,@card_no
			            END	
			            CLOSE ordercan_gift
			            DEALLOCATE ordercan_gift	
		            end
	            end	
	
	            set nocount off --
	
	
	            select RTRIM(LTRIM(#ues_gift.giftcert_no)) as giftcert_no,
			            t_pub_gift_type.gift_type_name,
			            #ues_gift.gift_type,
			            #ues_gift.gift_money,
			            t_pub_gift_certificate.status,
			            #ues_gift.begin_date,
			            #ues_gift.end_date,
			            t_pub_gift_certificate.send_branch,
			            send_branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no =t_pub_gift_certificate.send_branch),
			            #ues_gift.condition,
			            t_pub_gift_type.type_flag,
			            #ues_gift.use_branch,
			            gift_type_flag = t_pub_gift_type.gift_type, --券类型
			            item_list = case when  t_pub_gift_type.type_flag in ('1','2','3') then replace(t_pub_gift_type.gift_range,'|',',') end
			            from #ues_gift,t_pub_gift_certificate,t_pub_gift_type
			            where #ues_gift.giftcert_no = t_pub_gift_certificate.giftcert_no
			            and t_pub_gift_type.gift_type_id = #ues_gift.gift_type
			
                drop table #sale_item
                drop table #ues_gift
                drop table #gift_usebranch
	            return 
            end";
            // Every skip path fetches the next row before continue; continue alone would re-test
            // the same voucher forever. Branch checks run only when @pay_branch is non-empty and
            // pass on a matching branch or 'ALL', first against the voucher's own list, then the
            // type's. For class and brand types, the range gets a trailing '|', and a line matches
            // when its code starts with a returned rangeno, so 0101 matches class 010101. For
            // item types, a leading '|' moves to the end: '|01001|02002' becomes '01001|02002|'.
            // TRUNCATE restarts the #gift_usebranch identity at 1, which the 1-to-count loop
            // relies on.
            procDic.Add("pr_pub_wxsf_gift_certificate_ordercan", str);


            // Lists every status-'1' voucher of a card, with readable condition text and a branch
            // list, without looking at any sale. There is no date filter, so vouchers past
            // end_date still appear. The condition uses '全场' for type_flag '0' and a class, brand
            // or item label only when gift_range is not empty; flag '4' gets no label. ',买满N元可用'
            // or ',买满N件可用' is appended when Gift_sum is above zero. Branch names per type are
            // joined as '|A|B', defaulting to '|所有门店'.
            str = @"
            --功能:线上会员礼券查询 
            create proc pr_pub_wxsf_gift_certificate_query--会员礼券发放信息查询
            (  
	            @card_id varchar(20)	--礼券发放会员卡号
            )
            as
            begin
	
	            declare	@giftcert_no	varchar(20),
			            @gift_type		varchar(4),
			            @gift_money		numeric(16,4),
			            @status			char(1),
			            @begin_date		datetime,
			            @end_date		datetime,
			            @card_no		varchar(20),
			            @type_flag		char(1),	--礼券类型
			            @gift_range		varchar(255), --礼券范围
			            @gift_ranname	varchar(1000), --礼券范围中文显示 	
			            @gift_cond		char(1),	--使用条件
			            @gift_sum		numeric(16,2),--买满数量/金额
            --			@sum_qty		numeric(16,2),	--单笔总数量
            --			@sum_amt		numeric(16,2),	--单笔总金额	
			            @count			int,			--统计个数
			            @condstr1		varchar(1000),	--券范围	
			            @condstr2		varchar(1000),	--券范围	
			            @condition		varchar(2000),	--券使用条件
			            @ll_row			int,
			            @ll_cnt			int,
			            @use_branchstr	varchar(1000),
			            @branch_name	varchar(30),
			            @gift_type_flag	varchar(1)
		
	            CREATE TABLE #gift_condstr(
		            giftcert_no varchar(20) NOT NULL,	
		            condition   varchar(2000) NULL,
		            use_branch	varchar(1000) NULL
	            )
	
	            CREATE TABLE #gift_usebranch(
		            flow_id		  int	IDENTITY(1,1) NOT NULL,	
		            branch_no	  varchar(6)  NOT NULL,	
		            branch_name   varchar(30) NULL
	            )
	

	            if exists(select 1 from t_pub_gift_certificate with(nolock) where card_id = @card_id)--存在会员卡@card_id的礼券
	            begin

		            set nocount on --

		            declare card_gift cursor for
				            select giftcert_no,gift_type from t_pub_gift_certificate with(nolock) where  status = '1' and card_id = @card_id

		            OPEN card_gift

		            FETCH NEXT FROM card_gift INTO @giftcert_no, @gift_type
		            WHILE @@FETCH_STATUS = 0
		            BEGIN
			            set @condstr1 = ''
			            set @condstr2 = ''
			
			            set @gift_type = ltrim(rtrim(@gift_type))
			
			            --券使用条件
			            select @type_flag = type_flag ,@gift_range =gift_range ,@gift_cond = Gift_cond ,@gift_sum = Gift_sum,@gift_type_flag = gift_type
			            from t_pub_gift_type with(nolock) where gift_type_id = @gift_type
			
			            -- gift_type 0.代金券  1.折扣券 过滤折扣券 zhaoliu 20180323
			            --if @gift_type_flag = '1'
			            --begin
			            --	FETCH NEXT FROM card_gift INTO @giftcert_no, @gift_type
			            --	continue
			            --end
				
			            if @type_flag = '0'
			            begin
				            set @condstr1 = '全场'
			            end 
			            if @type_flag = '1'
			            begin
				            if len(@gift_range) > 0
				            begin
					            set @gift_ranname = dbo.fn_sxstr_cls(@gift_range,'1') 
					            set @condstr1 = '购买类别('+@gift_ranname+')下商品'
				            end
			            end 
			            if @type_flag = '2'
			            begin
				            if len(@gift_range) > 0
				            begin
					            set @gift_ranname = dbo.fn_sxstr_brand(@gift_range,'2') 
					            set @condstr1 = '购买品牌('+@gift_ranname+')下商品'
				            end
			            end 
			            if @type_flag = '3'
			            begin
				            if len(@gift_range) > 0
				            begin
				
					            if CHARINDEX('|',@gift_range) = 1 
						            set @gift_range = SUBSTRING(@gift_range,2,LEN(@gift_range)-1) + '|'
							
					            set @gift_ranname = dbo.fn_sxstr_cls(@gift_range,'3') 
					
					            --select @gift_ranname = item_name from t_bd_item_info where item_no = @gift_range
					            set @condstr1 = '购买商品('+@gift_ranname+')'
				            end
			            end 
			            if isnull(@gift_sum,0) > 0 
				            begin
					            if @gift_cond = '1' 
						            set @condstr2 = ',买满'+RTRIM(LTRIM(CAST(@gift_sum as varchar(15))))+'元可用'	
				
					            else
						            set @condstr2 = ',买满'+RTRIM(LTRIM(CAST(@gift_sum as varchar(15))))+'件可用'	
				            end 
			
			            set @condition = @condstr1 + @condstr2
			
			
			
			            --增加试用门店
			
			            set @use_branchstr = ''
			
			            if exists(select 1 from t_pub_gift_type_branch with(nolock) where gift_type_id = @gift_type)
			            begin
				
				            insert into #gift_usebranch(branch_no,branch_name)
				            select t.use_branch, b.branch_name 
				            from t_pub_gift_type_branch t,t_bd_branch_info b where (t.use_branch = b.branch_no )
				            and gift_type_id like @gift_type
				            union 
				            select t.use_branch,'所有门店' as branch_name
				            from t_pub_gift_type_branch t where t.use_branch ='ALL' 
				            and gift_type_id like @gift_type
				
				
				            select @ll_cnt = COUNT(1) from #gift_usebranch
				            set @ll_row = 1 
				            set @use_branchstr = ''
				
				            while @ll_row <=@ll_cnt
				            begin
					            set @branch_name = ''
					            select @branch_name = branch_name from #gift_usebranch where flow_id = @ll_row
					            set @use_branchstr = @use_branchstr + '|' + LTRIM(RTRIM(@branch_name))
					            set @ll_row = @ll_row + 1
				            end
				
				            TRUNCATE TABLE #gift_usebranch
			            end
			            else
			            begin
				            set @use_branchstr = '|所有门店'
			            end
			
			            insert into #gift_condstr(giftcert_no,condition,use_branch)
			            values(@giftcert_no,@condition,@use_branchstr)
			 
			            FETCH NEXT FROM card_gift INTO @giftcert_no, @gift_type
		            END
		
		            CLOSE card_gift
		            DEALLOCATE card_gift

		            set nocount off --

		            SELECT  RTRIM(LTRIM(t_pub_gift_certificate.giftcert_no)) as giftcert_no,
				            t_pub_gift_type.gift_type_name,
				            t_pub_gift_certificate.gift_type,
				            gift_money,
				            status,
				            begin_date,
				            end_date,
				            send_branch,
				            send_branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no =t_pub_gift_certificate.send_branch),
				            #gift_condstr.condition,
				            t_pub_gift_type.type_flag, --券范围
				            #gift_condstr.use_branch , --使用门店
				            gift_type_flag = t_pub_gift_type.gift_type, --券类型
				            item_list = case when  t_pub_gift_type.type_flag in ('1','2','3') then replace(t_pub_gift_type.gift_range,'|',',') end
		            from    t_pub_gift_certificate with(nolock),#gift_condstr,t_pub_gift_type
		            where t_pub_gift_certificate.giftcert_no = #gift_condstr.giftcert_no 
			            and t_pub_gift_type.gift_type_id = t_pub_gift_certificate.gift_type and card_id = @card_id 	
	            end
	            
                drop table #gift_condstr
                drop table #gift_usebranch
	            return 
            end";
            // The final SELECT sits inside the existence check, so a card with no vouchers at all
            // gets no result set, unlike the order check, which always returns one. A card whose
            // vouchers are all used gets an empty result set instead. item_list turns a gift_range
            // of '01|02' into '01,02' for type flags 1 to 3 and is NULL for the others. Both temp
            // tables are dropped on either path.
            procDic.Add("pr_pub_wxsf_gift_certificate_query", str);
        }
    }
}
