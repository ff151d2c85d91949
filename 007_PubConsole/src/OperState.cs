/*
 * Holds the state of one POS sale operation: the current sale way, the list of sale lines, a
 * re-read flag, and return information. It also keeps two VIP pairs of flag plus member record.
 * The main pair can only be changed together through SetVipSaleState. The second pair, named Oct,
 * has independent setters. MemberKeZhi is a public field that any caller can replace.
 */
using System.Collections.Generic;

namespace PubConsole
{
    public class OperState
    {
        #region  成员

        PosSaleWay _curSaleWay = PosSaleWay.Sale;
        /// <summary>
        /// Starts as null until a caller assigns ListSaleFlow.
        /// </summary>
        List<t_rm_saleflow> _listSaleFlow;
        bool _isReRead = false;
        /// <summary>
        /// Starts as an empty instance, so RetInfo is non-null until SetRetInfo is given null.
        /// </summary>
        t_rm_ret_info _retInfo = new t_rm_ret_info();

        t_rm_vip_info _vipInfo;
        bool _vipSaleState = false;

        public MemberKeZhi MemberKeZhi;//会员科值

        bool _vipOctSaleState = false;
        t_rm_vip_info _vipOctInfo;

        #endregion

        #region  属性
        public List<t_rm_saleflow> ListSaleFlow
        {
            get { return _listSaleFlow; }
            set { _listSaleFlow = value; }
        }

        /// <summary>
        /// 重新读取
        /// </summary>
        public bool IsReRead
        {
            get { return _isReRead; }
            set { _isReRead = value; }
        }

        /// <summary>
        /// 当前销售方式（单品/套屏）
        /// </summary>
        public PosSaleWay CurSaleWay
        {
            get { return _curSaleWay; }
            set { _curSaleWay = value; }
        }

        /// <summary>
        /// 退货信息
        /// </summary>
        public t_rm_ret_info RetInfo
        {
            get { return _retInfo; }
        }

        public void SetRetInfo(t_rm_ret_info retInfo)
        {
            _retInfo = retInfo;
        }

        public t_rm_vip_info VipInfo
        {
            get
            {
                return _vipInfo;
            }            
        }

        public bool VipSaleState
        {
            get
            {
                return _vipSaleState;
            }
        }

        /// <summary>
        /// The only way to change the VIP flag and record, which keeps the pair set in one step.
        /// Their properties have no setters.
        /// </summary>
        public void SetVipSaleState(bool vipSaleState, t_rm_vip_info vipInfo)
        {
            _vipSaleState = vipSaleState;
            _vipInfo = vipInfo;
        }

        /// <summary>
        /// Unlike the main VIP pair, this flag and VipOctInfo are set separately, so nothing keeps
        /// them consistent.
        /// </summary>
        public bool VipOctSaleState
        {
            get { return _vipOctSaleState; }
            set { _vipOctSaleState = value; }
        }

        public t_rm_vip_info VipOctInfo
        {
            get { return _vipOctInfo; }
            set { _vipOctInfo = value; }
        }
        #endregion
    }
}
