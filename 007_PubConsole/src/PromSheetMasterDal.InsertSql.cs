/*
 * Builds a parameterized INSERT statement for one entity, choosing the table and column list by
 * the entity's runtime type name. The plan master statement has unsuffixed parameter names and is
 * returned as built. Detail-style tables instead carry a {0} placeholder after each parameter,
 * which is filled with an index suffix at the end, so several rows get distinct parameter names.
 * Optional columns are added only when a column check or a product id check passes.
 */
using System;
using System.Text;

namespace PubConsole
{
    public partial class PromSheetMasterDal : BaseSheetDal
    {
        /// <summary>
        /// index is used only for non-master tables, where it becomes the "_index" suffix on every
        /// parameter name. An entity whose type name matches no branch leaves the builder empty, so
        /// the result is an empty string.
        /// </summary>
        public string GetInsertSql(IEntity entity, int index)
        {
            // Matching uses Type.Name, the simple class name without namespace, so the entity
            // class names must equal the table names exactly.
            Type t = entity.GetType();

            StringBuilder builder = new StringBuilder();
            // The master branch returns early and skips string.Format, so its parameters are plain
            // names such as @plan_no.
            if (t.Name == "t_pub_plan_master")
            {
                builder.Append("insert into t_pub_plan_master(plan_no,plan_name,plan_memo,begin_date,end_date,week,vip_type,oper_date,oper_man,");
                builder.Append("confirm_date,confirm_man,stop_date,stop_man,approve_flag,rule_no,range_flag,oper_branch,");
                builder.Append("multiple_flag, amt,ex_amt,is_time,time_begin,time_end,card_limit,cross_flag,sale_price,ex_amt1,");
                builder.Append("notacc_flag,gift_type,sect_dis,over_nodis,et_give_qty,orgi_cond,orgi_compute,pub_flag,vipnew_flag,vipnew_inqty,other1,other2,other3");

                // Optional columns are checked against the live table schema. The same checks are
                // repeated for the values list below, and both must stay in the same order so each
                // column lines up with its parameter.
                if (_helper.ColumnExists("t_pub_plan_master", "mutex_plan"))
                {
                    builder.Append(",mutex_plan ");
                }
                if (_helper.ColumnExists("t_pub_plan_master", "no_paywaylist"))
                {
                    builder.Append(",no_paywaylist ");
                }

                builder.Append(") values (");
                builder.Append("@plan_no,@plan_name,@plan_memo,@begin_date,@end_date,@week,@vip_type,@oper_date,@oper_man,");
                builder.Append("@confirm_date,@confirm_man,@stop_date,@stop_man,@approve_flag,@rule_no,@range_flag,@oper_branch,");
                builder.Append("@multiple_flag,@amt,@ex_amt,@is_time,@time_begin,@time_end,@card_limit,@cross_flag,@sale_price,@ex_amt1,");
                builder.Append("@notacc_flag,@gift_type,@sect_dis,@over_nodis,@et_give_qty,@orgi_cond,@orgi_compute,@pub_flag,@vipnew_flag,@vipnew_inqty,@other1,@other2,@other3");

                // These checks must mirror the column checks above one for one, or the column
                // count and the value count would differ.
                if (_helper.ColumnExists("t_pub_plan_master", "mutex_plan"))
                {
                    builder.Append(",@mutex_plan ");
                }
                if (_helper.ColumnExists("t_pub_plan_master", "no_paywaylist"))
                {
                    builder.Append(",@no_paywaylist ");
                }

                builder.Append(") ");
                // The master text contains no braces, so returning it unformatted is consistent
                // with the other branches, which rely on Format.
                return builder.ToString();
            }
            else if (t.Name == "t_pub_plan_detail")
            {
                builder.Append("insert into t_pub_plan_detail(plan_no,row_id,rule_para,rule_val");
                builder.Append(") values (");
                // {0} is a format placeholder, not SQL. With index 2, "@plan_no{0}" becomes
                // "@plan_no_2".
                builder.Append("@plan_no{0},@row_id{0},@rule_para{0},@rule_val{0}");
                builder.Append(") ");
            }
            else if (t.Name == "t_pub_plan_branch")
            {
                builder.Append("insert into t_pub_plan_branch(plan_no,branch_no");
                builder.Append(") values (");
                builder.Append("@plan_no{0},@branch_no{0}");
                builder.Append(") ");
            }
            else if (t.Name == "t_pub_plan_flow")
            {
                builder.Append("insert into t_pub_plan_flow(plan_no,plan_name,plan_desc,rule_no,vip_type,begin_date,end_date,week,begin_time,end_time,group_no,");
                builder.Append("item_clsno,item_brandno,item_no,branch_no,amt,ex_amt,rate,sale_price,price,limit,limit_vip,ex_amt1,gift_type");
                builder.Append(") values (");
                builder.Append("@plan_no{0},@plan_name{0},@plan_desc{0},@rule_no{0},@vip_type{0},@begin_date{0},@end_date{0},@week{0},@begin_time{0},@end_time{0},@group_no{0},");
                builder.Append("@item_clsno{0},@item_brandno{0},@item_no{0},@branch_no{0},@amt{0},@ex_amt{0},@rate{0},@sale_price{0},@price{0},@limit{0},@limit_vip{0},@ex_amt1{0},@gift_type{0}");
                builder.Append(") ");
            }
            else if (t.Name == "t_pub_plan_detail_b")
            {
                builder.Append("insert into t_pub_plan_detail_b(plan_no,row_id,range_flag,item_no,value,extvalue,limit_qty,group_id,begin_time,end_time,num1,num2,num3,other1,other2,other3,memo");
                builder.Append(") values (");
                builder.Append("@plan_no{0},@row_id{0},@range_flag{0},@item_no{0},@value{0},@extvalue{0},@limit_qty{0},@group_id{0},@begin_time{0},@end_time{0},@num1{0},@num2{0},@num3{0},@other1{0},@other2{0},@other3{0},@memo{0}");
                builder.Append(") ");
            }
            else if (t.Name == "t_pub_plan_sendext")
            {
                builder.Append("insert into t_pub_plan_sendext(plan_no,row_id,item_flag,item_no,qty,amt,valid_day_mode,valid_day,valid_begin_date,valid_end_date,start_day");
                // ProductId is lowercased and looked up with IndexOf, a plain substring search
                // within the slash-delimited literal. When it matches, four extra columns are
                // added.
                if ("/issabmyv7/62/isszmv10/48/".IndexOf(SpCont.SParam.ProductId.ToLower()) >= 0)
                {
                    builder.Append(",is_Specsav,send_Specsav,check_cls,pay_rate");
                }
                builder.Append(") values (");
                builder.Append("@plan_no{0},@row_id{0},@item_flag{0},@item_no{0},@qty{0},@amt{0},@valid_day_mode{0},@valid_day{0},@valid_begin_date{0},@valid_end_date{0},@start_day{0}");
                // This repeats the product test above so the four extra parameters are added
                // exactly when their columns were.
                if ("/issabmyv7/62/isszmv10/48/".IndexOf(SpCont.SParam.ProductId.ToLower()) >= 0)
                {
                    builder.Append(",@is_Specsav{0},@send_Specsav{0},@check_cls{0},@pay_rate{0}");
                }
                builder.Append(") ");
            }

            // This fills every {0} with "_" plus the index. For example, index 0 gives
            // "@plan_no_0, @row_id_0", and so on.
            return string.Format(builder.ToString(), "_" + index.ToString());
        }
    }
}
