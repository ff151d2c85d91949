// The updater's resources: its one image, the loading picture beside the "正在升级电子秤..." text (a blank placeholder).
using System.Drawing;

namespace EVMETOR.ElectronicScale.Upgrade.Properties
{
    internal class Resources
    {
        internal static Bitmap control_grid_loading
        {
            get
            {
                return new Bitmap(45, 45);
            }
        }
    }
}
