using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PubConsole;
using Xunit;

namespace PubConsoleTests
{
    /// <summary>PromManager.CreateDogQr: the dongle id is drawn as a QR image in the startup folder and kept as doginfo in the ini file.</summary>
    public class PromDogQrTests
    {
        [Fact]
        public void CreateDogQr_SavesTheImageAndStoresDogInfo()
        {
            string name = "dogqr" + Guid.NewGuid().ToString("N");
            string ini = Path.Combine(Application.StartupPath, name + ".ini");
            // The code joins with '\\': Mono's Bitmap.Save keeps that as a literal name, the kernel32 stand-in maps it to '/'.
            string jpg = Application.StartupPath + "\\" + name + ".jpg";
            try
            {
                Assert.Equal("", new PromManager().CreateDogQr(name + ".jpg", "D0001", name + ".ini"));
                if (!File.Exists(jpg))
                    jpg = Path.Combine(Application.StartupPath, name + ".jpg");
                using (Image img = Image.FromFile(jpg))
                    Assert.True(img.Width > 0);
                Assert.Contains("doginfo=D0001", File.ReadAllText(ini));
            }
            finally
            {
                File.Delete(jpg);
                File.Delete(ini);
            }
        }
    }
}
