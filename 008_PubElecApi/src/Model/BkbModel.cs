/*
 * Two plain data classes: a request that pairs a flag with a list of ElectronicBalanceRequest
 * items, and a result record of text fields plus a check flag.
 */
using System;
using System.Collections.Generic;

namespace PubElecApi.Model
{
    /// <summary>
    /// Only this class carries the Serializable attribute; ApiResultData does not.
    /// </summary>
    [Serializable]
    public class ElcBlcRequest
    {
        public string flag { get; set; }

        public List<ElectronicBalanceRequest> data { get; set; }
    }

    public class ApiResultData
    {
        public string dogNo { get; set; }

        public string balanceCode { get; set; }

        public string collectIp { get; set; }
        public string lastTime { get; set; }
        public bool isNeedCheck { get; set; }
    }
}
