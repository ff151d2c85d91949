using System;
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
            // in the program folder itself, with or without MONO_IOMAP (a name of its own: 006's test writes doginfo.jpg there)
            string jpg = Path.Combine(Application.StartupPath, name + ".jpg");
            try
            {
                Assert.Equal("", new PromManager().CreateDogQr(name + ".jpg", "D0001", name + ".ini"));
                Assert.True(File.Exists(jpg));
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
