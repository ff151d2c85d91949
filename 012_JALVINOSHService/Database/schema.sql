-- Base tables of the branch database that the service reads and writes and that no script of the
-- product creates; only the columns the service uses. Plain T-SQL, run once on an empty database.
IF OBJECT_ID('t_sys_system') IS NULL
CREATE TABLE t_sys_system (
    sys_var_id    VARCHAR(50)   NOT NULL,
    sys_var_name  NVARCHAR(100) NULL,
    sys_var_value NVARCHAR(500) NULL,
    sys_var_desc  NVARCHAR(200) NULL,
    branch_no     VARCHAR(10)   NULL,
    vch_file      NVARCHAR(500) NULL,
    CONSTRAINT PK_t_sys_system PRIMARY KEY (sys_var_id)
);
IF OBJECT_ID('t_transfer_endpoint') IS NULL
CREATE TABLE t_transfer_endpoint (
    com_table     NVARCHAR(50)   NOT NULL,
    end_timestamp VARBINARY(8)   NULL,
    end_cm_com_no NUMERIC(18, 0) NULL,
    update_date   DATETIME       NULL,
    CONSTRAINT PK_t_transfer_endpoint PRIMARY KEY (com_table)
);
IF OBJECT_ID('sys_BackgroundJob') IS NULL
CREATE TABLE sys_BackgroundJob (
    [Name]        VARCHAR(100)  NOT NULL,
    [Description] NVARCHAR(200) NULL,
    [TypeName]    VARCHAR(300)  NULL,
    [Durable]     BIT           NULL,
    [Recover]     BIT           NULL,
    [DataMap]     NVARCHAR(500) NULL,
    [Group]       VARCHAR(100)  NULL,
    [Cron]        VARCHAR(100)  NULL,
    CONSTRAINT PK_sys_BackgroundJob PRIMARY KEY ([Name])
);
IF OBJECT_ID('sys_DataTransferJournal') IS NULL
CREATE TABLE sys_DataTransferJournal (
    Id          INT IDENTITY(1, 1),
    Dir         INT            NULL,
    DisplayName NVARCHAR(100)  NULL,
    TableName   VARCHAR(100)   NULL,
    [RowCount]  INT            NULL,
    ElapsedTime NUMERIC(18, 0) NULL,
    Success     BIT            NULL,
    Error       NVARCHAR(MAX)  NULL,
    StackTrace  NVARCHAR(MAX)  NULL,
    TransTime   DATETIME       NULL,
    CONSTRAINT PK_sys_DataTransferJournal PRIMARY KEY (Id)
);
IF OBJECT_ID('t_sys_operator_log') IS NULL
CREATE TABLE t_sys_operator_log (
    flow_id       INT IDENTITY(1, 1),
    oper_date     DATETIME       NULL,
    oper_id       VARCHAR(20)    NULL,
    trans_no      VARCHAR(20)    NULL,
    [description] NVARCHAR(500)  NULL,
    computer_name NVARCHAR(100)  NULL,
    memo          NVARCHAR(MAX)  NULL,
    CONSTRAINT PK_t_sys_operator_log PRIMARY KEY (flow_id)
);
IF OBJECT_ID('t_bd_branch_info') IS NULL
CREATE TABLE t_bd_branch_info (
    branch_no    VARCHAR(10)   NOT NULL,
    branch_name  NVARCHAR(50)  NULL,
    property     CHAR(1)       NULL,
    branch_man   NVARCHAR(20)  NULL,
    branch_tel   VARCHAR(30)   NULL,
    branch_add   NVARCHAR(100) NULL,
    trade_type   CHAR(1)       NULL,
    display_flag CHAR(1)       NULL,
    time_stamp   TIMESTAMP,
    CONSTRAINT PK_t_bd_branch_info PRIMARY KEY (branch_no)
);
-- Tables the scheduled jobs read and write (uploads, sale analysis, pay-in, pay-way items, member
-- sale flow, member points, member deduct).
IF OBJECT_ID('sys_upload_error') IS NULL
CREATE TABLE sys_upload_error (
    [name]      VARCHAR(100)  NOT NULL,
    key1        VARCHAR(50)   NOT NULL,
    key2        VARCHAR(50)   NULL,
    key3        VARCHAR(50)   NULL,
    key4        VARCHAR(50)   NULL,
    key5        VARCHAR(50)   NULL,
    err_msg     NVARCHAR(MAX) NULL,
    error_count INT           NULL
);
IF OBJECT_ID('t_rm_daysum') IS NULL
CREATE TABLE t_rm_daysum (
    FLOW_NO    NUMERIC(16, 0) NOT NULL,
    branch_no  VARCHAR(10)    NULL,
    oper_date  DATETIME       NULL,
    time_stamp TIMESTAMP,
    CONSTRAINT PK_t_rm_daysum PRIMARY KEY (FLOW_NO)
);
IF OBJECT_ID('t_rm_casher_daysum') IS NULL
CREATE TABLE t_rm_casher_daysum (
    branch_no  VARCHAR(10) NOT NULL,
    oper_date  DATETIME    NOT NULL,
    casher_no  VARCHAR(10) NOT NULL,
    pay_way    VARCHAR(10) NOT NULL,
    time_stamp TIMESTAMP,
    CONSTRAINT PK_t_rm_casher_daysum PRIMARY KEY (branch_no, oper_date, casher_no, pay_way)
);
IF OBJECT_ID('t_rm_saleman_daysum') IS NULL
CREATE TABLE t_rm_saleman_daysum (
    branch_no  VARCHAR(10) NOT NULL,
    oper_date  DATETIME    NOT NULL,
    sale_man   VARCHAR(10) NOT NULL,
    time_stamp TIMESTAMP,
    CONSTRAINT PK_t_rm_saleman_daysum PRIMARY KEY (branch_no, oper_date, sale_man)
);
IF OBJECT_ID('t_rm_payin_master') IS NULL
CREATE TABLE t_rm_payin_master (
    sheet_no     VARCHAR(20)    NOT NULL,
    trans_no     VARCHAR(10)    NULL,
    branch_no    VARCHAR(10)    NULL,
    selldate     DATETIME       NULL,
    approve_flag CHAR(1)        NULL,
    oper_date    DATETIME       NULL,
    payin_date   DATETIME       NULL,
    sheet_amt    NUMERIC(16, 4) NULL,
    oper_id      VARCHAR(10)    NULL,
    confirm_man  VARCHAR(10)    NULL,
    work_date    DATETIME       NULL,
    memo         NVARCHAR(200)  NULL,
    branch_flag  CHAR(1)        NULL,
    web_flag     CHAR(1)        NULL,
    time_stamp   TIMESTAMP,
    CONSTRAINT PK_t_rm_payin_master PRIMARY KEY (sheet_no)
);
IF OBJECT_ID('t_rm_payin_detail') IS NULL
CREATE TABLE t_rm_payin_detail (
    sheet_no  VARCHAR(20)    NOT NULL,
    pay_way   VARCHAR(10)    NULL,
    amount    NUMERIC(16, 4) NULL,
    par_value NUMERIC(16, 4) NULL,
    rate      NUMERIC(16, 4) NULL,
    memo      NVARCHAR(200)  NULL,
    casher_id VARCHAR(10)    NULL,
    row_id    INT            NULL
);
IF OBJECT_ID('t_rm_payway_itemno') IS NULL
CREATE TABLE t_rm_payway_itemno (
    branch_no  VARCHAR(10)    NULL,
    oper_date  VARCHAR(10)    NULL,
    item_no    VARCHAR(40)    NULL,
    pay_way    VARCHAR(10)    NULL,
    supcust_no VARCHAR(20)    NULL,
    pay_amount NUMERIC(16, 4) NULL,
    vip_amount NUMERIC(16, 4) NULL,
    num1       NUMERIC(16, 4) NULL,
    num2       NUMERIC(16, 4) NULL,
    num3       NUMERIC(16, 4) NULL,
    com_flag   CHAR(1)        NULL,
    [timestamp] TIMESTAMP
);
IF OBJECT_ID('t_rm_sale_analyze') IS NULL
CREATE TABLE t_rm_sale_analyze (
    branch_no  VARCHAR(10)    NULL,
    oper_date  VARCHAR(10)    NULL,
    data_type  VARCHAR(10)    NULL,
    num        NUMERIC(16, 4) NULL,
    half_num   NUMERIC(16, 4) NULL,
    twice_num  NUMERIC(16, 4) NULL,
    real_amt   NUMERIC(16, 4) NULL,
    org_amt    NUMERIC(16, 4) NULL,
    profit_amt NUMERIC(16, 4) NULL,
    num2       NUMERIC(16, 4) NULL,
    com_flag   CHAR(1)        NULL,
    other      VARCHAR(50)    NULL,
    memo       NVARCHAR(200)  NULL
);
IF OBJECT_ID('t_rm_period_sale') IS NULL
CREATE TABLE t_rm_period_sale (
    branch_no   VARCHAR(10)    NULL,
    oper_date   VARCHAR(10)    NULL,
    period      VARCHAR(20)    NULL,
    cust_num    INT            NULL,
    qty         NUMERIC(16, 4) NULL,
    consume_amt NUMERIC(16, 4) NULL,
    avg_consume NUMERIC(16, 4) NULL,
    com_flag    CHAR(1)        NULL,
    other1      VARCHAR(50)    NULL,
    memo        NVARCHAR(200)  NULL
);
IF OBJECT_ID('t_rm_posflow') IS NULL
CREATE TABLE t_rm_posflow (
    com_no        INT IDENTITY(1, 1) NOT NULL,
    pos_no        VARCHAR(30)  NOT NULL,
    flow_no       VARCHAR(20)  NULL,
    branch_no     VARCHAR(10)  NULL,
    oper_id       VARCHAR(10)  NULL,
    vip_no        VARCHAR(20)  NULL,
    oper_date     DATETIME     NULL,
    remote_flag   CHAR(1)      NULL,
    shift_no      VARCHAR(10)  NULL,
    com_flag      CHAR(1)      NULL,
    posid         VARCHAR(10)  NULL,
    uptime        DATETIME     NULL,
    voucher_no    VARCHAR(20)  NULL,
    flowno_rand   VARCHAR(20)  NULL,
    paysum_flag   CHAR(1)      NULL,
    exchange_flag CHAR(1)      NULL,
    kz_no         VARCHAR(20)  NULL,
    scs_flag      CHAR(1)      NULL,
    points_flag   CHAR(1)      NULL,
    other_memo    VARCHAR(100) NULL,
    [timestamp]   TIMESTAMP,
    CONSTRAINT PK_t_rm_posflow PRIMARY KEY (pos_no)
);
IF OBJECT_ID('t_rm_possale') IS NULL
CREATE TABLE t_rm_possale (
    com_no           INT IDENTITY(1, 1) NOT NULL,
    pos_no           VARCHAR(30)    NOT NULL,
    flow_id          INT            NOT NULL,
    flow_no          VARCHAR(20)    NULL,
    item_no          VARCHAR(40)    NULL,
    item_no_Fresh    VARCHAR(40)    NULL,
    sale_price       NUMERIC(16, 4) NULL,
    source_price     NUMERIC(16, 4) NULL,
    in_price         NUMERIC(16, 4) NULL,
    sale_qnty        NUMERIC(16, 4) NULL,
    sale_money       NUMERIC(16, 4) NULL,
    pref_amt         NUMERIC(16, 4) NULL,
    sell_way         CHAR(1)        NULL,
    sale_man         VARCHAR(10)    NULL,
    counter_no       VARCHAR(10)    NULL,
    chr_stan         VARCHAR(10)    NULL,
    kz_flag          CHAR(1)        NULL,
    spec_flag        VARCHAR(10)    NULL,
    spec_sheet_no    VARCHAR(20)    NULL,
    pr_spec_sheet_no VARCHAR(20)    NULL,
    pr_spec_pref_amt NUMERIC(16, 4) NULL,
    ot_spec_sheet_no VARCHAR(20)    NULL,
    ot_spec_pref_amt NUMERIC(16, 4) NULL,
    update_date      DATETIME       NULL,
    [timestamp]      TIMESTAMP,
    CONSTRAINT PK_t_rm_possale PRIMARY KEY (pos_no, flow_id)
);
IF OBJECT_ID('t_rm_pospay') IS NULL
CREATE TABLE t_rm_pospay (
    pos_no      VARCHAR(30)    NOT NULL,
    flow_id     INT            NOT NULL,
    flow_no     VARCHAR(20)    NULL,
    pay_way     VARCHAR(10)    NULL,
    pay_amount  NUMERIC(16, 4) NULL,
    sale_amount NUMERIC(16, 4) NULL,
    sell_way    CHAR(1)        NULL,
    card_no     VARCHAR(30)    NULL,
    memo        NVARCHAR(200)  NULL,
    CONSTRAINT PK_t_rm_pospay PRIMARY KEY (pos_no, flow_id)
);
IF OBJECT_ID('t_rm_card_paylist') IS NULL
CREATE TABLE t_rm_card_paylist (
    com_no       INT IDENTITY(1, 1) NOT NULL,
    flow_no      VARCHAR(20)    NULL,
    branch_no    VARCHAR(10)    NULL,
    card_id      VARCHAR(30)    NULL,
    card_type    VARCHAR(10)    NULL,
    amount       NUMERIC(16, 4) NULL,
    residual_amt NUMERIC(16, 4) NULL,
    vip_acc      NUMERIC(16, 4) NULL,
    pay_time     DATETIME       NULL,
    com_flag     CHAR(1)        NULL,
    other1       VARCHAR(50)    NULL,
    other2       VARCHAR(50)    NULL,
    [timestamp]  TIMESTAMP,
    CONSTRAINT PK_t_rm_card_paylist PRIMARY KEY (com_no)
);
IF OBJECT_ID('t_rm_vipflow') IS NULL
CREATE TABLE t_rm_vipflow (
    com_no       INT IDENTITY(1, 1) NOT NULL,
    Flow_id      INT            NULL,
    flow_no      VARCHAR(20)    NULL,
    branch_no    VARCHAR(10)    NULL,
    card_id      VARCHAR(30)    NULL,
    Item_no      VARCHAR(40)    NULL,
    Item_qty     NUMERIC(16, 4) NULL,
    Vip_amt      NUMERIC(16, 4) NULL,
    Vip_acc      NUMERIC(16, 4) NULL,
    Residual_amt NUMERIC(16, 4) NULL,
    Type_id      VARCHAR(10)    NULL,
    Pos_flow     VARCHAR(30)    NULL,
    Db_no        VARCHAR(10)    NULL,
    Record_mark  VARCHAR(10)    NULL,
    Com_flag     CHAR(1)        NULL,
    oper_id      VARCHAR(10)    NULL,
    oper_date    DATETIME       NULL,
    [timestamp]  TIMESTAMP,
    CONSTRAINT PK_t_rm_vipflow PRIMARY KEY (com_no)
);
IF OBJECT_ID('t_vip_father_card_master') IS NULL
CREATE TABLE t_vip_father_card_master (
    sheet_no     VARCHAR(20) NOT NULL,
    approve_flag CHAR(1)     NULL,
    CONSTRAINT PK_t_vip_father_card_master PRIMARY KEY (sheet_no)
);
IF OBJECT_ID('t_vip_father_card_info') IS NULL
CREATE TABLE t_vip_father_card_info (
    card_no   VARCHAR(30) NOT NULL,
    level_no  VARCHAR(10) NULL,
    father_no VARCHAR(30) NULL,
    oper_date DATETIME    NULL,
    CONSTRAINT PK_t_vip_father_card_info PRIMARY KEY (card_no)
);
IF OBJECT_ID('t_vip_fathercard_deduct_flow') IS NULL
CREATE TABLE t_vip_fathercard_deduct_flow (
    com_no         NUMERIC(16, 0) NOT NULL,
    flow_id        NUMERIC(16, 0) NULL,
    father_card    VARCHAR(30)    NULL,
    card_id        VARCHAR(30)    NULL,
    deduct_no      VARCHAR(20)    NULL,
    flow_no        VARCHAR(20)    NULL,
    branch_no      VARCHAR(10)    NULL,
    oper_date      DATETIME       NULL,
    item_no        VARCHAR(40)    NULL,
    sale_qty       NUMERIC(16, 4) NULL,
    sale_amt       NUMERIC(16, 4) NULL,
    deduct_rate    NUMERIC(16, 4) NULL,
    deduct_amt     NUMERIC(16, 4) NULL,
    push_way       VARCHAR(10)    NULL,
    plan_no        VARCHAR(20)    NULL,
    deduct_type    VARCHAR(10)    NULL,
    Fa_status      CHAR(1)        NULL,
    fa_date        DATETIME       NULL,
    fa_flow_no     VARCHAR(20)    NULL,
    deduct_rate2   NUMERIC(16, 4) NULL,
    memo           NVARCHAR(200)  NULL,
    calculate_date DATETIME       NULL,
    flow_date      DATETIME       NULL,
    TIME_STAMP     TIMESTAMP,
    CONSTRAINT PK_t_vip_fathercard_deduct_flow PRIMARY KEY (com_no)
);
IF OBJECT_ID('t_vip_fathercard_deduct_error') IS NULL
CREATE TABLE t_vip_fathercard_deduct_error (
    branch_no VARCHAR(10)   NULL,
    com_no    NUMERIC(16, 0) NULL,
    flow_no   VARCHAR(20)   NULL,
    flow_date DATETIME      NULL,
    err_info  VARCHAR(8000) NULL
);
-- Number of rows of the day (@oper_date) whose FLOW_NO is repeated (DaysumUploadCheckHandler).
IF OBJECT_ID('sp_check_duplicate_daysum') IS NULL
EXEC('CREATE PROCEDURE sp_check_duplicate_daysum @oper_date VARCHAR(10) AS
SELECT COUNT(1) FROM (SELECT FLOW_NO FROM t_rm_daysum WHERE oper_date = @oper_date GROUP BY FLOW_NO HAVING COUNT(1) > 1) t');
-- Tables, views, functions and procedures the head-office report services read (Socket/Rtm, Socket/Prc,
-- Socket/Sys, Socket/Adm); only the columns they use.
IF NOT EXISTS (SELECT 1 FROM syscolumns WHERE id = OBJECT_ID('t_rm_casher_daysum') AND name = 'sale_way')
ALTER TABLE t_rm_casher_daysum ADD sale_way CHAR(1) NULL, coin_no VARCHAR(10) NULL, pay_amt NUMERIC(16, 4) NULL,
    real_amt NUMERIC(16, 4) NULL, other1 VARCHAR(20) NULL, num3 NUMERIC(16, 4) NULL;
IF OBJECT_ID('t_rm_saleflow') IS NULL
CREATE TABLE t_rm_saleflow (
    com_no       INT IDENTITY(1, 1) NOT NULL,
    flow_no      VARCHAR(20)    NOT NULL,
    flow_id      INT            NOT NULL,
    branch_no    VARCHAR(10)    NULL,
    item_no      VARCHAR(40)    NULL,
    sale_price   NUMERIC(16, 4) NULL,
    source_price NUMERIC(16, 4) NULL,
    sale_qnty    NUMERIC(16, 4) NULL,
    sale_money   NUMERIC(16, 4) NULL,
    sell_way     CHAR(1)        NULL,
    oper_id      VARCHAR(10)    NULL,
    sale_man     VARCHAR(10)    NULL,
    counter_no   VARCHAR(10)    NULL,
    oper_date    DATETIME       NULL,
    voucher_no   VARCHAR(20)    NULL,
    flowno_rand  VARCHAR(20)    NULL,
    spec_flag    VARCHAR(10)    NULL,
    spec_sheet_no VARCHAR(20)   NULL,
    pref_amt     NUMERIC(16, 4) NULL,
    CONSTRAINT PK_t_rm_saleflow PRIMARY KEY (flow_no, flow_id)
);
IF OBJECT_ID('t_rm_payflow') IS NULL
CREATE TABLE t_rm_payflow (
    com_no      INT IDENTITY(1, 1) NOT NULL,
    flow_no     VARCHAR(20)    NOT NULL,
    flow_id     INT            NOT NULL,
    branch_no   VARCHAR(10)    NULL,
    sale_amount NUMERIC(16, 4) NULL,
    pay_way     VARCHAR(10)    NULL,
    pay_amount  NUMERIC(16, 4) NULL,
    coin_no     VARCHAR(10)    NULL,
    coin_rate   NUMERIC(16, 4) NULL,
    sell_way    CHAR(1)        NULL,
    card_no     VARCHAR(30)    NULL,
    vip_no      VARCHAR(20)    NULL,
    oper_id     VARCHAR(10)    NULL,
    oper_date   DATETIME       NULL,
    counter_no  VARCHAR(10)    NULL,
    sale_man    VARCHAR(10)    NULL,
    memo        NVARCHAR(200)  NULL,
    voucher_no  VARCHAR(20)    NULL,
    flowno_rand VARCHAR(20)    NULL,
    uptime      DATETIME       NULL,
    posid       VARCHAR(10)    NULL,
    CONSTRAINT PK_t_rm_payflow PRIMARY KEY (flow_no, flow_id)
);
IF OBJECT_ID('t_bd_item_info') IS NULL
CREATE TABLE t_bd_item_info (
    item_no      VARCHAR(40)    NOT NULL,
    item_subno   VARCHAR(40)    NULL,
    item_name    NVARCHAR(100)  NULL,
    item_clsno   VARCHAR(20)    NULL,
    item_brand   VARCHAR(20)    NULL,
    item_size    NVARCHAR(40)   NULL,
    unit_no      NVARCHAR(10)   NULL,
    sale_price   NUMERIC(16, 4) NULL,
    main_supcust VARCHAR(20)    NULL,
    item_supcust VARCHAR(20)    NULL,
    dept_clsno   VARCHAR(20)    NULL,
    dpfm_type    CHAR(1)        NULL,
    return_rate  NUMERIC(16, 4) NULL,
    sup_ly_rate  NUMERIC(16, 4) NULL,
    other1       NVARCHAR(40)   NULL,
    price        NUMERIC(16, 4) NULL,
    vip_price    NUMERIC(16, 4) NULL,
    vip_price1   NUMERIC(16, 4) NULL,
    vip_price2   NUMERIC(16, 4) NULL,
    trans_price  NUMERIC(16, 4) NULL,
    base_price   NUMERIC(16, 4) NULL,
    item_sup_flag CHAR(1)       NULL,
    CONSTRAINT PK_t_bd_item_info PRIMARY KEY (item_no)
);
IF OBJECT_ID('t_bd_item_cls') IS NULL
CREATE TABLE t_bd_item_cls (
    item_clsno   VARCHAR(20)  NOT NULL,
    item_clsname NVARCHAR(50) NULL,
    cls_parent   VARCHAR(20)  NULL,
    CONSTRAINT PK_t_bd_item_cls PRIMARY KEY (item_clsno)
);
IF OBJECT_ID('t_bd_base_code') IS NULL
CREATE TABLE t_bd_base_code (
    type_no   VARCHAR(10)  NOT NULL,
    code_id   VARCHAR(20)  NOT NULL,
    code_name NVARCHAR(50) NULL,
    CONSTRAINT PK_t_bd_base_code PRIMARY KEY (type_no, code_id)
);
IF OBJECT_ID('t_bd_payment_info') IS NULL
CREATE TABLE t_bd_payment_info (
    pay_way  VARCHAR(10)    NOT NULL,
    pay_name NVARCHAR(50)   NULL,
    pay_flag CHAR(1)        NULL,
    rate       NUMERIC(16, 4) NULL,
    other_flag VARCHAR(10)    NULL,
    CONSTRAINT PK_t_bd_payment_info PRIMARY KEY (pay_way)
);
IF OBJECT_ID('t_rm_cashier') IS NULL
CREATE TABLE t_rm_cashier (
    cashier_id   VARCHAR(10)  NOT NULL,
    cashier_name NVARCHAR(50) NULL,
    branch_no    VARCHAR(10)  NULL,
    CONSTRAINT PK_t_rm_cashier PRIMARY KEY (cashier_id)
);
IF OBJECT_ID('t_rm_saleman') IS NULL
CREATE TABLE t_rm_saleman (
    sale_id   VARCHAR(10)  NOT NULL,
    sale_name NVARCHAR(50) NULL,
    branch_no VARCHAR(10)  NULL,
    CONSTRAINT PK_t_rm_saleman PRIMARY KEY (sale_id)
);
IF OBJECT_ID('t_rm_counter') IS NULL
CREATE TABLE t_rm_counter (
    counter_id   VARCHAR(10)  NOT NULL,
    counter_name NVARCHAR(50) NULL,
    CONSTRAINT PK_t_rm_counter PRIMARY KEY (counter_id)
);
IF OBJECT_ID('t_sys_operator') IS NULL
CREATE TABLE t_sys_operator (
    oper_id   VARCHAR(10)  NOT NULL,
    oper_name NVARCHAR(50) NULL,
    CONSTRAINT PK_t_sys_operator PRIMARY KEY (oper_id)
);
IF OBJECT_ID('t_rm_shift_daysum') IS NULL
CREATE TABLE t_rm_shift_daysum (
    branch_no VARCHAR(10)    NOT NULL,
    oper_date DATETIME       NOT NULL,
    casher_no VARCHAR(10)    NOT NULL,
    shift_no  VARCHAR(10)    NOT NULL,
    sale_way  CHAR(1)        NOT NULL,
    pay_way   VARCHAR(10)    NOT NULL,
    coin_no   VARCHAR(10)    NULL,
    pay_amt   NUMERIC(16, 4) NULL,
    real_amt  NUMERIC(16, 4) NULL,
    other1    VARCHAR(20)    NULL,
    other2    VARCHAR(20)    NULL
);
IF OBJECT_ID('t_rm_operator_log') IS NULL
CREATE TABLE t_rm_operator_log (
    flow_id    INT IDENTITY(1, 1) NOT NULL,
    branch_no  VARCHAR(10)    NULL,
    pos_id     VARCHAR(10)    NULL,
    oper_date  DATETIME       NULL,
    cashier_no VARCHAR(10)    NULL,
    oper_type  VARCHAR(10)    NULL,
    item_no    VARCHAR(40)    NULL,
    num1       NUMERIC(16, 4) NULL,
    money      NUMERIC(16, 4) NULL,
    memo       NVARCHAR(200)  NULL,
    process    NVARCHAR(50)   NULL,
    sheet_no   VARCHAR(30)    NULL,
    shift      VARCHAR(10)    NULL,
    other1     NVARCHAR(50)   NULL,
    CONSTRAINT PK_t_rm_operator_log PRIMARY KEY (flow_id)
);
IF OBJECT_ID('t_rm_log') IS NULL
CREATE TABLE t_rm_log (
    id             INT IDENTITY(1, 1) NOT NULL,
    branch_no      VARCHAR(10)    NULL,
    cash_no        VARCHAR(10)    NULL,
    cashier_id     VARCHAR(10)    NULL,
    cashier_name   NVARCHAR(50)   NULL,
    flow_no        VARCHAR(30)    NULL,
    oper_date      DATETIME       NULL,
    record_type    VARCHAR(10)    NULL,
    record_descrip NVARCHAR(500)  NULL,
    shift_no       VARCHAR(10)    NULL,
    other1         NVARCHAR(50)   NULL,
    stacktrace     NVARCHAR(MAX)  NULL,
    CONSTRAINT PK_t_rm_log PRIMARY KEY (id)
);
IF OBJECT_ID('t_rm_pos_account') IS NULL
CREATE TABLE t_rm_pos_account (
    branch_no  VARCHAR(10)    NOT NULL,
    pos_no     VARCHAR(10)    NOT NULL,
    cashier_id VARCHAR(10)    NULL,
    flow_id    INT            NOT NULL,
    oper_date  DATETIME       NULL,
    start_time DATETIME       NULL,
    end_time   DATETIME       NULL,
    sale_amt   NUMERIC(16, 4) NULL,
    hand_amt   NUMERIC(16, 4) NULL,
    com_flag   CHAR(1)        NULL
);
IF OBJECT_ID('t_rm_salecust_send') IS NULL
CREATE TABLE t_rm_salecust_send (
    flow_no     VARCHAR(20)    NOT NULL,
    branch_no   VARCHAR(10)    NULL,
    oper_id     VARCHAR(10)    NULL,
    oper_date   DATETIME       NULL,
    cust_name   NVARCHAR(50)   NULL,
    cust_addr   NVARCHAR(200)  NULL,
    cust_tel    VARCHAR(30)    NULL,
    cust_man    NVARCHAR(50)   NULL,
    cust_other1 NVARCHAR(50)   NULL,
    cust_other2 NVARCHAR(50)   NULL,
    cust_other3 NVARCHAR(50)   NULL,
    sale_amt    NUMERIC(16, 4) NULL,
    pay_flag    CHAR(1)        NULL,
    send_oper   VARCHAR(10)    NULL,
    take_change NUMERIC(16, 4) NULL,
    CONSTRAINT PK_t_rm_salecust_send PRIMARY KEY (flow_no)
);
IF OBJECT_ID('t_rm_order_saleflow') IS NULL
CREATE TABLE t_rm_order_saleflow (
    flow_no      VARCHAR(20)    NOT NULL,
    flow_id      INT            NOT NULL,
    branch_no    VARCHAR(10)    NULL,
    pos_no       VARCHAR(30)    NULL,
    item_no      VARCHAR(40)    NULL,
    sale_price   NUMERIC(16, 4) NULL,
    source_price NUMERIC(16, 4) NULL,
    sale_qnty    NUMERIC(16, 4) NULL,
    sale_money   NUMERIC(16, 4) NULL,
    sell_way     CHAR(1)        NULL,
    sale_man     VARCHAR(10)    NULL,
    oper_id      VARCHAR(10)    NULL,
    oper_date    DATETIME       NULL,
    cust_no      VARCHAR(20)    NULL,
    cust_name    NVARCHAR(50)   NULL,
    cust_addr    NVARCHAR(200)  NULL,
    cust_tel     VARCHAR(30)    NULL,
    order_amt    NUMERIC(16, 4) NULL,
    out_date     DATETIME       NULL,
    memo         NVARCHAR(200)  NULL,
    other1       VARCHAR(20)    NULL,
    other2       NVARCHAR(50)   NULL,
    CONSTRAINT PK_t_rm_order_saleflow PRIMARY KEY (flow_no, flow_id)
);
IF OBJECT_ID('t_rm_invoice_flow') IS NULL
CREATE TABLE t_rm_invoice_flow (
    kpflow_no    VARCHAR(30)    NOT NULL,
    flow_no      VARCHAR(20)    NULL,
    invoice_date DATETIME       NULL,
    oper_no      VARCHAR(10)    NULL,
    qrcode_url   NVARCHAR(500)  NULL,
    invoice_amt  NUMERIC(16, 4) NULL,
    branch_no    VARCHAR(10)    NULL,
    CONSTRAINT PK_t_rm_invoice_flow PRIMARY KEY (kpflow_no)
);
IF OBJECT_ID('t_rm_like') IS NULL
CREATE TABLE t_rm_like (
    item_no      VARCHAR(40)    NOT NULL,
    rela_item_no VARCHAR(40)    NOT NULL,
    tog_times    INT            NULL,
    sim          NUMERIC(16, 4) NULL,
    CONSTRAINT PK_t_rm_like PRIMARY KEY (item_no, rela_item_no)
);
IF OBJECT_ID('t_rm_item_sale_times') IS NULL
CREATE TABLE t_rm_item_sale_times (
    item_no    VARCHAR(40) NOT NULL,
    item_times INT         NULL,
    CONSTRAINT PK_t_rm_item_sale_times PRIMARY KEY (item_no)
);
IF OBJECT_ID('t_pub_plan_master') IS NULL
CREATE TABLE t_pub_plan_master (
    plan_no     VARCHAR(20)   NOT NULL,
    plan_name   NVARCHAR(100) NULL,
    plan_memo   NVARCHAR(200) NULL,
    range_flag  CHAR(1)       NULL,
    confirm_man VARCHAR(10)   NULL,
    CONSTRAINT PK_t_pub_plan_master PRIMARY KEY (plan_no)
);
IF OBJECT_ID('t_pub_plan_detail_b') IS NULL
CREATE TABLE t_pub_plan_detail_b (
    plan_no    VARCHAR(20)    NOT NULL,
    range_flag CHAR(1)        NOT NULL,
    item_no    VARCHAR(40)    NOT NULL,
    [value]    NVARCHAR(50)   NULL,
    extvalue   NVARCHAR(50)   NULL,
    num1       NUMERIC(16, 4) NULL
);
IF OBJECT_ID('t_pub_plan_rule') IS NULL
CREATE TABLE t_pub_plan_rule (
    rule_no       VARCHAR(10)   NOT NULL,
    rule_describe NVARCHAR(100) NULL,
    CONSTRAINT PK_t_pub_plan_rule PRIMARY KEY (rule_no)
);
-- Special-price kinds (spec_flag) by name: base codes of type 'SP'.
IF OBJECT_ID('v_prom_spec') IS NULL
EXEC('CREATE VIEW v_prom_spec AS SELECT code_id AS spec_id, code_name AS spec_name FROM t_bd_base_code WHERE type_no = ''SP''');
-- Length of a store number (the head-office branch prefix of its sub-branch numbers).
IF OBJECT_ID('fn_gethqlen') IS NULL
EXEC('CREATE FUNCTION fn_gethqlen() RETURNS INT AS
BEGIN
    RETURN ISNULL((SELECT MIN(LEN(RTRIM(branch_no))) FROM t_bd_branch_info), 4)
END');
-- "[id]name".
IF OBJECT_ID('fn_get_nameJoinId') IS NULL
EXEC('CREATE FUNCTION fn_get_nameJoinId(@id VARCHAR(40), @name NVARCHAR(100)) RETURNS NVARCHAR(150) AS
BEGIN
    RETURN ''['' + RTRIM(ISNULL(@id, '''')) + '']'' + ISNULL(@name, '''')
END');
-- Member (card) sales by flow for a branch prefix and period, page @pageindex (from 1) of @pagesize rows
-- (all rows when @pagesize is 0); an empty @card_id means every member card.
IF OBJECT_ID('pr_wxsf_vip_sale_flow_new') IS NULL
EXEC('CREATE PROCEDURE pr_wxsf_vip_sale_flow_new @card_id VARCHAR(20), @branch_no VARCHAR(6), @begin_date DATETIME,
    @end_date DATETIME, @pageindex INT, @pagesize INT AS
SELECT t.branch_no, b.branch_name, t.flow_no, t.card_id, t.oper_date, t.sale_amt
FROM (SELECT ROW_NUMBER() OVER (ORDER BY MIN(p.oper_date), p.flow_no) AS rn, p.branch_no, p.flow_no, p.vip_no AS card_id,
             MIN(p.oper_date) AS oper_date, SUM(CASE WHEN p.sell_way = ''B'' THEN -p.pay_amount ELSE p.pay_amount END) AS sale_amt
      FROM t_rm_payflow p
      WHERE ISNULL(p.vip_no, '''') <> '''' AND p.vip_no LIKE @card_id + ''%'' AND p.branch_no LIKE @branch_no
        AND p.oper_date BETWEEN @begin_date AND @end_date
      GROUP BY p.branch_no, p.flow_no, p.vip_no) t
LEFT JOIN t_bd_branch_info b ON b.branch_no = t.branch_no
WHERE @pagesize <= 0 OR (t.rn > (CASE WHEN @pageindex < 1 THEN 0 ELSE @pageindex - 1 END) * @pagesize
                         AND t.rn <= (CASE WHEN @pageindex < 1 THEN 1 ELSE @pageindex END) * @pagesize)
ORDER BY t.rn');
-- The items' prices (DownloadType.ItemPrice writes them into t_bd_item_info): the name its breakpoint and row count go by.
IF OBJECT_ID('t_bd_item_price') IS NULL
EXEC('CREATE VIEW t_bd_item_price AS SELECT item_no, price, sale_price, vip_price, vip_price1, vip_price2, trans_price, base_price FROM t_bd_item_info');
-- Branch stock prices, downloaded in batches (DownloadType.StockPriceData).
IF OBJECT_ID('t_bd_branch_price') IS NULL
CREATE TABLE t_bd_branch_price (
    branch_no  VARCHAR(10)    NOT NULL,
    item_no    VARCHAR(40)    NOT NULL,
    sale_price NUMERIC(16, 4) NULL,
    vip_price  NUMERIC(16, 4) NULL,
    CONSTRAINT PK_t_bd_branch_price PRIMARY KEY (branch_no, item_no)
);
IF OBJECT_ID('t_rm_vip_set') IS NULL
CREATE TABLE t_rm_vip_set (
    vip_item_cls VARCHAR(20)    NOT NULL,
    vip_amt      NUMERIC(16, 4) NOT NULL,
    vip_num      NUMERIC(16, 4) NULL,
    other1       VARCHAR(20)    NULL,
    num1         NUMERIC(16, 4) NULL,
    branch_no    VARCHAR(10)    NOT NULL DEFAULT '',
    levelNo      VARCHAR(10)    NOT NULL DEFAULT '',
    CONSTRAINT PK_t_rm_vip_set PRIMARY KEY (vip_item_cls, branch_no, levelNo)
);
IF OBJECT_ID('t_pc_price_flow_master') IS NULL
CREATE TABLE t_pc_price_flow_master (
    sheet_no     VARCHAR(20)  NOT NULL,
    trans_no     VARCHAR(4)   NOT NULL,
    branchlist   VARCHAR(255) NOT NULL,
    week         CHAR(7)      NOT NULL,
    valid_date   DATETIME     NOT NULL,
    end_date     DATETIME     NOT NULL,
    valid_flag   CHAR(1)      NOT NULL,
    approve_flag CHAR(1)      NOT NULL,
    work_date    DATETIME     NOT NULL,
    CONSTRAINT PK_t_pc_price_flow_master PRIMARY KEY (sheet_no)
);
IF OBJECT_ID('t_pc_price_flow_detail') IS NULL
CREATE TABLE t_pc_price_flow_detail (
    sheet_no   VARCHAR(20)    NOT NULL,
    item_no    VARCHAR(20)    NOT NULL,
    num1       NUMERIC(16, 4) NOT NULL,
    begin_time CHAR(8)        NOT NULL,
    end_time   CHAR(8)        NOT NULL
);
-- PLUS member item prices (DownloadType.PlusItemData).
IF OBJECT_ID('t_vip_plus_item') IS NULL
CREATE TABLE t_vip_plus_item (
    item_no    VARCHAR(40)    NOT NULL,
    plus_price NUMERIC(16, 4) NULL,
    branch_no  VARCHAR(10)    NOT NULL,
    start_date DATETIME       NULL,
    end_date   DATETIME       NULL,
    CONSTRAINT PK_t_vip_plus_item PRIMARY KEY (item_no, branch_no)
);
-- PLUS members (DownloadType.PlusVip).
IF OBJECT_ID('t_vip_plus_info') IS NULL
CREATE TABLE t_vip_plus_info (
    card_id    VARCHAR(20) NOT NULL,
    plus_type  VARCHAR(10) NOT NULL,
    start_date DATETIME    NULL,
    end_date   DATETIME    NULL,
    status     CHAR(1)     NULL,
    CONSTRAINT PK_t_vip_plus_info PRIMARY KEY (card_id, plus_type)
);
-- Downloads each handled by its own {DownloadType}DownloadHandler: second-screen settings (DualSetting),
-- member system parameters (VipSysParameter), commission plans (VipDeductPlan), rebate plans (VipRebatePlan).
IF OBJECT_ID('t_sys_dual') IS NULL
CREATE TABLE t_sys_dual (
    id          INT            NOT NULL,
    var_id      VARCHAR(50)    NULL,
    var_value   NVARCHAR(500)  NULL,
    branch_list VARCHAR(500)   NULL,
    file_body   VARBINARY(MAX) NULL,
    CONSTRAINT PK_t_sys_dual PRIMARY KEY (id)
);
IF OBJECT_ID('t_vip_system') IS NULL
CREATE TABLE t_vip_system (
    sys_var_id    VARCHAR(50)   NOT NULL,
    sys_var_name  NVARCHAR(100) NULL,
    sys_var_value NVARCHAR(500) NULL,
    branch_no     VARCHAR(10)   NOT NULL,
    levelNo       VARCHAR(10)   NOT NULL,
    CONSTRAINT PK_t_vip_system PRIMARY KEY (sys_var_id, branch_no, levelNo)
);
IF OBJECT_ID('t_vip_father_card_plan') IS NULL
CREATE TABLE t_vip_father_card_plan (
    plan_no    VARCHAR(20)   NOT NULL,
    plan_name  NVARCHAR(100) NULL,
    start_date DATETIME      NULL,
    end_date   DATETIME      NULL,
    status     CHAR(1)       NULL,
    CONSTRAINT PK_t_vip_father_card_plan PRIMARY KEY (plan_no)
);
IF OBJECT_ID('t_vip_father_card_detail') IS NULL
CREATE TABLE t_vip_father_card_detail (
    plan_no      VARCHAR(20)    NOT NULL,
    item_no      VARCHAR(40)    NOT NULL,
    level_no     VARCHAR(10)    NOT NULL,
    deduct_rate  NUMERIC(16, 4) NULL,
    deduct_rate1 NUMERIC(16, 4) NULL,
    deduct_amt   NUMERIC(16, 4) NULL,
    CONSTRAINT PK_t_vip_father_card_detail PRIMARY KEY (plan_no, item_no, level_no)
);
IF OBJECT_ID('t_vip_rebate_plan') IS NULL
CREATE TABLE t_vip_rebate_plan (
    plan_no    VARCHAR(20)   NOT NULL,
    plan_name  NVARCHAR(100) NULL,
    start_date DATETIME      NULL,
    end_date   DATETIME      NULL,
    status     CHAR(1)       NULL,
    CONSTRAINT PK_t_vip_rebate_plan PRIMARY KEY (plan_no)
);
IF OBJECT_ID('t_vip_rebate_plan_branch') IS NULL
CREATE TABLE t_vip_rebate_plan_branch (
    plan_no   VARCHAR(20) NOT NULL,
    branch_no VARCHAR(10) NOT NULL,
    CONSTRAINT PK_t_vip_rebate_plan_branch PRIMARY KEY (plan_no, branch_no)
);
IF OBJECT_ID('t_vip_rebate_plan_detail') IS NULL
CREATE TABLE t_vip_rebate_plan_detail (
    plan_no     VARCHAR(20)    NOT NULL,
    item_no     VARCHAR(40)    NOT NULL,
    rebate_rate NUMERIC(16, 4) NULL,
    rebate_amt  NUMERIC(16, 4) NULL,
    CONSTRAINT PK_t_vip_rebate_plan_detail PRIMARY KEY (plan_no, item_no)
);
