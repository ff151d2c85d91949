/*
 * Creates a JPEG QR code of a dongle ID next to the executable and records that ID in an INI file,
 * and separately starts a background cleanup of stock-count backup tables. CreateDogQr compares
 * the incoming ID with the one last stored in the INI file. It rebuilds the image only when that
 * ID changed or the image is missing or too small, then stores the new ID. DeleteCheckBakData uses
 * a dated row in t_sys_system so the cleanup runs at most once per calendar day across every
 * machine sharing the database.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using JalviNo.QrLogin.Client;
using ThoughtWorks.QRCode.Codec;
using ThoughtWorks.QRCode.Codec.Util;

namespace ProLibrary
{
    public partial class MainLib
    {
        /// <summary>
        /// Any exception is logged and swallowed, so callers see no failure.
        /// </summary>
        public string CreateDogQr(string fileName, string dogId, string initFile)
        {
            string result = string.Empty;
            try
            {
                LogWriter.WriteLog("调用CreateDogQr开始 传入参数->fileName:" + fileName + ",dogId:" + dogId + ",initFile:" + initFile);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "doginfo.jpg";
                }
                // The ID written by the last successful generation; the INI path is the startup
                // folder plus initFile.
                string localSysParam = SIIniFile.GetLocalSysParam("app_env", "doginfo", "", Application.StartupPath + "\\" + initFile);
                LogWriter.WriteLog("本地取值：" + localSysParam + "," + Application.StartupPath + "\\" + initFile);
                string imagePath = Path.Combine(Application.StartupPath, fileName);
                if (System.IO.File.Exists(imagePath))
                {
                    FileInfo fileInfo = new FileInfo(imagePath);
                    // Files under 5120 bytes are removed so they get rebuilt, e.g. a 3000-byte
                    // image is deleted and regenerated, while a 6000-byte one is kept.
                    if (fileInfo.Length < 5120L)
                    {
                        System.IO.File.Delete(imagePath);
                    }
                }
                // Rebuild when a non-empty dogId differs from the stored one or no image exists.
                // With stored "A" and dogId "B" it rebuilds; with an empty dogId and an existing
                // file it does nothing.
                if ((dogId != localSysParam && !string.IsNullOrEmpty(dogId)) || !System.IO.File.Exists(imagePath))
                {
                    LogWriter.WriteLog("生成加密狗号二维码开始");
                    QRCodeEncoder qrcodeEncoder = new QRCodeEncoder();
                    qrcodeEncoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                    qrcodeEncoder.QRCodeScale = 10;
                    qrcodeEncoder.QRCodeVersion = 0;
                    qrcodeEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
                    qrcodeEncoder.QRCodeBackgroundColor = Color.White;
                    qrcodeEncoder.QRCodeForegroundColor = Color.FromArgb(60, 47, 138);
                    using (Bitmap bitmap = qrcodeEncoder.Encode(dogId.ToString()))
                    using (EncoderParameters encoderParameters = new EncoderParameters(1))
                    using (EncoderParameter encoderParameter = new EncoderParameter(Encoder.Quality, 85L))
                    {
                    encoderParameters.Param[0] = encoderParameter;
                    ImageCodecInfo encoder = this.GetEncoder(ImageFormat.Jpeg);
                    // Saved as JPEG at quality 85 through the codec found by GetEncoder.
                    bitmap.Save(imagePath, encoder, encoderParameters);
                    }
                    // Stored only after the save succeeds, so a failed save leaves the old ID and
                    // the next call retries.
                    SIIniFile.SetLocalSysParam("app_env", "doginfo", dogId, Application.StartupPath + "\\" + initFile);
                    LogWriter.WriteLog("生成加密狗号二维码结束");
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
            }
            LogWriter.WriteLog("调用CreateDogQr结束");
            return result;
        }

        /// <summary>
        /// Returns the first codec whose FormatID matches the format's Guid, or null when none
        /// matches.
        /// </summary>
        public ImageCodecInfo GetEncoder(ImageFormat format)
        {
            foreach (ImageCodecInfo imageCodecInfo in ImageCodecInfo.GetImageDecoders())
            {
                if (imageCodecInfo.FormatID == format.Guid)
                {
                    return imageCodecInfo;
                }
            }
            return null;
        }

        public void DeleteCheckBakData(string servername, string database, string logid, string logpass)
        {
            // Runs on a thread-pool task, so the method returns at once and its errors are only
            // logged inside the task.
            Task.Factory.StartNew(delegate ()
            {
                try
                {
                    LogWriter.WriteLog("删除2个月前的近2个月内盘点数据 开始 ");
                    dbHelper dbHelper = new dbHelper();
                    dbHelper.connectstring = dbHelper.GetConnectString(servername, database, logid, logpass);
                    string cmdText = " select sys_var_value from t_sys_system where sys_var_id='delete_checkbak_work'";
                    string lastRunDate = SISString.TryStr(dbHelper.GetSingle(cmdText, new System.Data.SqlClient.SqlParameter[0]), "");
                    // The marker holds the last run date as yyyy-MM-dd, so any later call on the
                    // same day stops here.
                    if (lastRunDate == DateTime.Now.ToString("yyyy-MM-dd"))
                    {
                        LogWriter.WriteLog("已有其他电脑在执行删除或今天已执行过删除操作，本次删除任务结束 ");
                    }
                    else
                    {
                        // The marker is written before the deletes, so other machines skip today's
                        // run even while this one is still deleting.
                        cmdText = string.Format("delete from t_sys_system where sys_var_id='delete_checkbak_work';\r\n                                insert into t_sys_system (sys_var_id,sys_var_name,sys_var_value)\r\n\t\t                           values('delete_checkbak_work','delete_checkbak_work','{0}')", DateTime.Now.ToString("yyyy-MM-dd"));
                        dbHelper.ExecuteSql(cmdText);
                        // Only approved sheets from 120 to 60 days ago qualify. Run on day D, this
                        // covers D-120 up to but excluding D-60.
                        cmdText = "delete from t_im_check_bak where sheet_no in(select sheet_no from t_im_check_init \r\n\t\t                             where oper_date >=DATEADD(dd,-120,GETDATE()) and oper_date <DATEADD(dd,-60,GETDATE()) and approve_flag='1');\r\n\t\t                    delete from t_im_check_bak2 where sheet_no in(select sheet_no from t_im_check_init \r\n\t\t                             where oper_date >=DATEADD(dd,-120,GETDATE()) and oper_date < DATEADD(dd,-60,GETDATE()) and approve_flag='1')";
                        dbHelper.ExecuteSql(cmdText);
                        LogWriter.WriteLog("删除2个月前的近2个月内盘点数据 结束 ");
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrLog(ex);
                }
            });
        }
    }
}
