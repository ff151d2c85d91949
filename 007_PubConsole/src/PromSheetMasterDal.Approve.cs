/*
 * Turns plan entities into SqlParameter arrays filled by position, and runs the SQL that ends,
 * approves and reads the state of a plan in t_pub_plan_master, plus a query that totals pay-ins.
 * GetInsertParamete picks a parameter layout by the entity's runtime type name. The master layout
 * uses fixed names, while the five child layouts (detail, branch, flow, detail_b, sendext) add the
 * caller's index to every name. Each value is written by array position, so every assignment index
 * must stay aligned with the order the parameters are declared in. All database calls use the
 * shared SpCont.SParam.dbHelper. The approval flag ties the other methods together: Approve writes
 * '1', EndSheet writes '2', and GetApproveFlag reads the column back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace PubConsole
{
    public partial class PromSheetMasterDal : BaseSheetDal
    {
        /// <summary>
        /// Builds the parameter set for one entity by comparing its runtime type name with six
        /// table names, then builds, fills and returns the first matching array. For the master
        /// table, index is ignored and names are fixed, so two master sets cannot share one command
        /// without a name clash. For child tables, index becomes a name suffix. Each array is
        /// filled by position, so adding or moving a parameter means renumbering every later
        /// parameter[n] assignment in that block.
        /// </summary>
        public override SqlParameter[] GetInsertParamete(IEntity entity, int index)
        {
            // Type.Name is the simple class name without its namespace, and the comparisons below
            // use ordinal string equality, so case and spelling must match the class exactly.
            Type t = entity.GetType();
            // Cutoff for optional dates. Any confirm_date, stop_date, valid_begin_date or
            // valid_end_date at or before this value is sent as NULL. A default DateTime, which
            // lies in year 1, is caught by this rule.
            DateTime tm = Convert.ToDateTime("2000-01-01");
            if (t.Name == "t_pub_plan_master")
            {
                t_pub_plan_master _entity = entity as t_pub_plan_master;
                // Master layout: 42 parameters, index 0 to 41, with no suffix on the names. The
                // assignments below depend on this order; for example, parameter[17] is
                // @multiple_flag and parameter[18] is @amt.
                SqlParameter[] parameter = new SqlParameter[] 
                {
                    new SqlParameter("@plan_no",SqlDbType.VarChar,20),
                    new SqlParameter("@plan_name"   , SqlDbType.VarChar, 50 ),
                    new SqlParameter("@plan_memo"  , SqlDbType.VarChar, 200)  ,
                    new SqlParameter("@begin_date"   , SqlDbType.DateTime )  ,
                    new SqlParameter("@end_date"    , SqlDbType.DateTime )   ,
                    new SqlParameter("@week"   , SqlDbType.VarChar, 7 ),
                    new SqlParameter("@vip_type"    , SqlDbType.VarChar, 255),
                    new SqlParameter("@oper_date"  , SqlDbType.DateTime ),
                    new SqlParameter("@oper_man"    , SqlDbType.VarChar, 6   ),
                    new SqlParameter("@confirm_date"  , SqlDbType.DateTime   ),
                   
                    new SqlParameter("@confirm_man"  , SqlDbType.VarChar, 6   ),
                    new SqlParameter("@stop_date"  , SqlDbType.DateTime   ),
                    new SqlParameter("@stop_man"  , SqlDbType.VarChar, 6   ),
                    new SqlParameter("@approve_flag"    , SqlDbType.Char,  1),
                    new SqlParameter("@rule_no"    , SqlDbType.VarChar, 2),
                    new SqlParameter("@range_flag"  , SqlDbType.VarChar, 2),
                    new SqlParameter("@oper_branch"  , SqlDbType.VarChar, 8  ),
					new SqlParameter("@multiple_flag"  , SqlDbType.Char, 1  ),
					
                    new SqlParameter("@amt"       , SqlDbType.Decimal,  9  )  ,
                    new SqlParameter("@ex_amt"     , SqlDbType.Decimal,  9)   ,
                    new SqlParameter("@is_time"    , SqlDbType.Char, 1      ) ,
                    new SqlParameter("@time_begin" , SqlDbType.VarChar, 8 ),
                    new SqlParameter("@time_end"   , SqlDbType.VarChar, 8 ),
                    new SqlParameter("@card_limit" , SqlDbType.Char, 1   ) ,
                    new SqlParameter("@cross_flag"  , SqlDbType.Char, 1  ) ,
                    new SqlParameter("@sale_price"       , SqlDbType.Decimal,  9  )  ,
                   
                    new SqlParameter("@ex_amt1"     , SqlDbType.Decimal,  9)   ,
                    new SqlParameter("@notacc_flag"    , SqlDbType.Char, 1      ) ,
                    new SqlParameter("@gift_type" , SqlDbType.VarChar, 4  ) ,
                    new SqlParameter("@sect_dis"   , SqlDbType.Char, 1)    ,
                    new SqlParameter("@over_nodis", SqlDbType.Char, 1    ),
                    new SqlParameter("@et_give_qty"  , SqlDbType.Decimal, 9   ) ,
					new SqlParameter("@orgi_cond"  , SqlDbType.Char, 1   ) ,
                    new SqlParameter("@orgi_compute"  , SqlDbType.Char, 1   ) ,
                   
                    new SqlParameter("@pub_flag"    , SqlDbType.Char, 1   )  ,
                    new SqlParameter("@vipnew_flag"     , SqlDbType.Char, 1    ),
                    new SqlParameter("@vipnew_inqty" , SqlDbType.Decimal, 9  ),
                    new SqlParameter("@mutex_plan"      , SqlDbType.VarChar, 255  )  ,
                    new SqlParameter("@no_paywaylist", SqlDbType.VarChar, 255),
                    new SqlParameter("@other1", SqlDbType.VarChar, 10  ) ,
                    
                    new SqlParameter("@other2"     , SqlDbType.VarChar, 10 )  ,
                    
                     new SqlParameter("@other3"      , SqlDbType.VarChar, 10  )  ,
                      
                    
                };
                // plan_no, plan_name and plan_memo are assigned without a null check.
                parameter[0].Value = _entity.plan_no;
                parameter[1].Value = _entity.plan_name;
                parameter[2].Value = _entity.plan_memo;
                // begin_date, end_date and oper_date are assigned from the entity whichever way
                // the check goes. They get no cutoff test, unlike confirm_date and stop_date
                // further down.
                if (_entity.begin_date != null)
                    parameter[3].Value = _entity.begin_date;
                else
                    parameter[3].Value = _entity.begin_date;
                if (_entity.end_date != null)
                    parameter[4].Value = _entity.end_date;
                else
                    parameter[4].Value = _entity.end_date;
                // Reference fields from here on follow one rule: null becomes DBNull.Value, so the
                // column gets SQL NULL. An empty string is not null and is sent as it is.
                if (_entity.week != null)
                    parameter[5].Value = _entity.week;
                else
                    parameter[5].Value = DBNull.Value;
                if (_entity.vip_type != null)
                    parameter[6].Value = _entity.vip_type;
                else
                    parameter[6].Value = DBNull.Value;
                if (_entity.oper_date != null)
                    parameter[7].Value = _entity.oper_date;
                else
                    parameter[7].Value = _entity.oper_date;
                if (_entity.oper_man != null)
                    parameter[8].Value = _entity.oper_man;
                else
                    parameter[8].Value = DBNull.Value;

                // Both null and any value at or before the cutoff become NULL, so an unset confirm
                // date held as a default DateTime never reaches the column. A real later date is
                // passed unchanged. stop_date below follows the same rule.
                if (_entity.confirm_date == null || _entity.confirm_date <= tm)
                    parameter[9].Value = DBNull.Value;
                else
                    parameter[9].Value = _entity.confirm_date;
                if (_entity.confirm_man != null)
                    parameter[10].Value = _entity.confirm_man;
                else
                    parameter[10].Value = DBNull.Value;
                if (_entity.stop_date == null || _entity.stop_date <= tm)
                    parameter[11].Value = DBNull.Value;
                else
                    parameter[11].Value = _entity.stop_date;
                if (_entity.stop_man != null)
                    parameter[12].Value = _entity.stop_man;
                else
                    parameter[12].Value = DBNull.Value;
                // approve_flag is the column that Approve and EndSheet later update in place; at
                // insert time it takes the entity's value, or NULL when that value is null.
                if (_entity.approve_flag != null)
                    parameter[13].Value = _entity.approve_flag;
                else
                    parameter[13].Value = DBNull.Value;
                if (_entity.rule_no != null)
                    parameter[14].Value = _entity.rule_no;
                else
                    parameter[14].Value = DBNull.Value;
                if (_entity.range_flag != null)
                    parameter[15].Value = _entity.range_flag;
                else
                    parameter[15].Value = DBNull.Value;
                if (_entity.oper_branch != null)
                    parameter[16].Value = _entity.oper_branch;
                else
                    parameter[16].Value = DBNull.Value;
                // The entity property is Multiple_Flag while the parameter is @multiple_flag. Only
                // position 17 links them, so the names do not need to match.
                if (_entity.Multiple_Flag != null)
                    parameter[17].Value = _entity.Multiple_Flag;
                else
                    parameter[17].Value = DBNull.Value;

                // The numeric fields amt, ex_amt, sale_price, ex_amt1, et_give_qty and VipnewInqty
                // are assigned straight from the entity on both paths, with no DBNull
                // substitution.
                if (_entity.amt != null)
                    parameter[18].Value = _entity.amt;
                else
                    parameter[18].Value = _entity.amt;
                if (_entity.ex_amt != null)
                    parameter[19].Value = _entity.ex_amt;
                else
                    parameter[19].Value = _entity.ex_amt;
                if (_entity.is_time != null)
                    parameter[20].Value = _entity.is_time;
                else
                    parameter[20].Value = DBNull.Value;
                if (_entity.time_begin != null)
                    parameter[21].Value = _entity.time_begin;
                else
                    parameter[21].Value = DBNull.Value;
                if (_entity.time_end != null)
                    parameter[22].Value = _entity.time_end;
                else
                    parameter[22].Value = DBNull.Value;
                if (_entity.card_limit != null)
                    parameter[23].Value = _entity.card_limit;
                else
                    parameter[23].Value = DBNull.Value;
                if (_entity.cross_flag != null)
                    parameter[24].Value = _entity.cross_flag;
                else
                    parameter[24].Value = DBNull.Value;

                if (_entity.sale_price != null)
                    parameter[25].Value = _entity.sale_price;
                else
                    parameter[25].Value = _entity.sale_price;
                if (_entity.ex_amt1 != null)
                    parameter[26].Value = _entity.ex_amt1;
                else
                    parameter[26].Value = _entity.ex_amt1;
                if (_entity.notacc_flag != null)
                    parameter[27].Value = _entity.notacc_flag;
                else
                    parameter[27].Value = DBNull.Value;
                if (_entity.gift_type != null)
                    parameter[28].Value = _entity.gift_type;
                else
                    parameter[28].Value = DBNull.Value;
                if (_entity.sect_dis != null)
                    parameter[29].Value = _entity.sect_dis;
                else
                    parameter[29].Value = DBNull.Value;
                if (_entity.over_nodis != null)
                    parameter[30].Value = _entity.over_nodis;
                else
                    parameter[30].Value = DBNull.Value;
                if (_entity.et_give_qty != null)
                    parameter[31].Value = _entity.et_give_qty;
                else
                    parameter[31].Value = _entity.et_give_qty;
                // orgi_cond, orgi_compute and pub_flag are booleans written as text to Char(1)
                // columns: true gives "1" and false gives "0".
                if (_entity.orgi_cond != null)
                    parameter[32].Value = _entity.orgi_cond ? "1" : "0";
                else
                    parameter[32].Value = _entity.orgi_cond;
                if (_entity.orgi_compute != null)
                    parameter[33].Value = _entity.orgi_compute ? "1" : "0";
                else
                    parameter[33].Value = _entity.orgi_compute;
               
                if (_entity.pub_flag != null)
                    parameter[34].Value = _entity.pub_flag ? "1" : "0";
                else
                    parameter[34].Value = _entity.pub_flag;
                // VipNew_Flag feeds @vipnew_flag at position 35 and VipnewInqty feeds
                // @vipnew_inqty at position 36; again, only position ties each property to its
                // parameter.
                if (_entity.VipNew_Flag != null)
                    parameter[35].Value = _entity.VipNew_Flag;
                else
                    parameter[35].Value = DBNull.Value;
                if (_entity.VipnewInqty != null)
                    parameter[36].Value = _entity.VipnewInqty;
                else
                    parameter[36].Value = _entity.VipnewInqty;
                if (_entity.mutex_plan != null)
                    parameter[37].Value = _entity.mutex_plan;
                else
                    parameter[37].Value = DBNull.Value;
                if (_entity.no_paywaylist != null)
                    parameter[38].Value = _entity.no_paywaylist;
                else
                    parameter[38].Value = DBNull.Value;
                if (_entity.other1 != null)
                    parameter[39].Value = _entity.other1;
                else
                    parameter[39].Value = DBNull.Value;
                if (_entity.other2 != null)
                    parameter[40].Value = _entity.other2;
                else
                    parameter[40].Value = DBNull.Value;
                if (_entity.other3 != null)
                    parameter[41].Value = _entity.other3;
                else
                    parameter[41].Value = DBNull.Value;
                return parameter;
            }
            // From here on, child layouts append "_" plus index to every name, so index 0 yields
            // @plan_no_0 and index 3 yields @plan_no_3. Sets built with different index values can
            // therefore sit side by side in one parameter collection.
            if (t.Name == "t_pub_plan_detail")
            {
                t_pub_plan_detail _entity = entity as t_pub_plan_detail;
                // Detail layout: four parameters, plan_no, row_id, rule_para and rule_val, each
                // carrying the index suffix.
                SqlParameter[] parameter = new SqlParameter[]
                {
                    new SqlParameter("@plan_no_"+index.ToString(),SqlDbType.VarChar,20),
                    new SqlParameter("@row_id_"+index.ToString(),SqlDbType.Int),
                    new SqlParameter("@rule_para_"+index.ToString(),SqlDbType.VarChar,20),
                    new SqlParameter("@rule_val_"+index.ToString(),SqlDbType.VarChar,500)
                };
                // All four detail values are assigned without null checks.
                parameter[0].Value = _entity.plan_no;
                parameter[1].Value = _entity.row_id;
                parameter[2].Value = _entity.rule_para;
                parameter[3].Value = _entity.rule_val;
                return parameter;
            }
            if (t.Name == "t_pub_plan_branch")
            {
                t_pub_plan_branch _entity = entity as t_pub_plan_branch;
                // Branch layout: two suffixed parameters that link a plan_no to one branch_no for
                // each entity.
                SqlParameter[] parameter = new SqlParameter[]
                {
                    new SqlParameter("@plan_no_"+index.ToString(),SqlDbType.VarChar,20),
                    new SqlParameter("@branch_no_"+index.ToString(),SqlDbType.VarChar,6)
                };
                parameter[0].Value = _entity.plan_no;
                parameter[1].Value = _entity.branch_no;
                return parameter;
            }
            if (t.Name == "t_pub_plan_flow")
            {
                t_pub_plan_flow _entity = entity as t_pub_plan_flow;
                // Flow layout: 24 parameters, index 0 to 23, each carrying the index suffix.
                SqlParameter[] parameter = new SqlParameter[] 
                {
                    new SqlParameter("@plan_no_"+index.ToString(),SqlDbType.VarChar,20),
                    new SqlParameter("@plan_name_"+index.ToString(),SqlDbType.VarChar,80),
                    new SqlParameter("@plan_desc_"+index.ToString(),SqlDbType.VarChar,80)  ,
                    new SqlParameter("@rule_no_"+index.ToString() , SqlDbType.VarChar, 10 ) ,
                    new SqlParameter("@vip_type_"+index.ToString() , SqlDbType.VarChar,255 )   ,
                    new SqlParameter("@begin_date_"+index.ToString()    , SqlDbType.DateTime )   ,
                    new SqlParameter("@end_date_"+index.ToString()  , SqlDbType.DateTime) ,
                    new SqlParameter("@week_"+index.ToString()  , SqlDbType.VarChar, 7 ),
                    new SqlParameter("@begin_time_"+index.ToString()   , SqlDbType.VarChar, 8 ),
                    new SqlParameter("@end_time_"+index.ToString() , SqlDbType.VarChar, 8 ),
                    new SqlParameter("@group_no_"+index.ToString() , SqlDbType.Int     ),
                    new SqlParameter("@item_clsno_"+index.ToString()  , SqlDbType.VarChar, 20 ) ,
                    new SqlParameter("@item_brandno_"+index.ToString()   , SqlDbType.VarChar, 20  ),
                    new SqlParameter("@item_no_"+index.ToString()     , SqlDbType.VarChar,30 ),
                    new SqlParameter("@branch_no_"+index.ToString()    , SqlDbType.VarChar, 100),
                    new SqlParameter("@amt_"+index.ToString()      , SqlDbType.Decimal, 9    )   ,
                    new SqlParameter("@ex_amt_"+index.ToString()   , SqlDbType.Decimal, 9  )     ,
                    new SqlParameter("@rate_"+index.ToString()    , SqlDbType.Decimal, 9  )  ,
                    new SqlParameter("@sale_price_"+index.ToString()    , SqlDbType.Decimal, 9  )  ,
                    new SqlParameter("@price_"+index.ToString()   , SqlDbType.Decimal, 9   )    ,
                    new SqlParameter("@limit_"+index.ToString()      , SqlDbType.Decimal, 9  )   ,
                    new SqlParameter("@limit_vip_"+index.ToString()  , SqlDbType.Decimal, 9 )    ,
                    new SqlParameter("@ex_amt1_"+index.ToString()   , SqlDbType.Decimal, 9  )    ,
                    new SqlParameter("@gift_type_"+index.ToString()  , SqlDbType.VarChar, 4 ) 

                    
                };
                // plan_no and plan_name are assigned unchecked. The string fields after them map
                // null to DBNull.
                parameter[0].Value = _entity.plan_no;
                parameter[1].Value = _entity.plan_name;
                if (_entity.plan_desc != null)
                    parameter[2].Value = _entity.plan_desc;
                else
                    parameter[2].Value = DBNull.Value;
                if (_entity.rule_no != null)
                    parameter[3].Value = _entity.rule_no;
                else
                    parameter[3].Value = DBNull.Value;

                if (_entity.vip_type != null)
                    parameter[4].Value = _entity.vip_type;
                else
                    parameter[4].Value = DBNull.Value;
                // Flow dates only map null to DBNull. There is no cutoff test here, so an early
                // date is sent as it is.
                if (_entity.begin_date == null)
                    parameter[5].Value = DBNull.Value;
                else
                    parameter[5].Value = _entity.begin_date;
                if (_entity.end_date == null)
                    parameter[6].Value = DBNull.Value;
                else
                    parameter[6].Value = _entity.end_date;
                if (_entity.week != null)
                    parameter[7].Value = _entity.week;
                else
                    parameter[7].Value = DBNull.Value;
                if (_entity.begin_time != null)
                    parameter[8].Value = _entity.begin_time;
                else
                    parameter[8].Value = DBNull.Value;
                if (_entity.end_time != null)
                    parameter[9].Value = _entity.end_time;
                else
                    parameter[9].Value = DBNull.Value;
                // group_no and the Decimal fields from amt through ex_amt1 are assigned from the
                // entity on either path.
                if (_entity.group_no != null)
                    parameter[10].Value = _entity.group_no;
                else
                    parameter[10].Value = _entity.group_no;
                if (_entity.item_clsno != null)
                    parameter[11].Value = _entity.item_clsno;
                else
                    parameter[11].Value = DBNull.Value;
                if (_entity.item_brandno != null)
                    parameter[12].Value = _entity.item_brandno;
                else
                    parameter[12].Value = DBNull.Value;
                if (_entity.item_no != null)
                    parameter[13].Value = _entity.item_no;
                else
                    parameter[13].Value = DBNull.Value;
                if (_entity.branch_no != null)
                    parameter[14].Value = _entity.branch_no;
                else
                    parameter[14].Value = DBNull.Value;
                if (_entity.amt != null)
                    parameter[15].Value = _entity.amt;
                else
                    parameter[15].Value = _entity.amt;
                if (_entity.ex_amt != null)
                    parameter[16].Value = _entity.ex_amt;
                else
                    parameter[16].Value = _entity.ex_amt;
                if (_entity.rate != null)
                    parameter[17].Value = _entity.rate;
                else
                    parameter[17].Value = _entity.rate;
                if (_entity.sale_price != null)
                    parameter[18].Value = _entity.sale_price;
                else
                    parameter[18].Value = _entity.sale_price;
                if (_entity.price != null)
                    parameter[19].Value = _entity.price;
                else
                    parameter[19].Value = _entity.price;
                if (_entity.limit != null)
                    parameter[20].Value = _entity.limit;
                else
                    parameter[20].Value = _entity.limit;

                if (_entity.limit_vip != null)
                    parameter[21].Value = _entity.limit_vip;
                else
                    parameter[21].Value = _entity.limit_vip;
                if (_entity.ex_amt1 != null)
                    parameter[22].Value = _entity.ex_amt1;
                else
                    parameter[22].Value = _entity.ex_amt1;
                if (_entity.gift_type != null)
                    parameter[23].Value = _entity.gift_type;
                else
                    parameter[23].Value = DBNull.Value;
                return parameter;
            }
            if (t.Name == "t_pub_plan_detail_b")
            {
                t_pub_plan_detail_b _entity = entity as t_pub_plan_detail_b;
                // Detail_b layout: 17 parameters, index 0 to 16, each carrying the index suffix.
                SqlParameter[] parameter = new SqlParameter[] 
                {
                    new SqlParameter("@plan_no_"+index.ToString() , SqlDbType.VarChar, 20) ,
                    new SqlParameter("@row_id_"+index.ToString()      , SqlDbType.Int) ,
                    new SqlParameter("@range_flag_"+index.ToString()  , SqlDbType.VarChar, 2),
                    new SqlParameter("@item_no_"+index.ToString()  , SqlDbType.VarChar, 30),
                    new SqlParameter("@value_"+index.ToString()  , SqlDbType.Decimal, 9),
                    new SqlParameter("@extvalue_"+index.ToString() , SqlDbType.Decimal, 9),
                    new SqlParameter("@limit_qty_"+index.ToString() , SqlDbType.Decimal, 9),
                    new SqlParameter("@group_id_"+index.ToString()  , SqlDbType.VarChar, 8),
                    new SqlParameter("@begin_time_"+index.ToString() , SqlDbType.VarChar, 8 ),
                    new SqlParameter("@end_time_"+index.ToString()  , SqlDbType.VarChar, 8 ),
                    new SqlParameter("@num1_"+index.ToString()  , SqlDbType.Decimal, 9)    ,
                    new SqlParameter("@num2_"+index.ToString()  , SqlDbType.Decimal, 9)    ,
                    new SqlParameter("@num3_"+index.ToString()   , SqlDbType.Decimal, 9)    ,
                    new SqlParameter("@other1_"+index.ToString()  , SqlDbType.VarChar, 20 ),
                    new SqlParameter("@other2_"+index.ToString()   , SqlDbType.VarChar, 20 ),
                    new SqlParameter("@other3_"+index.ToString()    , SqlDbType.VarChar, 20 ),
                    new SqlParameter("@memo_"+index.ToString()  , SqlDbType.VarChar, 255)  ,
                };
                // plan_no, row_id and range_flag are assigned unchecked. item_no, group_id, the
                // two times, other1 to other3 and memo map null to DBNull. value, extvalue,
                // limit_qty and num1 to num3 go in as the entity holds them.
                parameter[0].Value = _entity.plan_no;
                parameter[1].Value = _entity.row_id;
                parameter[2].Value = _entity.range_flag;
                if (_entity.item_no != null)
                    parameter[3].Value = _entity.item_no;
                else
                    parameter[3].Value = DBNull.Value;
                if (_entity.value != null)
                    parameter[4].Value = _entity.value;
                else
                    parameter[4].Value = _entity.value;
                if (_entity.extvalue != null)
                    parameter[5].Value = _entity.extvalue;
                else
                    parameter[5].Value = _entity.extvalue;
                if (_entity.limit_qty != null)
                    parameter[6].Value = _entity.limit_qty;
                else
                    parameter[6].Value = _entity.limit_qty;
                if (_entity.group_id != null)
                    parameter[7].Value = _entity.group_id;
                else
                    parameter[7].Value = DBNull.Value;
                if (_entity.begin_time != null)
                    parameter[8].Value = _entity.begin_time;
                else
                    parameter[8].Value = DBNull.Value;
                if (_entity.end_time != null)
                    parameter[9].Value = _entity.end_time;
                else
                    parameter[9].Value = DBNull.Value;
                if (_entity.num1 != null)
                    parameter[10].Value = _entity.num1;
                else
                    parameter[10].Value = _entity.num1;
                if (_entity.num2 != null)
                    parameter[11].Value = _entity.num2;
                else
                    parameter[11].Value = _entity.num2;
                if (_entity.num3 != null)
                    parameter[12].Value = _entity.num3;
                else
                    parameter[12].Value = _entity.num3;
                if (_entity.other1 != null)
                    parameter[13].Value = _entity.other1;
                else
                    parameter[13].Value = DBNull.Value;

                if (_entity.other2 != null)
                    parameter[14].Value = _entity.other2;
                else
                    parameter[14].Value = DBNull.Value;
                if (_entity.other3 != null)
                    parameter[15].Value = _entity.other3;
                else
                    parameter[15].Value = DBNull.Value;
                if (_entity.memo != null)
                    parameter[16].Value = _entity.memo;
                else
                    parameter[16].Value = DBNull.Value;
                return parameter;
            }
            if (t.Name == "t_pub_plan_sendext")
            {
                t_pub_plan_sendext _entity = entity as t_pub_plan_sendext;
                // Sendext layout: 15 parameters, index 0 to 14, each carrying the index suffix.
                SqlParameter[] parameter = new SqlParameter[]
                {
                    new SqlParameter("@plan_no_"+index.ToString() , SqlDbType.VarChar, 20),
                    new SqlParameter("@row_id_"+index.ToString() , SqlDbType.Int),
                    new SqlParameter("@item_flag_"+index.ToString() , SqlDbType.VarChar, 2),
                    new SqlParameter("@item_no_"+index.ToString() , SqlDbType.VarChar, 30),
                    new SqlParameter("@qty_"+index.ToString() , SqlDbType.Decimal, 9),
                    new SqlParameter("@amt_"+index.ToString() , SqlDbType.Decimal, 9),
                    new SqlParameter("@valid_day_mode_"+index.ToString() , SqlDbType.Char,1),
                    new SqlParameter("@valid_day_"+index.ToString() , SqlDbType.Int),
                    new SqlParameter("@valid_begin_date_"+index.ToString() , SqlDbType.DateTime),
                    new SqlParameter("@valid_end_date_"+index.ToString() , SqlDbType.DateTime),
                    new SqlParameter("@start_day_"+index.ToString() , SqlDbType.Decimal,9 ),
                    new SqlParameter("@is_Specsav_"+index.ToString() , SqlDbType.Char, 1),
                    new SqlParameter("@send_Specsav_"+index.ToString() , SqlDbType.Char, 1),
                    new SqlParameter("@check_cls_"+index.ToString() , SqlDbType.VarChar, 255),
                    new SqlParameter("@pay_rate_"+index.ToString() , SqlDbType.Decimal,9 ),
                };
                // plan_no, row_id and item_flag are assigned unchecked.
                parameter[0].Value = _entity.plan_no;
                parameter[1].Value = _entity.row_id;
                parameter[2].Value = _entity.item_flag;
                if (_entity.item_no != null)
                    parameter[3].Value = _entity.item_no;
                else
                    parameter[3].Value = DBNull.Value;
                if (_entity.qty != null)
                    parameter[4].Value = _entity.qty;
                else
                    parameter[4].Value = _entity.qty;
                if (_entity.amt != null)
                    parameter[5].Value = _entity.amt;
                else
                    parameter[5].Value = _entity.amt;
                if (_entity.valid_day_mode != null)
                    parameter[6].Value = _entity.valid_day_mode;
                else
                    parameter[6].Value = DBNull.Value;
                if (_entity.valid_day != null)
                    parameter[7].Value = _entity.valid_day;
                else
                    parameter[7].Value = _entity.valid_day;
                // valid_begin_date and valid_end_date use the same cutoff as the master's confirm
                // and stop dates: a null value, or one at or before tm, gives NULL.
                if (_entity.valid_begin_date == null || _entity.valid_begin_date <= tm)
                    parameter[8].Value = DBNull.Value;
                else
                    parameter[8].Value = _entity.valid_begin_date;
                if (_entity.valid_end_date == null || _entity.valid_end_date <= tm)
                    parameter[9].Value = DBNull.Value;
                else
                    parameter[9].Value = _entity.valid_end_date;
                if (_entity.start_day != null)
                    parameter[10].Value = _entity.start_day;
                else
                    parameter[10].Value = _entity.start_day;
                // is_Specsav is the only field here that falls back to a literal: null is sent as
                // "0". send_Specsav, next, falls back to NULL instead.
                if (_entity.is_Specsav != null)
                    parameter[11].Value = _entity.is_Specsav;
                else
                    parameter[11].Value = "0";
                if (_entity.send_Specsav != null)
                    parameter[12].Value = _entity.send_Specsav;
                else
                    parameter[12].Value = DBNull.Value;
                if (_entity.check_cls != null)
                    parameter[13].Value = _entity.check_cls;
                else
                    parameter[13].Value = DBNull.Value;
                if (_entity.pay_rate != null)
                    parameter[14].Value = _entity.pay_rate;
                else
                    parameter[14].Value = _entity.pay_rate;
                return parameter;
            }
            // Any other type name returns null instead of an array, so callers get nothing to bind
            // for entities outside these six tables.
            return null;
        }

        public decimal GetCashierDaySum(DateTime dtiOperDate, string cashierNo, string branchNo, string payWay)
        {
            decimal daySum = 0.00M;
            return daySum;
        }
        /// <summary>
        /// Totals par_value over approved pay-in detail rows for one cashier, branch, pay way and
        /// calendar day, and returns 0 when nothing matches.
        /// </summary>
        public decimal GetPayInSum(DateTime dtiOperDate, string cashierNo, string branchNo, string payWay)
        {
            decimal daySum = 0.00M;
            // The day match compares text. convert(char(10), selldate, 121) keeps only the
            // yyyy-mm-dd part of selldate, and the date argument is formatted the same way. A sale
            // at any time of that day therefore matches, and the time part of dtiOperDate is
            // ignored. ISNULL turns a SUM over no rows into 0 rather than NULL, and only master
            // rows with approve_flag '1' count.
            string strSql = string.Format(@"
select ISNULL(sum ( par_value ),0) from t_rm_payin_detail a , t_rm_payin_master b 
    where a.sheet_no =b.sheet_no 
    and a.casher_id =@casher_no and a.pay_way =@pay_way and b.approve_flag ='1' and convert ( char ( 10 ) , b.selldate , 121 ) =@oper_date and b.branch_no =@branch_no
");
            // cashierNo binds to @casher_no, which the SQL compares with a.casher_id. The date is
            // sent as a string, not as a DateTime.
            SqlParameter[] paras ={
                            new SqlParameter("@oper_date",dtiOperDate.ToString("yyyy-MM-dd")),             
                            new SqlParameter("@casher_no",cashierNo),
                            new SqlParameter("@branch_no",branchNo),
                            new SqlParameter("@pay_way", payWay)                              
                             };
            // GetSingle returns the single scalar. Because ISNULL keeps it from being DBNull, the
            // direct unbox to decimal only requires the summed type to come back as decimal. If
            // obj is null, daySum stays 0.00M.
            object obj = SpCont.SParam.dbHelper.GetSingle(strSql, paras);
            if (obj != null)
                daySum = (decimal)obj ;
            return daySum;
        }

        #region 单据审核方法

        /// <summary>
        /// 终结单据
        /// </summary>
        public override bool EndSheet(IEntity entity)
        {
            // GCommonDal wraps the same dbHelper here and is used to read fields from the entity
            // by name.
            GCommonDal gcd = new GCommonDal(SpCont.SParam.dbHelper);
            string tableName = "t_pub_plan_master";

            // The update has no approve_flag filter, so a plan can be ended from any state, and
            // ending it again rewrites stop_man and stop_date. stop_date takes the database
            // server's clock through getdate().
            string condition = string.Format(@"update {0} 
                                            set stop_man = @stop_man,
                                                stop_date = getdate(), 
                                                approve_flag = '2' 
                                            where ( plan_no = @plan_no )",
                                            tableName);
            // plan_no is read once so the same value drives both the update and the notification.
            string planno = gcd.GetEntityFieldValue(entity, "plan_no");
            // A positive affected-row count means a row with this plan_no existed. A count of
            // zero, for an unknown plan number, returns false and skips the notification step.
            if (SpCont.SParam.dbHelper.ExecuteSql(condition, new SqlParameter("stop_man", gcd.GetEntityFieldValue(entity, "stop_man")),
                                          new SqlParameter("plan_no", planno)) > 0)
            {
                // When IsSupportAI is set, success also depends on sendStopAIToOL. A false result
                // from it makes EndSheet return false even though ExecuteSql has already reported
                // the row as updated, so a false return does not mean nothing changed.
                if (SpCont.SParam.IsSupportAI)
                {
                    if (!gcd.sendStopAIToOL("", planno, "", SpCont.SParam.ProductId, 0))
                    {
                        return false;
                    }
                }
                // Without AI support, or once the notification succeeds, a positive update count
                // is enough.
                return true;
            }
            else
            {
                return false;
            }
        }

        //审核(并发改造)
        //并发考虑：审核人和审核时间
        //如已被审核，不管谁审核，都修改失败
        public override bool Approve(IEntity entity)
        {
            // Approve reads confirm_man and plan_no from the entity through GCommonDal, as
            // EndSheet does.
            GCommonDal gcd = new GCommonDal(SpCont.SParam.dbHelper);
            string tableName = "t_pub_plan_master";

            // The approve_flag condition makes the update one-shot. A row already at '1' matches
            // nothing, while NULL or any other value, including the '2' that EndSheet writes,
            // still matches and moves to '1'. confirm_date comes from the database clock, not the
            // client's.
            string condition = string.Format(@"update {0} 
                                            set confirm_man = @confirm_man,
                                                confirm_date = getdate(), 
                                                approve_flag = '1' 
                                            where ( plan_no = @plan_no ) and (approve_flag <> '1' or approve_flag is null)",
                                            tableName);

            // The affected-row count is the only signal. 1 means this call approved the plan; 0
            // means the plan was missing or already approved, and the two cases are not told
            // apart.
            if (SpCont.SParam.dbHelper.ExecuteSql(condition, new SqlParameter("confirm_man", gcd.GetEntityFieldValue(entity, "confirm_man")),
                                                  new SqlParameter("plan_no", gcd.GetEntityFieldValue(entity, "plan_no"))) > 0)

                return true;
            else
                return false;
        }
        #endregion

        /// <summary>
        /// 获取审核状态
        /// </summary>
        public string GetApproveFlag(string plan_no)
        {
            // Reads one scalar. plan_no ?? "" sends an empty string instead of a null parameter
            // when no plan number is given. The scalar and the fallback "0" are then handed to
            // SISString.TryStr, which decides the returned text.
            string str = "select approve_flag from t_pub_plan_master where plan_no=@plan_no";
            return SISString.TryStr(SpCont.SParam.dbHelper.GetSingle(str, new SqlParameter("@plan_no", plan_no ?? "")), "0");
        }
    }
}
