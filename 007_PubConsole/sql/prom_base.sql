-- Base tables the promotion sheet (FrmSheetProm, PromSheetMasterDal) reads but no script of its own
-- creates (only the columns it uses). Run after schema.sql; batches separated by GO.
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
    item_size   varchar(40)   NULL,
    unit_no     varchar(10)   NULL,
    item_clsno  varchar(20)   NULL,
    item_brand  varchar(20)   NULL,
    main_supcust varchar(20)  NULL,
    sale_price  numeric(16,4) NULL,
    price       numeric(16,4) NULL,
    status      char(1)       NULL
);
GO
