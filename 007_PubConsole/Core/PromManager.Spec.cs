using System;
using Newtonsoft.Json;

namespace PubConsole
{
    /// <summary>
    /// 特价转换 (CallProm "SpecConvertToNew"): 打开特价转换窗体
    /// </summary>
    public partial class PromManager
    {
        public string SpecConvertToNew(string json)
        {
            PromConvetClass convetInfo = new PromConvetClass();
            ResultClass result = new ResultClass();
            try
            {
                if (json.Length > 0)
                {
                    convetInfo = JsonConvert.DeserializeObject<PromConvetClass>(json);
                }
                if (SISString.Str2Str(convetInfo.grantString) == "")
                {
                    convetInfo.grantString = "1";
                }
                SpContext spc = SpContext.GetMcContext();
                if (spc.SParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else if (!spc.SParam.IsConnectServer)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "必须在联网状态下才可使用该功能！";
                }
                else
                {
                    result.ErrorCode = "1";
                    result.ErrorMessage = "";
                    IntPtr hWnd = GFunc.FindWindow(null, "特价转换");
                    if (hWnd != IntPtr.Zero)
                    {
                        GFunc.ShowWindow(hWnd, GFunc.SW_SHOWNORMAL);
                        GFunc.SetWindowPos(hWnd, 0, 0, 0, 0, 0, GFunc.SWP_NOSIZE | GFunc.SWP_NOMOVE);
                    }
                    else
                    {
                        FrmPromConvert frm = new FrmPromConvert(convetInfo.grantString);
                        frm.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }
    }
}
