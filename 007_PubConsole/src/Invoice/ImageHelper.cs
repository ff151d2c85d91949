/*
 * Converts between images and text: Base64 to an Image, a string to a QR-code Bitmap, a Bitmap to
 * Base64 JPEG text, and a Bitmap to a dated file under a QRBtm folder. BitmBase64 and SaveBitm
 * take ownership of the bitmap they are given and dispose it, so a QR code from Create_QrCode can
 * be passed to only one of them. Decoding failures are logged and become null, while the other
 * methods rethrow a plain Exception carrying only the original message.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Data.SqlTypes;
using ThoughtWorks.QRCode.Codec;

namespace PubConsole.Invoice
{
    public class ImageHelper
    {
        /// <summary>
        /// 将Base64字符串转为Image
        /// </summary>
        /// <param name="base64String"></param>
        /// <returns></returns>
        public static System.Drawing.Image ConvertBase64ToImage(string base64String)
        {
            MemoryStream memory = null;

            try
            {
                //将base64位图解码为byte数组。  
                byte[] bytes = Convert.FromBase64String(base64String);
                using (memory = new MemoryStream(bytes, 0, bytes.Length))
                {
                    memory.Write(bytes, 0, bytes.Length);
                    using (System.Drawing.Image image = System.Drawing.Image.FromStream(memory, true))
                        return new Bitmap(image);
                }
            }
            catch (Exception ex)
            {
                // Null or malformed Base64 and unreadable image data all end up here, so callers
                // get null instead of an exception and must check for it.
                LogWriter.WriteErrLog(ex);
                return null;
            }
            finally
            {
                if (memory != null)
                    memory.Dispose();

            }

        }


        /// <summary>
        /// 生成QRCode
        /// </summary>
        /// <param name="codeNumber">二维码值</param>
        /// <param name="size">QRCode图片大小12</param>
        /// <returns></returns>
        public static Bitmap Create_QrCode(string codeNumber,int size)
        {
            Bitmap bp = null;

            try
            {
                ThoughtWorks.QRCode.Codec.QRCodeEncoder encoder = new ThoughtWorks.QRCode.Codec.QRCodeEncoder();
                encoder.QRCodeEncodeMode = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ENCODE_MODE.BYTE;
                encoder.QRCodeScale = size;
                // Version 0 lets the encoder pick the smallest symbol that holds the data, so
                // longer text gives a larger image at the same scale.
                encoder.QRCodeVersion = 0;
                // Level M lets a reader recover roughly 15% of damaged codewords.
                encoder.QRCodeErrorCorrect = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ERROR_CORRECTION.M;
                bp = encoder.Encode(codeNumber);
                return bp;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception with only the message, so they cannot catch it
                // by the original exception type.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 将Bitmap图片转为Base64字符
        /// </summary>
        /// <returns></returns>
        public static string BitmBase64(Bitmap bitmap)
        {
            string returnValue = "";

            MemoryStream memory = null;

            try
            {

                // A null bitmap skips encoding and returns the empty string.
                if (bitmap != null)
                {
                    // The using block disposes the caller's bitmap, so the bitmap cannot be used
                    // after this call.
                    using (bitmap)
                    {
                        // The resulting text is always JPEG data, whatever format the bitmap came
                        // from.
                        using (memory = new MemoryStream())
                        {
                            //from bitmap to Memory stream   
                            bitmap.Save(memory, ImageFormat.Jpeg);
                            //new byte array
                            byte[] byteAry = new byte[memory.Length];
                            //pointer from start
                            memory.Position = 0;
                            //read the stream to byte array
                            memory.Read(byteAry, 0, (int)memory.Length);
                            // from byte array to a base64 string with Convert Class
                            returnValue = Convert.ToBase64String(byteAry);
                        }

                    }
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {

                if (bitmap != null)
                {
                    bitmap.Dispose();
                    // Setting the parameter to null clears only this method's copy; the caller's
                    // variable still points at the disposed bitmap.
                    bitmap = null;
                }

                if (memory != null)
                    memory.Dispose();
            }
        }

  
        /// <summary>
        /// 保存二维码
        /// </summary>
        /// <param name="bitmap">QRCode图片</param>
        /// <returns></returns>
        protected bool SaveBitm(string path, Bitmap bitmap)
        {
            // As a protected instance method, this is reachable only from code in a class derived
            // from ImageHelper.
            try
            {
                if (bitmap != null)
                {
                    if (string.IsNullOrWhiteSpace(path))
                        path = AppDomain.CurrentDomain.BaseDirectory;
                    // QRBtm is added as a subfolder, so both "C:\out\" and "C:\out" become
                    // "C:\out\QRBtm".
                    path = Path.Combine(path, "QRBtm");
                    //若文件夹不存在则新建文件夹   
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);

                    using (bitmap)
                    {
                        // The file name holds only the day (QR, then yyyyMMdd, then .bmp), so
                        // saves on the same day target the same file, and the content is JPEG
                        // despite the extension.
                        bitmap.Save(path + @"\QR" + DateTime.Now.ToString("yyyyMMdd") + ".bmp", ImageFormat.Jpeg);
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
            }
        }

    }
}
