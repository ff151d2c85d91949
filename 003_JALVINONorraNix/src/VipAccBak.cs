/*
 * Holds an AccBll and two settings strings, which one of the two Init overloads sets up.
 */
using System.Timers;

namespace JALVINO.NorraNix
{
    class VipAccBak
    {
        #region member
        AccBll accBll;

        string sysParam;

        string vipSet;
        #endregion

        #region init

        /// <summary>
        /// Creates only the AccBll, so sysParam and vipSet stay null after this overload.
        /// </summary>
        public bool Init()
        {
            accBll = new AccBll();
            return true;
        }

        public bool Init(string sysParam, string vipSet)
        {
            this.sysParam = sysParam;
            this.vipSet = vipSet;
            accBll = new AccBll();
            // Runs after both strings are stored; its result is ignored, so this overload always
            // returns true.
            InitAccParam();
            return true;
        }
        #endregion

        public void StartAcc()
        {
        }
        private bool InitAccParam()
        {
            return true;
        }
    }
}
