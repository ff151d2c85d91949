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
    FLOW_NO    NUMERIC(16, 0) NOT NULL PRIMARY KEY,
    branch_no  VARCHAR(10)    NULL,
    oper_date  DATETIME       NULL,
    time_stamp TIMESTAMP
);
IF OBJECT_ID('t_rm_casher_daysum') IS NULL
CREATE TABLE t_rm_casher_daysum (
    branch_no  VARCHAR(10) NOT NULL,
    oper_date  DATETIME    NOT NULL,
    casher_no  VARCHAR(10) NOT NULL,
    pay_way    VARCHAR(10) NOT NULL,
    time_stamp TIMESTAMP,
    PRIMARY KEY (branch_no, oper_date, casher_no, pay_way)
);
IF OBJECT_ID('t_rm_saleman_daysum') IS NULL
CREATE TABLE t_rm_saleman_daysum (
    branch_no  VARCHAR(10) NOT NULL,
    oper_date  DATETIME    NOT NULL,
    sale_man   VARCHAR(10) NOT NULL,
    time_stamp TIMESTAMP,
    PRIMARY KEY (branch_no, oper_date, sale_man)
);
IF OBJECT_ID('t_rm_payin_master') IS NULL
CREATE TABLE t_rm_payin_master (
    sheet_no     VARCHAR(20)    NOT NULL PRIMARY KEY,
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
    time_stamp   TIMESTAMP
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
    pos_no        VARCHAR(30)  NOT NULL PRIMARY KEY,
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
    [timestamp]   TIMESTAMP
);
IF OBJECT_ID('t_rm_possale') IS NULL
CREATE TABLE t_rm_possale (
    com_no           INT IDENTITY(1, 1) NOT NULL,
    pos_no           VARCHAR(30)    NOT NULL,
    flow_id          INT            NOT NULL,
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
    spec_flag        CHAR(1)        NULL,
    spec_sheet_no    VARCHAR(20)    NULL,
    pr_spec_sheet_no VARCHAR(20)    NULL,
    pr_spec_pref_amt NUMERIC(16, 4) NULL,
    ot_spec_sheet_no VARCHAR(20)    NULL,
    ot_spec_pref_amt NUMERIC(16, 4) NULL,
    update_date      DATETIME       NULL,
    [timestamp]      TIMESTAMP,
    PRIMARY KEY (pos_no, flow_id)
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
    PRIMARY KEY (pos_no, flow_id)
);
IF OBJECT_ID('t_rm_card_paylist') IS NULL
CREATE TABLE t_rm_card_paylist (
    com_no       INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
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
    [timestamp]  TIMESTAMP
);
IF OBJECT_ID('t_rm_vipflow') IS NULL
CREATE TABLE t_rm_vipflow (
    com_no       INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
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
    [timestamp]  TIMESTAMP
);
IF OBJECT_ID('t_vip_father_card_master') IS NULL
CREATE TABLE t_vip_father_card_master (
    sheet_no     VARCHAR(20) NOT NULL PRIMARY KEY,
    approve_flag CHAR(1)     NULL
);
IF OBJECT_ID('t_vip_father_card_info') IS NULL
CREATE TABLE t_vip_father_card_info (
    card_no   VARCHAR(30) NOT NULL PRIMARY KEY,
    level_no  VARCHAR(10) NULL,
    father_no VARCHAR(30) NULL,
    oper_date DATETIME    NULL
);
IF OBJECT_ID('t_vip_fathercard_deduct_flow') IS NULL
CREATE TABLE t_vip_fathercard_deduct_flow (
    com_no         NUMERIC(16, 0) NOT NULL PRIMARY KEY,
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
    TIME_STAMP     TIMESTAMP
);
