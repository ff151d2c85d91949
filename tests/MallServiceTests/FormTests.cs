using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Service;
using JALVINO.Mall.Service.UI;
using Shared;
using Xunit;
using static Shared.Reflect;

namespace MallServiceTests
{
    public class FormTests
    {
        public FormTests() { MallEnv.Reset(); }

        [Fact]
        public void CashPrizeForm_RedeemsOnLoadAndReportsResult()
        {
            MallEnv.SeedWinnings(2);
            Ui.Run(() =>
            {
                using (var frm = new FrmCashPrize(new List<LExchangePrize>() { new LExchangePrize() { id = 9002, lotteryActivityId = 501 } }))
                {
                    frm.Show();
                    Wait.Until(() => Field<Button>(frm, "btnConfirm").Visible, "the form did not finish", 20, Application.DoEvents);
                    Assert.True(frm.CashResult);
                    Assert.Equal("操作成功", Field<Label>(frm, "lblMsg").Text);
                }
            });
            Assert.Equal(1, (int)MallEnv.Read("winning.json").Single(r => (string)r["id"] == "9002")["cashStatus"]);
        }

        [Fact]
        public void WinningRecordsForm_FiltersPagesAndRedeemsTickedRows()
        {
            MallEnv.SeedWinnings(25);
            Ui.Run(() =>
            {
                using (var frm = new FrmWinningRecordsQuery())
                {
                    frm.LoadActivity((List<LotteryActivity>)new LActivityService().Invoke(null).Result);
                    frm.Show();
                    var grid = Field<DataGridView>(frm, "dgvData");
                    var page = Field<Label>(frm, "lblPage");
                    var query = Field<Button>(frm, "btnQuery");

                    query.PerformClick();
                    Wait.Until(() => page.Text == "1/2" && query.Enabled, "the form did not finish", 20, Application.DoEvents);
                    Assert.Equal(20, grid.Rows.Count);
                    Field<Button>(frm, "btnNext").PerformClick();
                    Wait.Until(() => page.Text == "2/2" && query.Enabled, "the form did not finish", 20, Application.DoEvents);
                    Assert.Equal(5, grid.Rows.Count);

                    // prize list: placeholder, then the activity's prizes in reverse: p2, p1
                    Field<ComboBox>(frm, "cboPrize").SelectedIndex = 2;
                    query.PerformClick();
                    Wait.Until(() => page.Text == "1/1" && query.Enabled, "the form did not finish", 20, Application.DoEvents);
                    Assert.Equal(13, grid.Rows.Count);

                    grid.Rows[0].Cells["ColSelected"].Value = true;
                    grid.Rows[1].Cells["ColSelected"].Value = true;
                    var closer = new Timer() { Interval = 100 };
                    closer.Tick += (s, e) =>
                    {
                        var dlg = Application.OpenForms.OfType<FrmCashPrize>().FirstOrDefault();
                        if (dlg != null && Field<Button>(dlg, "btnConfirm").Visible)
                        {
                            closer.Stop();
                            Field<Button>(dlg, "btnConfirm").PerformClick();
                        }
                    };
                    closer.Start();
                    Field<Button>(frm, "btnCash").PerformClick();
                    // redeemed, the form queries page 1 again: 11 unredeemed p1 records left
                    Wait.Until(() => grid.Rows.Count == 11 && query.Enabled, "the form did not finish", 20, Application.DoEvents);
                }
            });
            Assert.Equal(2, MallEnv.Read("winning.json").Count(r => (int)r["cashStatus"] == 1));
        }
    }
}
