/*
 * Four search targets, each prefixed Comb, numbered 0 to 3.
 */
namespace PubConsole
{
    public enum ComSearchFlag
    {
        CombColor = 0,
        CombItem = 1,
        CombSize = 2,
        CombGift = 3
    }
}
