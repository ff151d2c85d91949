-- 010 JALVINO.Mall.Service: tables read and written by Business (LotteryV3Biz, PosBiz).
-- t_sys_system, t_rm_saleflow, t_bd_item_info belong to the POS database (only the columns used here).
create table t_sys_system (
    sys_var_id varchar(60) not null primary key,
    sys_var_value varchar(255) null
);

create table t_bd_item_info (
    item_no varchar(20) not null primary key,
    item_clsno varchar(20) null,
    item_brand varchar(20) null
);

create table t_rm_saleflow (
    flow_no varchar(30) not null,
    flow_id int not null,
    branch_no varchar(10) null,
    item_no varchar(20) null,
    sell_way char(1) null,
    sale_money numeric(16,4) null,
    primary key (flow_no, flow_id)
);

-- 支付有礼规则：最新一条生效，value 为条件 json，如 [{"no":"0101"}]
create table t_wxsf_pay_reward (
    reward_id int not null primary key,
    condition_type int not null,
    value varchar(4000) null
);

-- 奖励档次：订单金额(分)满 order_amount 赠送 git_value 次抽奖
create table t_wxsf_prize_item (
    reward_id int not null,
    lottery_activity_id bigint not null,
    order_amount int not null,
    git_value int not null
);

-- 未上传成功的抽奖次数 upload_flag: 1 已上传 2 上传失败 3 无匹配规则 空 其他错误
create table t_wxsf_reward_lose (
    flow_no varchar(30) not null primary key,
    card_id varchar(30) null,
    branch_no varchar(10) null,
    openid varchar(64) null,
    lottery_activity_id bigint not null,
    git_value int not null,
    order_amount numeric(16,4) not null,
    upload_flag varchar(1) not null,
    oper_date datetime null
);
