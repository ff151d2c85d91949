-- Base tables the promotion sheet (FrmSheetProm, PromSheetMasterDal) reads but no script of its own
-- creates (only the columns it uses): its item entry (code, barcode, fuzzy match), the item pickers,
-- the supplier look-up and the related-sales pane; the items, their classes, branch prices and brands are in
-- schema.sql. Run after schema.sql; batches separated by GO.
if not exists(select 1 from sysobjects where name='t_rm_vip_type' and type='U')
CREATE TABLE t_rm_vip_type (
    type_id   varchar(20)  NOT NULL PRIMARY KEY,
    type_name varchar(50)  NULL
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
