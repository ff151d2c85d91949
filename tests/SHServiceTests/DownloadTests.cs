using System;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using JALVINO.SH.Service;
using JALVINO.SH.Service.Business.Trans;
using Xunit;

namespace SHServiceTests
{
    /// <summary>
    /// Download kinds that go the generic way (batches, bulk copy into a staging table, update and
    /// insert into the local table, breakpoint kept in t_transfer_endpoint).
    /// </summary>
    public class DownloadTests
    {
        public DownloadTests()
        {
            ShEnv.Init();
        }

        [Theory]
        [InlineData(DownloadType.ItemData, "t_bd_item_info", "[{item_no:'DL-1',item_name:'下载商品',sale_price:3.5},{item_no:'DL-2',item_name:'下载商品2',sale_price:4}]",
            "SELECT sale_price FROM t_bd_item_info WHERE item_no = 'DL-1'")]
        [InlineData(DownloadType.StockPriceData, "t_bd_branch_price", "[{branch_no:'0001',item_no:'DL-1',sale_price:3.5,vip_price:3},{branch_no:'0001',item_no:'DL-2',sale_price:4,vip_price:3.8}]",
            "SELECT sale_price FROM t_bd_branch_price WHERE branch_no = '0001' AND item_no = 'DL-1'")]
        [InlineData(DownloadType.PlusItemData, "t_vip_plus_item", "[{item_no:'DL-1',plus_price:3.5,branch_no:'0001'},{item_no:'DL-2',plus_price:4,branch_no:'0001'}]",
            "SELECT plus_price FROM t_vip_plus_item WHERE item_no = 'DL-1'")]
        public void DownloadWritesHeadOfficeRows(DownloadType type, string table, string rows, string check)
        {
            ShEnv.HeadOffice((int)type, rows);
            ShEnv.Run($"DELETE FROM t_transfer_endpoint WHERE com_table = '{table}'");

            EVMETOREngine.Instance.Container.Get<DownloadHandler>().Download(type);

            Assert.Equal(3.5m, Convert.ToDecimal(ShEnv.Scalar(check)));
            Assert.Equal(2, Convert.ToInt32(ShEnv.Scalar($"SELECT COUNT(1) FROM {table} WHERE item_no LIKE 'DL-%'")));
            Assert.Equal(1, Convert.ToInt32(ShEnv.Scalar($"SELECT COUNT(1) FROM t_transfer_endpoint WHERE com_table = '{table}'")));
        }

        [Fact]
        public void PlusVipReplacesTheRowsOfEachCard()
        {
            ShEnv.HeadOffice((int)DownloadType.PlusVip, "[{card_id:'PV-1',lstPlusVip:[{card_id:'PV-1',plus_type:'M',status:'1'},{card_id:'PV-1',plus_type:'Y',status:'1'}]}]");
            ShEnv.Run("DELETE FROM t_vip_plus_info WHERE card_id LIKE 'PV-%';" +
                      "INSERT INTO t_vip_plus_info (card_id, plus_type, status) VALUES ('PV-1', 'Q', '0');" +
                      "DELETE FROM t_transfer_endpoint WHERE com_table = 't_vip_plus_info'");

            EVMETOREngine.Instance.Container.Get<DownloadHandler>().Download(DownloadType.PlusVip);

            Assert.Equal("MY", ShEnv.Scalar("SELECT MIN(plus_type) + MAX(plus_type) FROM t_vip_plus_info WHERE card_id = 'PV-1'"));
            Assert.Equal(2, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_vip_plus_info WHERE card_id = 'PV-1'")));
        }
    }
}
