using System;
using System.Collections.Generic;
using JALVINO.NorraNix;
using JALVINO.NorraNix.Models;
using Newtonsoft.Json;
using Xunit;

public class NorraNixTests
{
    // 2025-01-15 is a Wednesday.
    static readonly DateTime Wednesday = new DateTime(2025, 1, 15, 10, 0, 0);

    static void Rules()
    {
        GAccParam.InitFlag = true;
        GAccParam.ls_pos_record_vip = "1";
        GAccParam.ls_consume_type = "1";
        GAccParam.ls_tj = "1";
        GAccParam.ls_cs = "1";
        GAccParam.ls_acc_flag = "0";
        GAccParam.ls_lessrate_flag = "0";
        GAccParam.payway_integral = "0";
        GAccParam.pos_use_bank_card = "0";
        GAccParam.pos_use_sav_noacc = "1";
        GAccParam.pos_use_shp_noacc = "0";
        GAccParam.ls_pos_acc_int = "0";
        GAccParam.pos_vip_auto_int = "0";
        GAccParam.ls_max_mult = "0";
        GAccParam.ls_multi_birthday = "";
        GAccParam.pos_vip_birthmonth = "0";
        GAccParam.pos_vip_birthmonth_v = "";
        GAccParam.pos_vip_multiple = "";
        GAccParam.pos_vip_multi_month = "";
        GAccParam.pos_vip_weekn_double = "";
        GAccParam.pos_vip_multi_week = "";
        GAccParam.pos_vip_date_range = "0";
        GAccParam.vipday_mode = "0";
        GAccParam.vipday_value = "";
        GAccParam.vipday_acc = 0;
        GAccParam.ls_vip_price = "1";
        GAccParam.ls_vip_spce_price = "1";
        GAccParam.ln_scale = 0;
        GAccParam.li_clslen = 2;
        GAccParam.listVipSet = new List<t_rm_vip_set> { new t_rm_vip_set { vip_amt = 10, vip_item_cls = "01" } };
        GAccParam.listPriceFlow = new List<t_pc_price_flow>();
    }

    static t_rm_saleflow Line(string clsno, decimal qty, decimal price, DateTime date)
    {
        return new t_rm_saleflow { branch_no = "000101", item_no = "I" + clsno, item_clsno = clsno, sale_qnty = qty, sale_price = price, source_price = price, item_sale_price = price, oper_date = date };
    }

    static t_rm_payflow Pay(string payWay, decimal amount, char sellWay = 'A')
    {
        return new t_rm_payflow { branch_no = "000101", pay_way = payWay, pay_amount = amount, sale_amount = amount, sell_way = sellWay };
    }

    static VipAccResult Compute(List<t_rm_saleflow> sale, List<t_rm_payflow> pay, string cardId = "V001", string accFlag = "0")
    {
        var vip = new t_rm_vip_info { card_id = cardId, acc_flag = accFlag, birthday = new DateTime(1990, 6, 1) };
        string json = new VipAcc().ComputerAcc(JsonConvert.SerializeObject(sale), JsonConvert.SerializeObject(pay), JsonConvert.SerializeObject(vip));
        return JsonConvert.DeserializeObject<VipAccResult>(json);
    }

    [Fact]
    public void ReceiptEarnsPointsByClassRate()
    {
        Rules();
        // 2 x 25 in class 0101 (rate of 01: 10 per point); class 02 has no rate and no store rate, so it earns nothing.
        var r = Compute(new List<t_rm_saleflow> { Line("0101", 2, 25, Wednesday), Line("0201", 1, 30, Wednesday) },
                        new List<t_rm_payflow> { Pay("RMB", 80) });
        Assert.True(r.AccFlag);
        Assert.Equal(50m, r.ln_vip_amount);
        Assert.Equal(5m, r.ln_vip_acc_amount);
    }

    [Theory]
    [InlineData(15, 15)]   // Wednesday: x3
    [InlineData(16, 5)]    // Thursday: x1
    public void WeekdayMultiplier(int day, int points)
    {
        Rules();
        GAccParam.pos_vip_weekn_double = "1/星期三";
        GAccParam.pos_vip_multi_week = "3";
        var r = Compute(new List<t_rm_saleflow> { Line("0101", 2, 25, new DateTime(2025, 1, day)) }, new List<t_rm_payflow> { Pay("RMB", 50) });
        Assert.Equal(points, r.ln_vip_acc_amount);
    }

    [Fact]
    public void BirthdayMonthMultiplierAppliesOnOtherDaysOfTheMonth()
    {
        Rules();
        GAccParam.pos_vip_birthmonth = "1";
        GAccParam.pos_vip_birthmonth_v = "3";
        // Birthday is 1 June; the receipt is on 15 June.
        var r = Compute(new List<t_rm_saleflow> { Line("0101", 2, 25, new DateTime(2025, 6, 15)) }, new List<t_rm_payflow> { Pay("RMB", 50) });
        Assert.Equal(15m, r.ln_vip_acc_amount);
    }

    [Fact]
    public void MemberDayMultiplierStillAppliesAfterAReceiptOnAnotherDay()
    {
        Rules();
        GAccParam.vipday_acc = 3;
        Assert.Equal(5m, Compute(new List<t_rm_saleflow> { Line("0101", 2, 25, Wednesday) }, new List<t_rm_payflow> { Pay("RMB", 50) }).ln_vip_acc_amount);
        GAccParam.vipday_mode = "2";
        GAccParam.vipday_value = "00010203040506";   // every day of the week is a member day
        var r = Compute(new List<t_rm_saleflow> { Line("0101", 2, 25, Wednesday) }, new List<t_rm_payflow> { Pay("RMB", 50) });
        Assert.Equal(15m, r.ln_vip_acc_amount);
    }

    [Theory]
    [InlineData("1", "1", false)]  // member who doesn't collect points, recording on: refused
    [InlineData("1", "0", true)]   // recording off: calculated, no points
    public void MemberWhoCollectsNoPointsEarnsNone(string accFlag, string record, bool accFlagResult)
    {
        Rules();
        GAccParam.ls_pos_record_vip = record;
        var r = Compute(new List<t_rm_saleflow> { Line("0101", 2, 25, Wednesday) }, new List<t_rm_payflow> { Pay("RMB", 50) }, accFlag: accFlag);
        Assert.Equal(accFlagResult, r.AccFlag);
        Assert.Equal(0m, r.ln_vip_acc_amount);
    }

    [Fact]
    public void ExcludedItemsEarnNothing()
    {
        Rules();
        GAccParam.ls_acc_flag = "1";   // only items flagged for points
        GAccParam.ls_tj = "0";         // no points on special prices
        var flagged = Line("0101", 1, 20, Wednesday); flagged.vip_acc_flag = "1";
        var unflagged = Line("0101", 1, 30, Wednesday); unflagged.vip_acc_flag = "0";
        var special = Line("0101", 1, 40, Wednesday); special.vip_acc_flag = "1"; special.spec_flag = "ps";
        var r = Compute(new List<t_rm_saleflow> { flagged, unflagged, special }, new List<t_rm_payflow> { Pay("RMB", 90) });
        Assert.Equal(20m, r.ln_vip_amount);
        Assert.Equal(2m, r.ln_vip_acc_amount);
    }

    [Fact]
    public void LinesBelowTheProfitRateFloorEarnNothing()
    {
        Rules();
        GAccParam.ls_lessrate_flag = "1/20";   // no points below 20 % margin
        var thin = Line("0101", 1, 10, Wednesday); thin.item_price = 9;     // 10 %
        var fat = Line("0101", 1, 10, Wednesday); fat.item_price = 5;       // 50 %
        var fat2 = Line("0101", 1, 20, Wednesday); fat2.item_price = 10;    // 50 %
        var r = Compute(new List<t_rm_saleflow> { thin, fat, fat2 }, new List<t_rm_payflow> { Pay("RMB", 40) });
        Assert.Equal(30m, r.ln_vip_amount);
        Assert.Equal(3m, r.ln_vip_acc_amount);
    }

    [Theory]
    [InlineData("1")]   // by amount
    [InlineData("0")]   // by item
    public void MemberPriceLineAfterOneOnAPriceSheetStillEarns(string consumeType)
    {
        Rules();
        GAccParam.ls_consume_type = consumeType;
        GAccParam.ls_vip_spce_price = "0";   // member-price lines on a price sheet earn nothing
        var onSheet = Line("0101", 1, 20, Wednesday); onSheet.spec_flag = "pv"; onSheet.spec_sheet_no = "PV01"; onSheet.vip_acc_num = 1;
        var plain = Line("0101", 1, 30, Wednesday); plain.spec_flag = "pv"; plain.vip_acc_num = 1;
        var r = Compute(new List<t_rm_saleflow> { onSheet, plain }, new List<t_rm_payflow> { Pay("RMB", 50) });
        Assert.Equal(30m, r.ln_vip_amount);
    }

    [Fact]
    public void ReturnPerItemInATimeSlotWithPartPointPaymentTakesTheSlotMultiplier()
    {
        Rules();
        GAccParam.ls_consume_type = "0";   // by item
        GAccParam.payway_integral = "1";
        GAccParam.listPriceFlow.Add(new t_pc_price_flow { item_no = "ALL", branchlist = "0001", num1 = 3 });
        var back = Line("0101", 1, 50, Wednesday); back.sell_way = 'B'; back.vip_acc_num = 10;
        var cash = Pay("RMB", 30); cash.sale_amount = 50; cash.is_integral = "1";
        var card = Pay("CRD", 20); card.sale_amount = 50;
        // 1 x 10 points, slot x3, 30 of 50 paid with point-earning money.
        Assert.Equal(-18m, Compute(new List<t_rm_saleflow> { back }, new List<t_rm_payflow> { cash, card }).ln_vip_acc_amount);
    }

    public static IEnumerable<object[]> Refused()
    {
        yield return new object[] { "not initialised", false, new List<t_rm_payflow> { Pay("RMB", 50) }, "V001" };
        yield return new object[] { "no card", true, new List<t_rm_payflow> { Pay("RMB", 50) }, "" };
        yield return new object[] { "all gift", true, new List<t_rm_payflow> { Pay("GIF", 50) }, "V001" };
        yield return new object[] { "stored-value card paid", true, new List<t_rm_payflow> { Pay("RMB", 30), Pay("SAV", 20) }, "V001" };
    }

    [Theory]
    [MemberData(nameof(Refused))]
    public void ReceiptsThatEarnNothing(string why, bool init, List<t_rm_payflow> pay, string cardId)
    {
        Rules();
        GAccParam.InitFlag = init;
        var r = Compute(new List<t_rm_saleflow> { Line("0101", 2, 25, Wednesday) }, pay, cardId);
        Assert.False(r.AccFlag, why);
        Assert.Equal(0m, r.ln_vip_acc_amount);
    }
}
