/*
 * Public code kinds; GiftClass is the only member, with value 0.
 */
namespace PubConsole
{

    public enum PubCodeType
    {
        GiftClass
    }
}
