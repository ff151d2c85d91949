// Stand-in for Mdll.main of the vendor label-scale SDK Mdll.dll (佰伦斯 LNA scales).
// No scale is on the network here: what the scale at an address receives is appended to
// <MDLL_SCALE_DIR>/<ip>.txt, one line per PLU (tab-separated). MDLL_SCALE_DIR defaults to "scales"
// under the current directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Mdll.DAL;

namespace Mdll
{
    public class main
    {
        private string _ip;

        private static string ScaleFile(string ip)
        {
            string dir = Environment.GetEnvironmentVariable("MDLL_SCALE_DIR");
            if (string.IsNullOrEmpty(dir)) dir = "scales";
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, ip + ".txt");
        }

        public bool SetIP(string ip, ref string msg)
        {
            IPAddress address;
            if (ip == null || ip.Split('.').Length != 4 || !IPAddress.TryParse(ip, out address))
            {
                msg = "invalid IP address: " + ip;
                return false;
            }
            _ip = address.ToString();
            msg = "";
            return true;
        }

        public bool BeginTransferPLU(List<goods> list, ref string msg)
        {
            if (_ip == null)
            {
                msg = "not connected: call SetIP first";
                return false;
            }
            var text = new StringBuilder();
            foreach (goods g in list)
            {
                text.Append(string.Join("\t", g.goodsid, g.item_no, g.goodsname, g.unit, g.deptid, g.price, g.price2, g.price4,
                    g.price_model, g.label_no, g.barcode_type)).Append('\n');
            }
            try
            {
                File.AppendAllText(ScaleFile(_ip), text.ToString());
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
            msg = "";
            return true;
        }

        public void CloseConnect()
        {
            _ip = null;
        }
    }
}
