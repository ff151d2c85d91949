using System.Drawing;

namespace PubConsole.Properties
{
    /// <summary>
    /// 界面图片资源. 原图片不在代码中, 这里给出同名的空白占位图.
    /// </summary>
    internal class Resources
    {
        private static Bitmap Blank()
        {
            return new Bitmap(32, 32);
        }

        internal static Bitmap Draw { get { return Blank(); } }
        internal static Bitmap FromClose2 { get { return Blank(); } }
        internal static Bitmap FromMin2 { get { return Blank(); } }
        internal static Bitmap _1001 { get { return Blank(); } }
        internal static Bitmap _1002 { get { return Blank(); } }
        internal static Bitmap _1003 { get { return Blank(); } }
        internal static Bitmap _1004 { get { return Blank(); } }
        internal static Bitmap _2001 { get { return Blank(); } }
        internal static Bitmap _2002 { get { return Blank(); } }
        internal static Bitmap _2003 { get { return Blank(); } }
        internal static Bitmap _2004 { get { return Blank(); } }
        internal static Bitmap _2005 { get { return Blank(); } }
        internal static Bitmap _3001 { get { return Blank(); } }
        internal static Bitmap _3002 { get { return Blank(); } }
        internal static Bitmap _3003 { get { return Blank(); } }
        internal static Bitmap _3004 { get { return Blank(); } }
        internal static Bitmap _3005 { get { return Blank(); } }
        internal static Bitmap _3006 { get { return Blank(); } }
        internal static Bitmap _3010 { get { return Blank(); } }
        internal static Bitmap _30101 { get { return Blank(); } }
        internal static Bitmap _4001 { get { return Blank(); } }
        internal static Bitmap _4002 { get { return Blank(); } }
        internal static Bitmap _4003 { get { return Blank(); } }
        internal static Bitmap _4004 { get { return Blank(); } }
        internal static Bitmap _4005 { get { return Blank(); } }
        internal static Bitmap _4007 { get { return Blank(); } }
        internal static Bitmap _4010 { get { return Blank(); } }
        internal static Bitmap exten { get { return Blank(); } }
        internal static Bitmap sixunpay { get { return Blank(); } }
    }
}
