/*
 * Five interface flags, with Prom as the default value 0.
 */
namespace PubConsole
{

    public enum InterfaceFlag
    {
        Prom,
        GIft,
        Reco,
        Pic,
        Invoice
    }
}
