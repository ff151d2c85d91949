using System.Linq;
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
                // found by listing: MONO_IOMAP maps the '\\' of a path it is asked to open, not the saved name
                var saved = Directory.GetFiles(Path.GetDirectoryName(Application.StartupPath), "*" + name + ".jpg")
                    .Concat(Directory.GetFiles(Application.StartupPath, name + ".jpg"));
                Assert.NotEmpty(saved);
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
