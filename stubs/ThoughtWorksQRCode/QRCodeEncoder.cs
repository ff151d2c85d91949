// Stand-in for the ThoughtWorks.QRCode library (QRCodeEncoder), which the registry doesn't serve.
// It keeps the encoder's settings as the callers set them and hands the encoding and drawing to QRCoder.
using System.Drawing;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE
        {
            BYTE
        }

        public enum ERROR_CORRECTION
        {
            L, M, Q, H
        }

        public ENCODE_MODE QRCodeEncodeMode { get; set; } = ENCODE_MODE.BYTE;

        /// <summary>Pixels per module.</summary>
        public int QRCodeScale { get; set; } = 4;

        /// <summary>1 to 40; 0 picks the smallest version the text fits in.</summary>
        public int QRCodeVersion { get; set; } = 7;

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;

        public Color QRCodeBackgroundColor { get; set; } = Color.White;

        public Color QRCodeForegroundColor { get; set; } = Color.Black;

        public Bitmap Encode(string content)
        {
            var level = (QRCodeGenerator.ECCLevel)System.Enum.Parse(typeof(QRCodeGenerator.ECCLevel), QRCodeErrorCorrect.ToString());
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, level, true, false, QRCodeGenerator.EciMode.Default, QRCodeVersion <= 0 ? -1 : QRCodeVersion))
            using (var code = new QRCoder.QRCode(data))
            {
                return code.GetGraphic(QRCodeScale, QRCodeForegroundColor, QRCodeBackgroundColor, true);
            }
        }
    }
}

namespace ThoughtWorks.QRCode.Codec.Util
{
    /// <summary>The callers import this namespace but call nothing in it.</summary>
    public static class QRCodeUtility
    {
    }
}

namespace ThoughtWorks.QRCode.Codec.Data
{
    /// <summary>The callers import this namespace but call nothing in it.</summary>
    public interface QRCodeImage
    {
    }
}
