-- Tables the points rules are loaded from (VipAcc.InitAccParam), in the back office database.
CREATE TABLE t_sys_system (
    sys_var_id    varchar(50)  NOT NULL PRIMARY KEY,
    sys_var_name  varchar(100) NULL,
    sys_var_value varchar(255) NULL
);

-- Points per class: vip_amt is the money for one point on items of class vip_item_cls.
CREATE TABLE t_rm_vip_set (
    vip_item_cls varchar(20)    NOT NULL PRIMARY KEY,
    vip_amt      decimal(16, 4) NOT NULL
);

-- Time-slot point multipliers (trans_no 'JF'): week holds one 0/1 flag per weekday, DATEPART(dw) order.
CREATE TABLE t_pc_price_flow_master (
    sheet_no     varchar(20)  NOT NULL PRIMARY KEY,
    trans_no     varchar(4)   NOT NULL,
    branchlist   varchar(255) NOT NULL,
    week         char(7)      NOT NULL,
    valid_date   datetime     NOT NULL,
    end_date     datetime     NOT NULL,
    valid_flag   char(1)      NOT NULL,
    approve_flag char(1)      NOT NULL,
    work_date    datetime     NOT NULL
);

CREATE TABLE t_pc_price_flow_detail (
    sheet_no   varchar(20)    NOT NULL,
    item_no    varchar(20)    NOT NULL,
    num1       decimal(16, 4) NOT NULL,
    begin_time char(8)        NOT NULL,
    end_time   char(8)        NOT NULL
);
