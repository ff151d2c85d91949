-- Base tables the promotion sheet (FrmSheetProm, PromSheetMasterDal) reads but no script of its own
-- creates (only the columns it uses): its item entry (code, barcode, fuzzy match), the item pickers,
-- the class, brand and supplier look-ups and the related-sales pane. reco_base.sql creates
-- t_bd_item_info, t_pc_branch_price and t_bd_base_code alike, so either script may run first.
-- Run after schema.sql; batches separated by GO.
if not exists(select 1 from sysobjects where name='t_rm_vip_type' and type='U')
CREATE TABLE t_rm_vip_type (
    type_id   varchar(20)  NOT NULL PRIMARY KEY,
    type_name varchar(50)  NULL
);
GO
if not exists(select 1 from sysobjects where name='t_bd_item_info' and type='U')
CREATE TABLE t_bd_item_info (
    item_no     varchar(20)   NOT NULL PRIMARY KEY,
    item_subno  varchar(20)   NULL,
    item_name   varchar(100)  NULL,
    item_subname varchar(100) NULL,
    item_size   varchar(40)   NULL,
    unit_no     varchar(10)   NULL,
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
    status      char(1)       NULL
);
GO
-- Prices of an item at a branch (an empty one falls back to t_bd_item_info's).
if not exists(select 1 from sysobjects where name='t_pc_branch_price' and type='U')
CREATE TABLE t_pc_branch_price (
    branch_no   varchar(20)   NOT NULL,
    item_no     varchar(20)   NOT NULL,
    sale_price  numeric(16,4) NULL,
    price       numeric(16,4) NULL,
    base_price  numeric(16,4) NULL,
    vip_price   numeric(16,4) NULL,
    branch_sale char(1)       NULL,
    PRIMARY KEY (branch_no, item_no)
);
GO
if not exists(select 1 from sysobjects where name='t_bd_item_barcode' and type='U')
CREATE TABLE t_bd_item_barcode (
    item_barcode varchar(40) NOT NULL PRIMARY KEY,
    item_no      varchar(20) NOT NULL
);
GO
if not exists(select 1 from sysobjects where name='t_im_branch_stock' and type='U')
CREATE TABLE t_im_branch_stock (
    branch_no varchar(20)   NOT NULL,
    item_no   varchar(20)   NOT NULL,
    stock_qty numeric(16,4) NULL,
    PRIMARY KEY (branch_no, item_no)
);
GO
if not exists(select 1 from sysobjects where name='t_bd_item_cls' and type='U')
CREATE TABLE t_bd_item_cls (
    item_clsno   varchar(20)  NOT NULL PRIMARY KEY,
    item_clsname varchar(100) NULL,
    cls_parent   varchar(20)  NULL
);
GO
-- Brands are base codes of type 'PP' (where no t_bd_item_brand exists).
if not exists(select 1 from sysobjects where name='t_bd_base_code' and type='U')
CREATE TABLE t_bd_base_code (
    type_no   varchar(10)  NOT NULL,
    code_id   varchar(20)  NOT NULL,
    code_name varchar(100) NULL,
    PRIMARY KEY (type_no, code_id)
);
GO
if not exists(select 1 from sysobjects where name='t_bd_supcust_info' and type='U')
CREATE TABLE t_bd_supcust_info (
    supcust_no   varchar(20)  NOT NULL PRIMARY KEY,
    sup_name     varchar(100) NULL,
    supcust_flag char(1)      NULL,
    pay_flag     char(1)      NULL,
    order_flag   char(1)      NULL
);
GO
-- Daily sums per branch and item (the related-sales pane of the item grid).
if not exists(select 1 from sysobjects where name='t_da_jxc_daysum' and type='U')
CREATE TABLE t_da_jxc_daysum (
    branch_no varchar(20)   NOT NULL,
    item_no   varchar(20)   NOT NULL,
    oper_date datetime      NOT NULL,
    so_qty    numeric(16,4) NULL,
    pos_qty   numeric(16,4) NULL,
    PRIMARY KEY (branch_no, item_no, oper_date)
);
GO
