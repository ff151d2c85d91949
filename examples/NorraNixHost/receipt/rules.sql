-- Sample rules: points by amount, class 01 earns 1 point per 10, Wednesdays count double.
INSERT INTO t_sys_system(sys_var_id, sys_var_value) VALUES('pos_record_vip', '1');
INSERT INTO t_sys_system(sys_var_id, sys_var_value) VALUES('pos_consume_type', '1');
INSERT INTO t_sys_system(sys_var_id, sys_var_value) VALUES('gl_itm_cls_nolen', '2');
INSERT INTO t_sys_system(sys_var_id, sys_var_value) VALUES('pos_vip_weekn_double', '1/星期三');
INSERT INTO t_sys_system(sys_var_id, sys_var_value) VALUES('pos_vip_multi_week', '2');
INSERT INTO t_rm_vip_set(vip_item_cls, vip_amt) VALUES('01', 10);
