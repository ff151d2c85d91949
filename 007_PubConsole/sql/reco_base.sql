-- Back office tables the recommendation procedures (InitSQL_Reco: pr_gen_item_like, pr_gen_vip_buy_his,
-- pr_get_rela_item, pr_get_hot_reco_item, pr_get_vip_rela_item) read but no script of their own creates (only the columns they
-- use; batches separated by GO). Which sale tables the day-sum reads depends on the product id.
-- The items, their branch prices and the members are in schema.sql; run after it.
if not exists(select 1 from sysobjects where name='t_rm_saleflow' and type='U')
CREATE TABLE t_rm_saleflow (
    com_no      numeric(18,0) NOT NULL PRIMARY KEY,
    flow_no     varchar(30)   NOT NULL,
    branch_no   varchar(20)   NULL,
    item_no     varchar(20)   NOT NULL,
    sale_qnty   numeric(16,4) NULL,
    sale_money  numeric(16,4) NULL,
    card_id     varchar(30)   NULL,
    sell_way    char(1)       NULL,
    oper_date   datetime      NULL
);
if not exists(select 1 from sysobjects where name='t_rm_payflow' and type='U')
CREATE TABLE t_rm_payflow (
    flow_no   varchar(30) NOT NULL,
    flow_id   int         NOT NULL,
    vip_no    varchar(30) NULL,
    PRIMARY KEY (flow_no, flow_id)
);
if not exists(select 1 from sysobjects where name='t_rm_posflow' and type='U')
CREATE TABLE t_rm_posflow (
    pos_no    varchar(30) NOT NULL PRIMARY KEY,
    flow_no   varchar(30) NOT NULL,
    vip_no    varchar(30) NULL,
    oper_date datetime    NULL
);
if not exists(select 1 from sysobjects where name='t_rm_possale' and type='U')
CREATE TABLE t_rm_possale (
    com_no    numeric(18,0) NOT NULL PRIMARY KEY,
    pos_no    varchar(30)   NOT NULL,
    item_no   varchar(20)   NOT NULL,
    sale_qnty numeric(16,4) NULL,
    sell_way  char(1)       NULL
);
if not exists(select 1 from sysobjects where name='t_rm_plan_master' and type='U')
CREATE TABLE t_rm_plan_master (
    plan_no      varchar(20) NOT NULL PRIMARY KEY,
    week         varchar(7)  NULL,
    approve_flag char(1)     NULL,
    vip_type     varchar(10) NULL,
    confirm_date datetime    NULL
);
if not exists(select 1 from sysobjects where name='t_rm_plan_flow' and type='U')
CREATE TABLE t_rm_plan_flow (
    plan_no    varchar(20)   NOT NULL,
    item_no    varchar(20)   NOT NULL,
    rule_no    varchar(10)   NULL,
    price      numeric(16,4) NULL,
    begin_date datetime      NULL,
    end_date   datetime      NULL
);
if not exists(select 1 from sysobjects where name='t_rm_plan_branch' and type='U')
CREATE TABLE t_rm_plan_branch (
    plan_no   varchar(20) NOT NULL,
    branch_no varchar(20) NOT NULL
);
GO
