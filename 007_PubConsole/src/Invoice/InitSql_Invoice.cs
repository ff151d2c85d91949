/*
 * Holds T-SQL scripts as public static strings that create the electronic-invoice tables and add
 * one column. Each script is guarded by an existence check, so running it again on the same
 * database changes nothing. Executing the scripts and honouring NeedReExec is left to callers.
 * AlterDbSql alters t_rm_invoice_setting, so it must run after CreateSettingTbSql.
 */
using System;
using System.Linq;

namespace PubConsole.Invoice
{
    /// <summary>
    /// 建立发票所需表
    /// </summary>
    public static class InitSql_Invoice
    {
        /// <summary>
        /// Set once by the static initializer when the class is first touched and never refreshed,
        /// so every read in the process returns that same moment.
        /// </summary>
        public static string builDate= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        /// <summary>
        /// 是否需要执行脚本
        /// </summary>
        public static bool NeedReExec = true;

        /// <summary>
        /// Sale invoice records keyed by flow_no plus branch_no, so a branch holds one row per sale
        /// flow and inserting the same pair again fails; kpflow_no is required but is not part of
        /// the key.
        /// </summary>
        public static string CreateTbSql = @"
--创建物品购买次数表
if not exists(select 1 from sysobjects where name ='t_rm_invoice_flow' and type='U')
            CREATE TABLE [dbo].[t_rm_invoice_flow](
                        [kpflow_no] [varchar](50) NOT NULL,
	                    [flow_no] [varchar](50) NOT NULL,
	                    [kptype] [varchar](10) NULL,
	                    [invoice_date] [datetime] NULL,
	                    [oper_no] [varchar](50) NULL,
	                    [qrcode_url] [varchar](500) NULL,
	                    [branch_no] [varchar](50) NOT NULL,
	                    [invoice_amt] [numeric](16, 4) NULL,
             CONSTRAINT [PK_t_rm_invoice_flow] PRIMARY KEY CLUSTERED 
            (
	            [flow_no] ASC,
	            [branch_no] ASC
            )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
            ) ON [PRIMARY]

";

        /// <summary>
        /// Unit mapping keyed by item_no alone, so each item has at most one main/auxiliary unit
        /// pair; zqty as numeric(9,3) allows up to 999999.999.
        /// </summary>
        public static string CreateNewTbSql = @"
--创建物品购买次数表
if not exists(select 1 from sysobjects where name ='t_rm_invoice_item_unit' and type='U')
 CREATE TABLE [dbo].[t_rm_invoice_item_unit](
                        [item_no] [varchar](50) NOT NULL,
	                    [unit_no] [varchar](50) NOT NULL,
	                    [zunit_no] [varchar](10) NULL,
	                    [zqty] [numeric](9,3) NULL
             CONSTRAINT [PK_t_rm_invoice_item_unit] PRIMARY KEY CLUSTERED 
            (
	            [item_no] ASC
            )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
            ) ON [PRIMARY]

";


        /// <summary>
        /// Service settings: id is an identity starting at 1 and stepping by 1, assigned by the
        /// database; branch, URL and identity are required, and the rest may be NULL.
        /// </summary>
        public static string CreateSettingTbSql = @"
--创建发票设置表
            if not exists(select 1 from sysobjects where name ='t_rm_invoice_setting' and type='U')
             CREATE TABLE [dbo].[t_rm_invoice_setting](
                                    [id] [int] IDENTITY(1,1) NOT NULL,  
                                    [invoice_branch_no] [varchar](20) NOT NULL,  
                                    [invoice_api_url] [varchar](200) NOT NULL,
	                                [invoice_api_identity] [varchar](100) NOT NULL,
	                                [invoice_api_appsecret] [varchar](100) NULL,
                                    [invoice_api_taxno] [varchar](100) NULL,
                                    [invoice_api_phone] [varchar](100) NULL,
                                    [invoice_api_address] [varchar](200) NULL,
                                    [invoice_api_account] [varchar](100) NULL,
                         CONSTRAINT [PK_t_rm_invoice_setting] PRIMARY KEY CLUSTERED 
                        (
				            [id] ASC
			            )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
			            ) ON [PRIMARY]

";

        /// <summary>
        /// One token per tax number, and both columns are required; a second token for the same
        /// taxnum_no has to update the existing row rather than insert a new one.
        /// </summary>
        public static string CreateTaxNumSql = @"
--创建税号token表
if not exists(select 1 from sysobjects where name ='t_rm_invoice_taxnum' and type='U')
 CREATE TABLE [dbo].[t_rm_invoice_taxnum](
                        [taxnum_no] [varchar](100) NOT NULL,
	                    [token] [varchar](200) NOT NULL,
             CONSTRAINT [PK_t_rm_invoice_taxnum] PRIMARY KEY CLUSTERED 
            (
	            [taxnum_no] ASC
            )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
            ) ON [PRIMARY]

";

        /// <summary>
        /// object_id returns NULL when the table is missing, so the check passes and the ALTER
        /// fails, which is why this runs after CreateSettingTbSql. Rows that already exist get
        /// NULL, and only later inserts get the default 'p'; char(2) pads that value to 'p ' with a
        /// trailing space.
        /// </summary>
        public static string AlterDbSql = @"
                if not exists (select * from syscolumns where id = object_id ('t_rm_invoice_setting') and name = 'invoiceLine' )
                begin
                   alter table t_rm_invoice_setting add invoiceLine char(2) null DEFAULT 'p'
                end; 
        ";


    }
}
