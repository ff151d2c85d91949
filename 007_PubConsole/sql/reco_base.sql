-- Back office tables the recommendation procedures (InitSQL_Reco: pr_gen_item_like, pr_gen_vip_buy_his,
-- pr_get_rela_item, pr_get_hot_reco_item, pr_get_vip_rela_item) read but no script of their own creates (only the columns they
-- use; batches separated by GO). Which sale tables the day-sum reads depends on the product id.
-- t_bd_item_info, t_pc_branch_price and t_bd_base_code have the same columns in prom_base.sql (the
-- promotion sheet's too), t_rm_vip_info those of gift_base.sql, so either script may run first.
if not exists(select 1 from sysobjects where name='t_bd_item_info' and type='U')
CREATE TABLE t_bd_item_info (
    item_no     varchar(20)   NOT NULL PRIMARY KEY,
    item_subno  varchar(20)   NULL,
    item_name   varchar(100)  NULL,
    item_subname varchar(100) NULL,
    item_size   varchar(50)   NULL,
    unit_no     varchar(20)   NULL,
    item_clsno  varchar(20)   NULL,
    item_brand  varchar(20)   NULL,
    main_supcust varchar(20)  NULL,
    item_supcust varchar(20)  NULL,
    item_rem    varchar(40)   NULL,
    purchase_spec numeric(16,4) NULL,
    sale_price  numeric(16,4) NULL,
    price       numeric(16,4) NULL,
    base_price  numeric(16,4) NULL,
    vip_price   numeric(16,4) NULL,
    change_price char(1)      NULL,
    en_dis      char(1)       NULL,
    branch_sale char(1)       NULL,
    status      varchar(2)    NULL
);
if not exists(select 1 from sysobjects where name='t_bd_base_code' and type='U')
CREATE TABLE t_bd_base_code (
    type_no   varchar(10)  NOT NULL,
    code_id   varchar(20)  NOT NULL,
    code_name varchar(100) NULL,
    PRIMARY KEY (type_no, code_id)
);
if not exists(select 1 from sysobjects where name='t_pc_branch_price' and type='U')
CREATE TABLE t_pc_branch_price (
    branch_no  varchar(20)   NOT NULL,
    item_no    varchar(20)   NOT NULL,
    sale_price numeric(16,4) NULL,
    price      numeric(16,4) NULL,
    base_price numeric(16,4) NULL,
    vip_price  numeric(16,4) NULL,
    branch_sale char(1)      NULL,
    PRIMARY KEY (branch_no, item_no)
);
if not exists(select 1 from sysobjects where name='t_rm_vip_info' and type='U')
CREATE TABLE t_rm_vip_info (
    card_id   varchar(50)  NOT NULL PRIMARY KEY,
    vip_name  varchar(100) NULL,
    card_type varchar(10)  NULL
);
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
