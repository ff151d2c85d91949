-- a pay-reward rule (item 6901 listed: 50 yuan 1 time, 100 yuan 3 times, activity 501), the key, and a failed
-- sale waiting for the retry timer (activity not yet known, its sale lines below)
insert into t_sys_system(sys_var_id, sys_var_value) values('wxsf_privateSecretKey', '0123456789ABCDEF');
insert into t_sys_system(sys_var_id, sys_var_value) values('wxsf_privateSecretOffset', 'ABCDEF0123456789');
insert into t_wxsf_pay_reward(reward_id, condition_type, value) values(1, 2, '[{"no":"6901"}]');
insert into t_wxsf_prize_item(reward_id, lottery_activity_id, order_amount, git_value) values(1, 501, 5000, 1);
insert into t_wxsf_prize_item(reward_id, lottery_activity_id, order_amount, git_value) values(1, 501, 10000, 3);
insert into t_bd_item_info(item_no, item_clsno, item_brand) values('6901', '0101', 'B01');
insert into t_rm_saleflow(flow_no, flow_id, branch_no, item_no, sell_way, sale_money) values('0001202612170001', 1, '0001', '6901', 'A', 120);
insert into t_wxsf_reward_lose(flow_no, card_id, branch_no, openid, lottery_activity_id, git_value, order_amount, upload_flag) values('0001202612170001', 'C1003', '0001', 'o-demo-3', 0, 0, 120, '');
