using System.Collections.Generic;
using Jalvino.SQ10.Core;
using Xunit;

public class SQ10CoreTests
{
    public class Member
    {
        public string card_id { get; set; }
        public decimal acc_num { get; set; }
    }

    public class Coded<T>
    {
        public string card_id { get; set; }
    }

    /// <summary>The cipher texts were worked out with openssl enc (aes-128-cbc, des-cbc) from the same key, IV and text.</summary>
    [Fact]
    public void AesAndDesGiveTheKnownCipherTextAndReadItBack()
    {
        string key = "0123456789abcdef";
        Assert.Equal("jUcSMZG65HvWY3Yti9gVHA==", AesSecurity.AESEncrypt("会员 1001", key));
        Assert.Equal("会员 1001", AesSecurity.AESDecrypt("jUcSMZG65HvWY3Yti9gVHA==", key));
        Assert.Equal("4688D51644A912E60BED5242D182B467", DESEncrypt.Encrypt("branch=0001"));
        Assert.Equal("branch=0001", DESEncrypt.Decrypt("4688D51644A912E60BED5242D182B467"));
        Assert.Equal("HLIyotXT6W4=", DESEncrypt.DESCroEncrypt("pos-01", "k1k2k3k4"));
        Assert.Equal("pos-01", DESEncrypt.DESCroDecrypt("HLIyotXT6W4=", "k1k2k3k4"));
    }

    [Fact]
    public void DecryptToTypeReadsTheEncryptedObjectAndRefusesEmptyText()
    {
        var member = DESEncrypt.Decrypt<Member>(DESEncrypt.Encrypt(new Member { card_id = "V01", acc_num = 12.5m }));
        Assert.Equal("V01", member.card_id);
        Assert.Equal(12.5m, member.acc_num);
        Assert.ThrowsAny<System.Exception>(() => DESEncrypt.Decrypt<Member>(DESEncrypt.Encrypt("")));
    }

    [Fact]
    public void ListAndTableConvertBothWays()
    {
        var list = new List<Member> { new Member { card_id = "A", acc_num = 1 }, new Member { card_id = "B", acc_num = 2.5m } };
        var table = list.ToDataTable();
        Assert.Equal(2, table.Rows.Count);

        var back = table.ToList<Member>();
        Assert.Equal(new[] { "A", "B" }, new[] { back[0].card_id, back[1].card_id });
        Assert.Equal(2.5m, back[1].acc_num);

        // two models of one generic definition, sharing a property name
        Assert.Equal("A", table.ToList<Coded<int>>()[0].card_id);
        Assert.Equal("A", table.ToList<Coded<string>>()[0].card_id);
    }

    [Fact]
    public void JsonHelpersConvert()
    {
        var list = JsonKit.DeserializeJsonToList<Member>("[{\"card_id\":\"C9\",\"acc_num\":3}]");
        Assert.Equal("C9", list[0].card_id);
        Assert.Contains("\"card_id\":\"C9\"", JsonKit.SerializeList(list));
        Assert.Equal(3m, JsonKit.Deserialize<Member>("{\"card_id\":\"C9\",\"acc_num\":\"3\"}").acc_num);

        // a JSON array read as a list, from text and from a string column
        Assert.Equal("C9", "[{\"card_id\":\"C9\"}]".ToDeserializeObject<List<Member>>()[0].card_id);
        var table = new System.Data.DataTable();
        table.Columns.Add("members", typeof(string));
        table.Rows.Add("[{\"card_id\":\"C9\"}]");
        Assert.Equal("C9", table.Rows[0].To<List<Member>>("members")[0].card_id);
        Assert.Equal(0, "abc".TryConvertWithCore(typeof(int))); // unparseable text gives the default it asks for
    }

    [Fact]
    public void RowToGivesTheCallersDefaultForAMissingColumnOrDBNull()
    {
        var table = new System.Data.DataTable();
        table.Columns.Add("qty", typeof(int));
        table.Rows.Add(System.DBNull.Value);
        Assert.Equal(7, table.Rows[0].To<int>("qty", 7));
        Assert.Equal(7, table.Rows[0].To<int>("price", 7));
    }
}
