/*
 * Holds a plan's member-day and special-day settings as flags and codes. The member-day list is
 * kept as one string and is not parsed here.
 */
namespace PubConsole
{
    /// <summary>
    /// 会员日和特殊日设置
    /// </summary>
   public class t_pub_vip_day
    {
       /// <summary>
       /// Ties these settings to a plan. Both bools start false, so a new instance turns on neither
       /// kind of day.
       /// </summary>
       public string plan_no { get; set; }
        /// <summary>
        /// 是否会场日
        /// </summary>
       public   bool is_vip_day { get; set; }
       /// <summary>
       /// 会场日期
       /// </summary>
       public string vip_day_list { get; set; }
       /// <summary>
       /// 是否设置特殊日
       /// </summary>
       public bool is_spec_day { get; set; }
       /// <summary>
       /// S--生日月 U--单月  D--双月
       /// </summary>
       public string spec_day_type { get; set; }
       /// <summary>
       /// M--有效月 D--有效天
       /// </summary>
       public string spec_valid_type { get; set; }
      
    }
}
