/*
 * Runs a compensation pass for lottery uploads on a one-shot timer that re-arms itself. Each pass
 * first refills the shared LotteryServiceV3._cacheList from pending reward-loss rows, but only
 * when the list is empty. Rows without an activity ID are re-evaluated as orders to build draw
 * entries. The pass then uploads up to 500 cached entries via InvokeWithSuccess. Uploaded and
 * unmatched entries become RewardLose rows passed to OnInvokeCompleted, which writes them back
 * through CompleteWorking. Two events can replace the database as data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JALVINO.Mall.Service.Model.DB;
using JALVINO.Mall.Service.Business;
using JALVINO.Mall.Service.Util;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.BO;

namespace JALVINO.Mall.Service.Service
{
    /// <summary>
    /// 补偿抽奖
    /// </summary>
    public class LotteryUploadTimer : LotteryServiceV3
    {
        /// <summary>
        /// When handled, this replaces the database query for pending rows; the argument passed is
        /// always null.
        /// </summary>
        public event Func<object, List<RewardLose>> RewardLoseDataLoad;
        /// <summary>
        /// When handled, this replaces the database lookup of sale items for a batch of flow
        /// numbers.
        /// </summary>
        public event Func<List<string>, List<MItem>> SaleItemsLoad;

        private Timer _timer;
        public int Interval { get; set; }

        public LotteryUploadTimer()
        {
            // Default gap between passes is one hour: 60 * 60 * 1000 = 3,600,000 ms.
            this.Interval = 60 * 60 * 1000;
        }

        protected override void CreateObject()
        {
            _log = new ULog("servicelog", "lottery3_auto");
            _log.Enable = true;
        }

        public void Start()
        {
            if (_timer == null)
            {
                _business = new DBAccess();
                // The first pass runs after 5 seconds, and period -1 disables repeating. TryRun
                // re-arms the timer after each pass, so passes from this timer do not overlap.
                _timer = new Timer(TryRun, null, 5000, -1);
            }
        }

        private void TryRun(object state)
        {
            try
            {
                // Holds the shared cache list's lock for the whole pass, so code that locks the
                // same list waits until the pass ends.
                lock (_cacheList)
                {
                    Run();
                }
            }
            catch (Exception ex)
            {
                _log.AppendDTLine(ex.Message);
                _log.Error(ex);
            }
            finally
            {
                // Runs after every pass, whether it succeeded or threw, disposing the business
                // object and flushing the log.
                _business.Dispose();
                _log.Write();
            }
            // Re-arming after cleanup means the next pass starts Interval ms after this one ends,
            // not after it began.
            _timer.Change(this.Interval, -1);
        }

        private void Run()
        {
            List<RewardLose> listLose = LoadServerData();
            // If nothing was queued, only the unmatched rows (if any) from LoadServerData are
            // written back.
            if (LotteryServiceV3._cacheList.Count == 0)
            {
                if (listLose != null && listLose.Count > 0)
                {
                    OnInvokeCompleted(listLose);
                }
                return;
            }

            List<LotteryTime> listTemp;
            // At most 500 entries are handled per pass; the rest wait for later passes.
            if (_cacheList.Count > 500)
            {
                listTemp = _cacheList.Take(500).ToList();
            }
            else
            {
                listTemp = new List<LotteryTime>();
                listTemp.AddRange(_cacheList);
            }

            var result = InvokeWithSuccess(listTemp);
            if (listTemp.Count > 0)
            {
                foreach (var time in listTemp)
                {
                    // Sent entries leave the cache whether or not the upload succeeded; the
                    // outcome is recorded in upload_flag from result.Result.
                    LotteryServiceV3._cacheList.Remove(time);
                }

                if (listLose == null)
                {
                    listLose = new List<RewardLose>();
                }

                RewardLose lose;
                foreach (var time in listTemp)
                {
                    lose = new RewardLose();
                    lose.flow_no = time.orderNo;
                    lose.lottery_activity_id = time.lotteryActivityId.TryLong();
                    lose.git_value = time.addTimes;
                    lose.upload_flag = result.Result.ToString();
                    listLose.Add(lose);
                }
            }
            if (listLose != null && listLose.Count > 0)
            {
                OnInvokeCompleted(listLose);
            }
        }

        private List<RewardLose> LoadServerData()
        {
            // Loading happens only once the cache has drained, so rows already queued are not
            // loaded a second time.
            if (LotteryServiceV3._cacheList.Count > 0)
            {
                return null;
            }

            List<RewardLose> listLose = LoadRewardLoseData();
            if (listLose == null || listLose.Count == 0)
            {
                return null;
            }

            List<MOrder> listOrder = new List<MOrder>();
            MOrder o;
            LotteryTime time;
            foreach (var item in listLose)
            {
                // Rows with activity ID 0 have no draw yet and are rebuilt as orders to evaluate;
                // all other rows go straight into the cache.
                if (item.lottery_activity_id == 0)
                {
                    o = new MOrder();
                    o.FlowNo = item.flow_no;
                    o.CardId = item.card_id;
                    o.OpenId = item.openid;
                    o.PayAmt = item.order_amount;
                    listOrder.Add(o);
                }
                else
                {
                    time = new LotteryTime();
                    time.orderNo = item.flow_no;
                    time.cardId = item.card_id;
                    time.lotteryActivityId = item.lottery_activity_id.ToString();
                    time.addTimes = item.git_value;
                    time.shopId = MSConfig.ShopId;
                    time.openid = item.openid;
                    LotteryServiceV3._cacheList.Add(time);
                }
            }
            if (listOrder.Count == 0)
            {
                return null;
            }

            object obj = OnInvokePrepared(null);
            if (obj == null)
            {
                return null;
            }
            PayReward config = (PayReward)obj;
            // Without prize items, no order can be evaluated, so this pass returns nothing to
            // write back.
            if (config == null || config.PrizeItems == null || config.PrizeItems.Count == 0)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(config.value))
            {
                // The config's JSON value string, when present, is deserialized into the
                // Conditions list used by GetPostData.
                config.Conditions = OnDeserializeObjectCompleted<List<RewardCondition>>(config.value);
            }

            // Attaches sale items to each order, and drops orders that end up with none.
            LoadSaleData(listOrder);

            List<RewardLose> missingList = new List<RewardLose>();
            foreach (var order in listOrder)
            {
                time = GetPostData(config, order);
                if (time != null)
                {
                    LotteryServiceV3._cacheList.Add(time);
                    continue;
                }

                // Orders for which GetPostData yields no entry have their source row flagged "3"
                // and returned, so they are written back without an upload.
                var lose = listLose.Find(t => t.flow_no == order.FlowNo);
                if (lose != null)
                {
                    lose.upload_flag = "3";
                    missingList.Add(lose);
                }
            }
            return missingList;
        }

        private void LoadSaleData(List<MOrder> listOrder)
        {
            // Flow numbers are queried in batches of 50. For example, 120 orders give batches at
            // offsets 0, 50 and 100, of sizes 50, 50 and 20.
            for (int i = 0; i < listOrder.Count; i += 50)
            {
                List<string> listFlowNo = listOrder.Skip(i).Take(50).Select(p => p.FlowNo).ToList();
                var list = LoadSaleItems(listFlowNo);
                if (list != null)
                {
                    MOrder order;
                    foreach (var no in listFlowNo)
                    {
                        order = listOrder.Find(p => p.FlowNo == no);
                        if (order != null)
                        {
                            order.Items = list.Where(t => t.FlowNo == no).ToList();
                        }
                    }
                }
            }
            // Orders left without items are removed, including those whose batch lookup returned
            // null.
            listOrder.RemoveAll(p => p.Items == null || p.Items.Count == 0);
        }

        private List<RewardLose> LoadRewardLoseData()
        {
            if (RewardLoseDataLoad != null)
            {
                return RewardLoseDataLoad(null);
            }

            var biz = _business.Create<LotteryV3Biz>();
            return biz.GetRewardLoseData(MSConfig.BranchNo);
        }

        private List<MItem> LoadSaleItems(List<string> listFlowNo)
        {
            if (SaleItemsLoad != null)
            {
                return SaleItemsLoad(listFlowNo);
            }

            var biz = _business.Create<LotteryV3Biz>();
            return biz.GetSaleItems(listFlowNo);
        }

        protected override bool CompleteWorking(object argument)
        {
            List<RewardLose> listLose = argument as List<RewardLose>;
            // Receives the RewardLose list passed to OnInvokeCompleted, writes it back through the
            // business layer, and always reports success.
            var biz = _business.Create<LotteryV3Biz>();
            biz.UpdateRewardLoseData(listLose);
            return true;
        }
    }
}
