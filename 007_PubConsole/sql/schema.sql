-- Back office base tables that PubConsole reads but no script of its own creates
-- (only the columns the code uses; batches separated by GO).
CREATE TABLE t_sys_system (
    sys_var_id    varchar(50)  NOT NULL,
    branch_no     varchar(20)  NOT NULL DEFAULT '000',
    sys_var_name  varchar(100) NULL,
    sys_var_value varchar(255) NULL,
    sys_var_desc  varchar(255) NULL,
    sys_ver_flag  char(1)      NULL,
    is_changed    varchar(10)  NULL,
    memo          varchar(500) NULL,
    vch_file      varchar(max) NULL,
    oper_id       varchar(20)  NULL,
    PRIMARY KEY (sys_var_id, branch_no)
);
GO
CREATE TABLE t_sys_operator (
    oper_id       varchar(20)  NOT NULL PRIMARY KEY,
    oper_name     varchar(50)  NULL
);
GO
CREATE TABLE t_bd_branch_info (
    branch_no     varchar(20)  NOT NULL PRIMARY KEY,
    branch_name   varchar(100) NULL
);
GO
-- Items, classes, branch prices, base codes and members, as the promotion sheet, the gift queries and the
-- recommendation procedures read them.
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
GO
CREATE TABLE t_bd_item_cls (
    item_clsno   varchar(20)  NOT NULL PRIMARY KEY,
    item_clsname varchar(100) NULL,
    cls_parent   varchar(20)  NULL
);
GO
-- Prices of an item at a branch (an empty one falls back to t_bd_item_info's).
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
-- Brands are base codes of type 'PP' (where no t_bd_item_brand exists).
CREATE TABLE t_bd_base_code (
    type_no   varchar(10)  NOT NULL,
    code_id   varchar(20)  NOT NULL,
    code_name varchar(100) NULL,
    PRIMARY KEY (type_no, code_id)
);
GO
CREATE TABLE t_rm_vip_info (
    card_id   varchar(50)  NOT NULL PRIMARY KEY,
    vip_name  varchar(100) NULL,
    card_type varchar(10)  NULL
);
GO
-- WeChat QR pictures the back office keeps (one current picture per qrcode_type); PromManager/Reco save and read them.
CREATE TABLE t_wxd_qrcode_image (
    qrcode_type     char(1)        NOT NULL PRIMARY KEY,
    is_qrcode_print char(1)        NULL,
    pic_data        varbinary(max) NULL
);
GO
CREATE PROCEDURE pr_save_wxd_qrcode_image (@image varbinary(max), @is_qrcode_print char(1), @qrcode_type char(1))
AS
BEGIN
    DELETE FROM t_wxd_qrcode_image WHERE qrcode_type = @qrcode_type;
    INSERT INTO t_wxd_qrcode_image (qrcode_type, is_qrcode_print, pic_data) VALUES (@qrcode_type, @is_qrcode_print, @image);
END
GO
-- Old-style special prices of the POS (t_rm_spec_price); "SpecConvertToNew" turns them into promotion plans.
-- other3 holds the source sheet number (2-letter sheet type + branch + number).
CREATE TABLE t_rm_spec_price (
    flow_no        int IDENTITY   NOT NULL PRIMARY KEY,
    item_no        varchar(20)    NULL,
    branch_no      varchar(10)    NULL,
    special_type   varchar(2)     NULL,
    sort_no        int            NULL,
    old_price      numeric(16,4)  NULL,
    spe_price      numeric(16,4)  NULL,
    discount       numeric(16,4)  NULL,
    sale_qty       numeric(16,4)  NULL,
    limited_qty    numeric(16,4)  NULL,
    start_date     datetime       NULL,
    end_date       datetime       NULL,
    begin_time     varchar(8)     NULL,
    end_time       varchar(8)     NULL,
    week           varchar(7)     NULL,
    other1         varchar(20)    NULL,
    other3         varchar(40)    NULL,
    gift_item      varchar(20)    NULL,
    gift_qty       numeric(16,4)  NULL,
    gift_startdate datetime       NULL,
    gift_enddate   datetime       NULL
);
GO
-- Price sheets the special prices come from (the conversion reads their operator and dates).
CREATE TABLE t_pc_price_flow_master (
    sheet_no     varchar(20) NOT NULL PRIMARY KEY,
    trans_no     varchar(2)  NULL,
    approve_flag char(1)     NULL,
    end_date     datetime    NULL,
    oper_id      varchar(10) NULL,
    oper_date    datetime    NULL,
    confirm_man  varchar(10) NULL,
    work_date    datetime    NULL
);
GO
