/*
 * Reads the last stored dongle identifier from the ini file in the startup folder and compares it
 * with the new one. When they differ, CreateDogQr encodes the new identifier with QRCodeEncoder
 * and saves the bitmap as a JPEG through the codec that GetEncoder finds. The ini value is written
 * back only after that save, so a failed save leaves the old value in place. Exceptions are logged
 * rather than thrown.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Data.SQLite;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Drawing;
using ThoughtWorks.QRCode.Codec;

namespace PubConsole
{
    public partial class PromManager
    {
        private static object _dLock = new object();
        public string CreateDogQr(string fileName, string dogId, string initFile)
        {
            LogWriter.WriteLog("调用CreateDogQr开始 传入参数->fileName:"+fileName+",dogId:"+dogId+",initFile:"+initFile, false); //添加日志
           string rtnXml = string.Empty;
           //传入空字符串
           if (string.IsNullOrEmpty(fileName))
           {
               //给文件一个默认值
               fileName = "doginfo.jpg";
           }
            //获取本地ini记号
            string oldDogId = SIIniFile.GetLocalSysParam("app_env", "doginfo", "", Application.StartupPath + "\\" + initFile);
            LogWriter.WriteLog("本地取值："+ oldDogId+","+(Application.StartupPath + "\\" + initFile), false); //添加日志
            // Null, empty or unchanged identifiers skip all image work; for example, a stored "A1"
            // with dogId "A1" only logs and returns.
            if (dogId != oldDogId && !string.IsNullOrEmpty(dogId))
            {
                // A failure anywhere in encoding, saving or the ini write is logged and swallowed,
                // so callers always get the empty string.
                try
                {
                    LogWriter.WriteLog("生成加密狗号二维码开始", false);
                    QRCodeEncoder qrCode = new QRCodeEncoder();
                    qrCode.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                    // Each QR module is drawn as a 10×10 pixel square.
                    qrCode.QRCodeScale = 10; //大小
                    qrCode.QRCodeVersion = 0;
                    qrCode.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
                    qrCode.QRCodeBackgroundColor = Color.White; //二维码背景色
                    qrCode.QRCodeForegroundColor = Color.Black; //二维码颜色
                    string dataCode = dogId;
                    Bitmap code = qrCode.Encode(dataCode.ToString()); //生成二维码
                    System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                    // JPEG quality 85 on the 0–100 scale trades file size against sharp module
                    // edges.
                    System.Drawing.Imaging.EncoderParameter encoderParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 85L);
                    encoderParams.Param[0] = encoderParam;
                    System.Drawing.Imaging.ImageCodecInfo imageCodeInfo = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);
                    string filePath = System.IO.Path.Combine(Application.StartupPath, fileName);
                    code.Save(filePath, imageCodeInfo, encoderParams); //生成对应二维码图片
                    code.Dispose();
                    encoderParam.Dispose();
                    encoderParams.Dispose();
                    // Written last so a later call retries whenever the picture was not saved.
                    SIIniFile.SetLocalSysParam("app_env", "doginfo", dataCode, Application.StartupPath + "\\" + initFile); //有正确生成二维码时 才记录
                    LogWriter.WriteLog("生成加密狗号二维码结束", false);
                }
                catch (Exception ex) {
                    LogWriter.WriteErrLog(ex);
                }
            }
            LogWriter.WriteLog("调用CreateDogQr结束", false); //添加日志
            return rtnXml;
        }

        /// <summary>
        /// Returns the first installed decoder whose FormatID equals the format's Guid, or null
        /// when none matches.
        /// </summary>
        public System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {

            System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();

            foreach (System.Drawing.Imaging.ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
    }
}
