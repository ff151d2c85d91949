/*
 * Runs parameterized SQL Server statements for member cards, their running consumption and points
 * totals, card payment flow rows, prepaid use counts and points price lookups. Reads go through
 * _dbHelper.GetSingle or QueryDataTable, and the results are converted with SIString, usually with
 * a default of 0. Writes go through ExecuteSql. Branches are matched on the first two characters
 * of the branch number everywhere. Parent card crediting is a sequence of calls: GetFatherCard
 * finds the parent, UpdateFatherVipConsume adds the points to its totals, and InsertCardPaylist
 * records a flow row against it.
 */
using JALVINO.NorraNix.Models;
using System;
using System.Data;
using System.Data.SqlClient;

namespace JALVINO.NorraNix
{
    public class AccDal
    {
        /// <summary>
        /// All queries in this class share this one helper instance. Every value reaches SQL as a
        /// SqlParameter rather than through string concatenation.
        /// </summary>
        private DbHelper _dbHelper = new DbHelper("");

        #region 通用方法

        /// <summary>
        /// 获取SystemVaule
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetSystemVaule(string key)
        {
            string re = "";
            return re;
        }


        /// <summary>
        /// VIP卡是否存在
        /// </summary>
        /// <param name="card_id"></param>
        public int GetCountVipByCardId(string card_id)
        {
            // Counts cards of any status, so a cancelled or frozen card still counts as existing.
            // Compare GetCardIdByMobile, which filters on card_status.
            string sql = "SELECT  Count(1) FROM   t_rm_vip_info WHERE  card_id = @card_id";

            SqlParameter[] parameters = { 
                                        new SqlParameter("@card_id",card_id) 
                                        };
            Object obj = _dbHelper.GetSingle(sql, parameters);
            return SIString.TryInt(obj);
        }

        /// <summary>
        /// 根据手机号码查询VIP卡号
        /// </summary>
        /// <param name="mobile"></param>
        public string GetCardIdByMobile(string mobile)
        {
            // Only cards with card_status '0' qualify. TOP 1 has no ORDER BY, so if one mobile
            // number has several such cards, which card is returned is up to the database.
            string sql = "SELECT TOP 1 card_id FROM   t_rm_vip_info WHERE  mobile = @mobile AND card_status = '0'";

            SqlParameter[] parameters = { 
                                       new SqlParameter("@mobile",mobile) 
                                        };
            Object obj = _dbHelper.GetSingle(sql, parameters);
            return SIString.TryStr(obj);
        }

        /// <summary>
        /// 根据手机号码查询是否有VIP卡
        /// </summary>
        /// <param name="mobile"></param>
        public int GetCountVipByMobile(string mobile)
        {
            // Unlike GetCardIdByMobile, this count ignores card_status. It can be above 0 even
            // when GetCardIdByMobile finds no usable card for the same number.
            string sql = "SELECT  Count(1) FROM   t_rm_vip_info WHERE  mobile = @mobile";

            SqlParameter[] parameters = { 
                                        new SqlParameter("@mobile",mobile) 
                                        };
            Object obj = _dbHelper.GetSingle(sql, parameters);
            return SIString.TryInt(obj);
        }

        /// <summary>
        /// 更换VIP卡
        /// </summary>
        public void UpdateCardPaylist(string flow_no, string branch_no, string old_card_id, string new_card_id)
        {
            // Moves the flow rows of one transaction from the old card to the new one. branch_no
            // is stored as a two-character prefix, so "0105" matches rows saved as "01". Rows of
            // that flow on other cards are left alone.
            string sql = @"UPDATE t_rm_card_paylist SET card_id = @new_card_id WHERE  flow_no = @flow_no AND branch_no = LEFT(@branch_no, 2) AND card_id = @old_card_id";

            SqlParameter[] parameters = { 
                                       new SqlParameter("@flow_no",flow_no),                     
                                       new SqlParameter("@branch_no",branch_no),
                                       new SqlParameter("@new_card_id",new_card_id),
                                       new SqlParameter("@old_card_id",old_card_id)
                                        };
            _dbHelper.ExecuteSql(sql, parameters);
        }

        /// <summary>
        /// 查询退货时之前消费积分
        /// </summary>
        public t_rm_card_paylist GetCardPaylistForRet(string branch_no, string card_id, string flow_no)
        {
            t_rm_card_paylist model = null;
            // Negates the stored points and amount so that the result can be posted directly as a
            // reversal. For example, a sale stored with vip_acc 12 and amount 80 comes back as -12
            // and -80. Only card_type '1' rows qualify. TOP 1 has no ORDER BY.
            string sql = @"SELECT TOP 1 ( -1 * vip_acc ) as vip_acc ,( -1 * amount ) as amount FROM   t_rm_card_paylist WHERE  branch_no = Substring(@branch_no, 1, 2) AND card_type = '1' AND card_id = @card_id AND flow_no = @flow_no";

            SqlParameter[] parameters = { 
                                       new SqlParameter("@flow_no",flow_no),                     
                                       new SqlParameter("@branch_no",branch_no),
                                       new SqlParameter("@card_id",card_id)
                                        };
            DataTable dt = _dbHelper.QueryDataTable(sql, parameters);
            // Returns null when the original sale row is not found, so callers must check before
            // reading the fields. TOP 1 limits the loop to at most one row.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    model = new t_rm_card_paylist();
                    model.vip_acc = SIString.TryDec(row["vip_acc"], 0);
                    model.amount = SIString.TryDec(row["amount"], 0);
                }
            }
            return model;
        }

        /// <summary>
        /// 更新消费记录表  
        /// </summary>
        public void UpdateVipConsume(string ls_vipno, string ls_branchno, decimal ln_vip_amount, decimal ln_vip_acc_amount)
        {
            // Upsert keyed by card and two-character branch. An existing row has both the
            // cumulative and current consumption and points columns increased, cons_count
            // increased by 1 and com_flag reset to '0'. ISNULL treats empty columns as 0. A
            // first-time pair gets a new row with cons_count 1, both column pairs set to the
            // amounts passed in, and com_flag left to its column default. Negative amounts, such
            // as the values from GetCardPaylistForRet, lower the totals.
            string sql = @"IF EXISTS(SELECT 1
                             FROM   t_rm_vip_consume
                             WHERE  card_id = @ls_vipno
                                     AND branch_no = LEFT(@ls_branchno, 2))
                                      BEGIN
                                          UPDATE t_rm_vip_consume
                                          SET    vip_cons_amount = Isnull(vip_cons_amount, 0) + @ln_vip_amount,
                                                 vip_cur_cons_amount = Isnull(vip_cur_cons_amount, 0)
                                                                       + @ln_vip_amount,
                                                 vip_acc_amount = Isnull(vip_acc_amount, 0)
                                                                  + @ln_vip_acc_amount,
                                                 vip_cur_acc_amount = Isnull(vip_cur_acc_amount, 0)
                                                                      + @ln_vip_acc_amount,
                                                 com_flag = '0',
                                                 cons_date = Getdate(),
                                                 modify_date = Getdate(),
                                                 cons_count = Isnull(cons_count, 0) + 1
                                          WHERE  card_id = @ls_vipno
                                                 AND branch_no = LEFT(@ls_branchno, 2)
                                      END
                                ELSE
                                  INSERT INTO t_rm_vip_consume
                                              (card_id,
                                               branch_no,
                                               vip_cons_amount,
                                               vip_cur_cons_amount,
                                               vip_acc_amount,
                                               vip_cur_acc_amount,
                                               cons_count,
                                               cons_date,
                                               modify_date)
                                  VALUES     (@ls_vipno,
                                              LEFT(@ls_branchno, 2),
                                              @ln_vip_amount,
                                              @ln_vip_amount,
                                              @ln_vip_acc_amount,
                                              @ln_vip_acc_amount,
                                              1,
                                              Getdate(),
                                              Getdate())";


            SqlParameter[] parameters = { 
                                       new SqlParameter("@ls_vipno",ls_vipno),                     
                                       new SqlParameter("@ls_branchno",ls_branchno),
                                       new SqlParameter("@ln_vip_amount",ln_vip_amount),
                                       new SqlParameter("@ln_vip_acc_amount",ln_vip_acc_amount)
                                        };
            _dbHelper.ExecuteSql(sql, parameters);
        }

        /// <summary>
        /// 更新消费记录表（劳动节支付定制活动专用）
        /// </summary>
        public void UpdateVipConsume(string ls_vipno, string ls_branchno, decimal ln_total_amount)
        {
            // Same upsert key as the other overload. This one only adds to cons_amount and bumps
            // the counters and dates; the vip consumption and points columns are untouched. A new
            // row starts them at 0, with cons_amount equal to the given total. Its parameter is
            // named @ls_card_no, not @ls_vipno.
            string sql = @"IF EXISTS(SELECT 1
                                    FROM   t_rm_vip_consume
                                    WHERE  card_id = @ls_card_no
                                        AND branch_no = LEFT(@ls_branchno, 2))
                            BEGIN
                                UPDATE t_rm_vip_consume
                                SET    com_flag = '0',
                                    cons_date = Getdate(),
                                    modify_date = Getdate(),
                                    cons_count = Isnull(cons_count, 0) + 1,
                                    cons_amount = Isnull(cons_amount, 0) + @ln_total_amount
                                WHERE  card_id = @ls_card_no
                                    AND branch_no = LEFT(@ls_branchno, 2)
                            END
                        ELSE
                            INSERT INTO t_rm_vip_consume
                                        (card_id,
                                        branch_no,
                                        vip_cons_amount,
                                        vip_cur_cons_amount,
                                        vip_acc_amount,
                                        vip_cur_acc_amount,
                                        cons_count,
                                        cons_amount,
                                        cons_date,
                                        modify_date)
                            VALUES     (@ls_card_no,
                                        LEFT(@ls_branchno, 2),
                                        0,
                                        0,
                                        0,
                                        0,
                                        1,
                                        @ln_total_amount,
                                        Getdate(),
                                        Getdate())";

            SqlParameter[] parameters = { 
                                       new SqlParameter("@ls_card_no",ls_vipno),                     
                                       new SqlParameter("@ls_branchno",ls_branchno),
                                       new SqlParameter("@ln_total_amount",ln_total_amount)
                                        };
            _dbHelper.ExecuteSql(sql, parameters);
        }

        /// <summary>
        /// 更新VIP卡积分
        /// </summary>
        public void UpdateVipinfo(string ls_vipno, decimal ln_vip_acc_amount)
        {
            // Adds to the card's points balance (acc_num) rather than replacing it. A NULL balance
            // counts as 0. For example, a balance of 100 with -12 passed in becomes 88. A card_id
            // that matches no row changes nothing.
            string sql = @"UPDATE t_rm_vip_info SET  acc_num = Isnull(acc_num, 0) + @ln_vip_acc_amount WHERE  card_id = @ls_vipno";

              SqlParameter[] parameters = { 
                                       new SqlParameter("@ls_vipno",ls_vipno),                     
                                      
                                       new SqlParameter("@ln_vip_acc_amount",ln_vip_acc_amount)
                                        };
              _dbHelper.ExecuteSql(sql, parameters);
        }

        /// <summary>
        /// 更新消费记录表  
        /// </summary>
        public void UpdateCardPaylist(string ls_branchno, string ls_vipno,string as_flowno, decimal ln_vip_acc_amount)
        {
            // Overwrites vip_acc on the card_type '1' flow row for this transaction instead of
            // adding to it. Calling it twice with 5 leaves 5, not 10.
            string sql = @"UPDATE t_rm_card_paylist SET vip_acc = @ln_vip_acc_amount WHERE  branch_no = Substring(@ls_branchno, 1, 2) AND card_type = '1' AND card_id = @ls_vipno AND flow_no = @as_flowno";

            SqlParameter[] parameters = { 
                                       new SqlParameter("@ls_vipno",ls_vipno),                     
                                       new SqlParameter("@ls_branchno",ls_branchno),
                                       new SqlParameter("@as_flowno",as_flowno),
                                       new SqlParameter("@ln_vip_acc_amount",ln_vip_acc_amount)
                                        };
            _dbHelper.ExecuteSql(sql, parameters);
        }

        /// <summary>
        /// 查询这个卡的father_card
        /// </summary>
        public string GetFatherCard(string card_id)
        {
            // ISNULL makes a card that has no parent return an empty string. Callers can use that
            // to skip the parent crediting steps.
            string sql = @"SELECT Isnull(father_card, '') FROM   t_rm_vip_info  WHERE  card_id = @card_id";

            SqlParameter[] parameters = { 
                                        new SqlParameter("@card_id",card_id) 
                                        };
            Object obj = _dbHelper.GetSingle(sql, parameters);
            return SIString.TryStr(obj);
        }

        /// <summary>
        /// 更新消费记录表(父卡） 
        /// </summary>
        public void UpdateFatherVipConsume(string ls_father, string ls_branchno, decimal ldec_father)
        {
            // Parent card version of the consumption upsert. Only the points columns
            // (vip_acc_amount and vip_cur_acc_amount) grow, while consumption amounts stay
            // unchanged. cons_count still rises by 1 on each call. A new parent row starts with
            // zero consumption and the given points.
            string sql = @"IF EXISTS(SELECT 1
                                            FROM   t_rm_vip_consume
                                            WHERE  card_id = @ls_father
                                                AND branch_no = LEFT(@ls_branchno, 2))
                                    BEGIN
                                        UPDATE t_rm_vip_consume
                                        SET    vip_acc_amount = Isnull(vip_acc_amount, 0) + @ldec_father,
                                            vip_cur_acc_amount = Isnull(vip_cur_acc_amount, 0) + @ldec_father,
                                            com_flag = '0',
                                            cons_date = Getdate(),
                                            modify_date = Getdate(),
                                            cons_count = Isnull(cons_count, 0) + 1
                                        WHERE  card_id = @ls_father
                                            AND branch_no = LEFT(@ls_branchno, 2)
                                    END
                                ELSE
                                    INSERT INTO t_rm_vip_consume
                                                (card_id,
                                                branch_no,
                                                vip_cons_amount,
                                                vip_cur_cons_amount,
                                                vip_acc_amount,
                                                vip_cur_acc_amount,
                                                cons_count,
                                                cons_date,
                                                modify_date)
                                    VALUES     (@ls_father,
                                                LEFT(@ls_branchno, 2),
                                                0,
                                            0,
                                                @ldec_father,
                                                @ldec_father,
                                                1,
                                                Getdate(),
                                                Getdate())";
            SqlParameter[] parameters = { 
                                       new SqlParameter("@ls_father",ls_father),                     
                                       new SqlParameter("@ls_branchno",ls_branchno),
                                       new SqlParameter("@ldec_father",ldec_father)
                                        };
            _dbHelper.ExecuteSql(sql, parameters);
        }

        /// <summary>
        /// 插入积分表(父卡）
        /// </summary>
        public void InsertCardPaylist(string as_flowno, string ls_father, string ls_vipno, string ls_branchno, decimal ldec_father)
        {
            // Records the parent card's share as its own card_type '1' flow row under the child's
            // flow number. amount and residual_amt are 0, other1 holds a fixed label and other2
            // holds the child card number, so the row can be traced back to the child.
            // GetCardPaylistForRet and UpdateCardPaylist filter by card_id. A call for the child
            // card therefore does not select this row, which is stored under the parent's card
            // number.
            string sql = @"INSERT t_rm_card_paylist
                                        (flow_no,
                                        card_type,
                                        card_id,
                                        amount,
                                        pay_time,
                                        other1,
                                        other2,
                                        branch_no,
                                        residual_amt,
                                        com_flag,
                                        vip_acc)
                                VALUES (@as_flowno,
                                        '1',
                                        @ls_father,
                                        0,
                                        Getdate(),
                                        '子卡消费积分',
                                        @ls_vipno,
                                        Substring(@ls_branchno, 1, 2),
                                        0,
                                        '0',
                                        @ldec_father)";
            SqlParameter[] parameters = { 
                                       new SqlParameter("@as_flowno",as_flowno),                     
                                       new SqlParameter("@ls_father",ls_father),
                                       new SqlParameter("@ls_vipno",ls_vipno),
                                       new SqlParameter("@ls_branchno",ls_branchno),
                                       new SqlParameter("@ldec_father",ldec_father)
                                        };
            _dbHelper.ExecuteSql(sql, parameters);
        }
        #endregion

        #region  消费卡处理

        /// <summary>
        /// 获得可用次数
        /// </summary>
        /// <param name="card_id"></param>
        /// <returns></returns>
        public int GetVipinfoUseNum(string card_id)
        {
            string sql = @"SELECT use_num FROM   t_rm_vip_info WHERE  card_id = @card_id";

            SqlParameter[] parameters = { 
                                       new SqlParameter("@card_id",card_id)                     
                                        };
            Object obj = _dbHelper.GetSingle(sql, parameters);
            // An unknown card, or a value that does not convert, yields the default 0.
            return SIString.TryInt(obj,0);
        }

        /// <summary>
        /// 消费卡积分+
        /// </summary>
        /// <param name="card_id"></param>
        /// <returns></returns>
        public void UpdateVipInfoUseNum(string card_id,int useNum)
        {
            // Sets use_num to the given count (converted to text) instead of adding to it. Callers
            // must read the current value first, for example get 5 from GetVipinfoUseNum and then
            // write back 4 after one use.
            string sql = @"UPDATE t_rm_vip_info SET    use_num = CONVERT(VARCHAR(10), @useNum)  WHERE  card_id = @card_id";

            SqlParameter[] parameters = { 
                                       new SqlParameter("@card_id",card_id),                     
                                       new SqlParameter("@useNum",useNum)
                                        };
            _dbHelper.ExecuteSql(sql, parameters);
        }
        #endregion

        #region 积分处理

        /// <summary>
        /// 积分单价 - 根据周几，时间，是否全部类别
        /// </summary>
        public decimal GetJFPrice(string branchno)
        {
            // Picks the points price for the current moment. The sheet must be of type 'JF', have
            // valid_flag '0' and approve_flag '1', and carry '1' in its week string at the
            // position DATEPART(dw) gives for today. That position depends on the server's
            // DATEFIRST setting. Today's date as a yyyy-mm-dd string must fall between valid_date
            // and end_date, and the hh:mi:ss time between the detail's begin and end times. The
            // branch's two-character prefix must occur somewhere in branchlist. Only 'JF000' or
            // 'ALL' detail rows count, and the latest work_date wins.
            string sql = @"SELECT TOP 1 d.num1
                              FROM   t_pc_price_flow_master m,
                                     t_pc_price_flow_detail d
                              WHERE  m.trans_no = 'JF'
                                     AND d.sheet_no = m.sheet_no
                                     AND m.valid_flag = '0'
                                     AND m.approve_flag = '1'
                                     AND Substring(m.week, Datepart (dw, Getdate()), 1) = '1'
                                     AND CONVERT(CHAR(10), Getdate(), 121) BETWEEN m.valid_date AND m.end_date
                                     AND RIGHT(CONVERT(CHAR(19), Getdate(), 121), 8) BETWEEN d.begin_time AND d.end_time
                                     AND Charindex(LEFT(@branchno, 2), m.branchlist) > 0
                                     AND ( d.item_no = 'JF000'
                                            OR d.item_no = 'ALL' )
                              ORDER  BY work_date DESC";

            SqlParameter[] parameters = { 
                                        new SqlParameter("@branchno",branchno) 
                                        };
            Object obj = _dbHelper.GetSingle(sql, parameters);
            // When no sheet matches, the default 0 is returned, so callers get a price of 0 rather
            // than an error.
            return SIString.TryDec(obj,0);
        }

        /// <summary>
        /// 积分单价 - 根据周几，时间，类别
        /// </summary>
        public decimal GetJFPrice(string branchno,string ls_clsno)
        {
                // Same filters as the branch-only overload, except that items are matched by class
                // prefix. A detail item_no of "01" (trailing spaces trimmed) matches class "0105",
                // and 'ALL' matches every class. A class-specific row is not preferred over 'ALL':
                // the latest work_date decides.
                string sql = @"SELECT TOP 1 d.num1
                              FROM   t_pc_price_flow_master m,
                                     t_pc_price_flow_detail d
                              WHERE  m.trans_no = 'JF'
                                     AND d.sheet_no = m.sheet_no
                                     AND m.valid_flag = '0'
                                     AND m.approve_flag = '1'
                                     AND Substring(m.week, Datepart (dw, Getdate()), 1) = '1'
                                     AND CONVERT(CHAR(10), Getdate(), 121) BETWEEN m.valid_date AND m.end_date
                                     AND RIGHT(CONVERT(CHAR(19), Getdate(), 121), 8) BETWEEN d.begin_time AND d.end_time
                                     AND Charindex(LEFT(@branchno, 2), m.branchlist) > 0
                                     AND ( ( @ls_clsno LIKE Rtrim(item_no) + '%' )
                                            OR item_no = 'ALL' )
                              ORDER  BY work_date DESC";

                SqlParameter[] parameters = { 
                                        new SqlParameter("@branchno",branchno) 
                                        ,new SqlParameter("@ls_clsno",ls_clsno) 
                                        };
                Object obj = _dbHelper.GetSingle(sql, parameters);
                return SIString.TryDec(obj,0);
        }

        /// <summary>
        /// 获取商品的相关数据
        /// </summary>
        public t_bd_item_info GetItemInfo(string item_no)
        {
            t_bd_item_info model = null;
            string sql = @"SELECT sale_price,price, vip_acc_flag,item_sup_flag,sup_ly_rate,item_clsno,vip_acc_num  FROM   t_bd_item_info WHERE  item_no = @item_no";

            SqlParameter[] parameters = { 
                       new SqlParameter("@item_no",item_no) 
                        };
           DataTable dt = _dbHelper.QueryDataTable(sql, parameters);
           // Returns null for an unknown item_no. item_no is expected to match at most one row; if
           // several did, the last one would be kept.
           if (dt != null && dt.Rows.Count > 0)
           {
               foreach (DataRow row in dt.Rows)
               {
                   model = new t_bd_item_info();
                   model.sale_price = SIString.TryDec(row["sale_price"]);
                   model.price = SIString.TryDec(row["price"]);
                   model.vip_acc_flag = SIString.TryStr(row["vip_acc_flag"]);
                   model.item_sup_flag = SIString.TryStr(row["item_sup_flag"]);
                   model.sup_ly_rate = SIString.TryDec(row["sup_ly_rate"]);
                   model.item_clsno = SIString.TryStr(row["item_clsno"]);
                   model.vip_acc_num = SIString.TryDec(row["vip_acc_num"]);
               }
           }
            return model;
        }


        /// <summary>
        /// 获取商品促销积分
        /// </summary>
        public int GetSpecPriceCount(string item_no)
        {
            // The branch comes from the g_branch_no setting in t_sys_system, not from a parameter.
            // A row counts only if it is special_type '2', is active today by date and weekday
            // flag, and has other3 starting with 'PV'. That other3 must also equal the largest
            // other3 among all of today's rows for the item, of any special_type. So when a newer
            // non-PV entry sorts higher, the count is 0.
            string sql = @"SELECT Count(item_no)
                                FROM   t_rm_spec_price
                                WHERE  branch_no = (SELECT sys_var_value
                                                    FROM   t_sys_system
                                                    WHERE  sys_var_id = 'g_branch_no')
                                       AND item_no = @item_no
                                       AND special_type = '2'
                                       AND ( CONVERT(CHAR(10), Getdate(), 121) BETWEEN CONVERT(CHAR(10), start_date, 121) AND CONVERT(CHAR(10), end_date, 121) )
                                       AND ( Substring(week, Datepart(dw, Getdate()), 1) = '1' )
                                       AND ( LEFT(other3, 2) = 'PV' )
                                       AND ( other3 = (SELECT Max(other3)
                                                       FROM   t_rm_spec_price
                                                       WHERE  branch_no = (SELECT sys_var_value
                                                                           FROM   t_sys_system
                                                                           WHERE  sys_var_id = 'g_branch_no')
                                                              AND item_no = @item_no
                                                              AND ( CONVERT(CHAR(10), Getdate(), 121) BETWEEN CONVERT(CHAR(10), start_date, 121) AND CONVERT(CHAR(10), end_date, 121) )) );";


            SqlParameter[] parameters = { 
                                        new SqlParameter("@item_no",item_no) 
                                        };

            Object obj = _dbHelper.GetSingle(sql, parameters);
          // A result of 0 means the item has no qualifying promotion; any positive value means at
          // least one.
          return SIString.TryInt(obj, 0);
        }

        /// <summary>
        /// 获取积分率
        /// </summary>
        public decimal GetAccRate(string card_id)
        {
            // The rate comes from the card's type: the subquery turns card_id into card_type, and
            // that selects the row in t_rm_vip_type.
            string sql = @"SELECT  acc_rate
                  FROM   t_rm_vip_type
                  WHERE  type_id = (SELECT card_type
                                    FROM   t_rm_vip_info
                                    WHERE  card_id = @card_id)";

            SqlParameter[] parameters = { 
                                        new SqlParameter("@card_id",card_id) 
                                        };
            Object obj = _dbHelper.GetSingle(sql, parameters);
            // An unknown card, or a type without a rate, gives the default 0. Points computed with
            // that rate are then 0.
            return SIString.TryDec(obj, 0);
        }
        #endregion
    }
}
