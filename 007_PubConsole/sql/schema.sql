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
