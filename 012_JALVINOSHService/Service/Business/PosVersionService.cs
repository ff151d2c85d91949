/*
 * Tells which version of a POS file this branch already holds: the version recorded for it in
 * PosVer/ver.json, which PreUpgrader writes after downloading POS update files. A file never
 * downloaded has no version (empty text), so any offered version is newer.
 */
using System;
using System.IO;
using System.Linq;
using EVMETOR.SH.Trans.Contracts.DTO;
using JALVINO.SH.Service.Infrastructure;
using Newtonsoft.Json;

namespace JALVINO.SH.Service.Business
{
    public class PosVersionService : ServiceBase
    {
        public string GetCurrentPosVersion(string fileName)
        {
            var verFile = Path.Combine(HttpDownloader.PosVerDir, "ver.json");
            if (!File.Exists(verFile)) return string.Empty;
            try
            {
                var current = JsonConvert.DeserializeObject<VersionDescription>(File.ReadAllText(verFile));
                var item = current == null || current.Files == null ? null
                    : current.Files.FirstOrDefault(f => string.Equals(f.Name, fileName, StringComparison.CurrentCultureIgnoreCase));
                return item == null ? string.Empty : item.Ver;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return string.Empty;
            }
        }
    }
}
