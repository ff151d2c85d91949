-- Base tables of the branch database that the service reads and writes and that no script of the
-- product creates; only the columns the service uses. Plain T-SQL, run once on an empty database.
IF OBJECT_ID('t_sys_system') IS NULL
CREATE TABLE t_sys_system (
    sys_var_id    VARCHAR(50)   NOT NULL PRIMARY KEY,
    sys_var_name  NVARCHAR(100) NULL,
    sys_var_value NVARCHAR(500) NULL,
    sys_var_desc  NVARCHAR(200) NULL,
    branch_no     VARCHAR(10)   NULL,
    vch_file      NVARCHAR(500) NULL
);
IF OBJECT_ID('t_transfer_endpoint') IS NULL
CREATE TABLE t_transfer_endpoint (
    com_table     NVARCHAR(50)   NOT NULL PRIMARY KEY,
    end_timestamp VARBINARY(8)   NULL,
    end_cm_com_no NUMERIC(18, 0) NULL,
    update_date   DATETIME       NULL
);
IF OBJECT_ID('sys_BackgroundJob') IS NULL
CREATE TABLE sys_BackgroundJob (
    [Name]        VARCHAR(100)  NOT NULL PRIMARY KEY,
    [Description] NVARCHAR(200) NULL,
    [TypeName]    VARCHAR(300)  NULL,
    [Durable]     BIT           NULL,
    [Recover]     BIT           NULL,
    [DataMap]     NVARCHAR(500) NULL,
    [Group]       VARCHAR(100)  NULL,
    [Cron]        VARCHAR(100)  NULL
);
IF OBJECT_ID('sys_DataTransferJournal') IS NULL
CREATE TABLE sys_DataTransferJournal (
    Id          INT IDENTITY(1, 1) PRIMARY KEY,
    Dir         INT            NULL,
    DisplayName NVARCHAR(100)  NULL,
    TableName   VARCHAR(100)   NULL,
    [RowCount]  INT            NULL,
    ElapsedTime NUMERIC(18, 0) NULL,
    Success     BIT            NULL,
    Error       NVARCHAR(MAX)  NULL,
    StackTrace  NVARCHAR(MAX)  NULL,
    TransTime   DATETIME       NULL
);
IF OBJECT_ID('t_sys_operator_log') IS NULL
CREATE TABLE t_sys_operator_log (
    flow_id       INT IDENTITY(1, 1) PRIMARY KEY,
    oper_date     DATETIME       NULL,
    oper_id       VARCHAR(20)    NULL,
    trans_no      VARCHAR(20)    NULL,
    [description] NVARCHAR(500)  NULL,
    computer_name NVARCHAR(100)  NULL,
    memo          NVARCHAR(MAX)  NULL
);
IF OBJECT_ID('t_bd_branch_info') IS NULL
CREATE TABLE t_bd_branch_info (
    branch_no    VARCHAR(10)   NOT NULL PRIMARY KEY,
    branch_name  NVARCHAR(50)  NULL,
    property     CHAR(1)       NULL,
    branch_man   NVARCHAR(20)  NULL,
    branch_tel   VARCHAR(30)   NULL,
    branch_add   NVARCHAR(100) NULL,
    trade_type   CHAR(1)       NULL,
    display_flag CHAR(1)       NULL,
    time_stamp   TIMESTAMP
);
