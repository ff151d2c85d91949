/*
 * Collects database initialisation scripts by appending SQL text to a list supplied by the caller,
 * in a fixed order. Each script creates its table only when sysobjects has no user table of that
 * name, so running them against an existing database leaves current tables untouched.
 */
using System.Collections.Generic;
using System.Linq;


namespace PubConsole
{
    internal static class PubInitSQL
    {
        /// <summary>
        /// 初始化需要执行的sql礼包
        /// </summary>
        /// <param name="listDBSql"></param>
        public static void InitDBSql(List<string> listDBSql)
        { 
            // Creates the per-form, per-table, per-operator column layout table, keyed on frm_id,
            // table_id and oper_id.
            string strSql = @"--列设置表
            if not exists(select 1 from sysobjects where name='t_pub_sys_columns' and type='U')
            CREATE TABLE [dbo].t_pub_sys_columns(
	            [frm_id] [varchar](100) NOT NULL,
	            [table_id] [smallint] NOT NULL,
	            [oper_id] [char](6) NOT NULL,
	            [frm_name] [varchar](100) NULL,
	            [oper_date] [datetime] NULL,
	            [page_size] [int] NULL,
	            [def_page_size] [int] NULL,
	            [col_id] [varchar](1000) NULL,
	            [col_order] [varchar](200) NULL,
	            [col_name] [varchar](1500) NULL,
	            [col_flag] [varchar](200) NULL,
	            [col_format] [varchar](200) NULL,
	            [col_defname] [varchar](1500) NULL,
	            [col_width] [varchar](1000) NULL,
	            [col_defwidth] [varchar](1000) NULL,
	            [col_visible] [varchar](200) NULL,
	            [col_defvisible] [varchar](200) NULL,
	            [col_print] [varchar](200) NULL,
	            primary key([frm_id],[table_id],[oper_id])
            ) ;";
            listDBSql.Add(strSql);
            // Creates the transfer breakpoint table with one row per com_table.
            strSql = @"
                --传输断点表，分布式数据库（即分店有独立SQL数据库时用到）
                if not exists(select 1 from sysobjects where name='t_pub_cm_breakpoint' and type='U')
                 create table t_pub_cm_breakpoint(
                       com_table varchar(30),
                       bk_flag numeric(18,0) null,
                       update_date datetime null,
                       time_stamp varchar(50) null,
                 constraint pk_t_pub_cm_breakpoint primary key(com_table));";

            listDBSql.Add(strSql);

            //业务操作进行标志表
            strSql = @"
                --业务操作进行标志表
                if not exists(select 1 from sysobjects where name ='t_sys_reco_flag' and type='U')
                   create table t_sys_reco_flag
                   (
                      sys_var_id varchar(30) not null,
                      sys_var_name varchar(30) null,
                      sys_var_value varchar(20) null,
                      primary key(sys_var_id)
                   )";
            // This is the last of the three scripts. The list is only appended to, so existing
            // entries stay first.
            listDBSql.Add(strSql);
        }

        
    }
}
