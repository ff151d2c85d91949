/*
 * Holds sixteen string settings as plain auto-properties with no logic, validation or defaults, so
 * each stays null until assigned and any format or meaning is set only by whatever code fills or
 * reads them.
 */
namespace MireTro
{
    public class wxsfcfg
    {
        public string shop_user_id{get;set;}
        public string shop_pwd { get; set; }
        public string shop_id { get; set; }
        public string db_ip { get; set; }
        public string db_port { get; set; }
        public string db_inst { get; set; }
        public string db_uid { get; set; }
        public string db_pwd { get; set; }
        public string db_name { get; set; }
        public string phone_code { get; set; }
        public string auth_code { get; set; }
        public string active { get; set; }
        public string modn { get; set; }
        public string pub_key { get; set; }
        public string evmetor_prod_type { get; set; }
        public string communicatetype { get; set; }
    }
}
