/*
 * Card states with explicit codes 0 to 5; Normal is 0, the default value.
 */
namespace PubConsole
{
    public enum CardStatus
    {
        Normal = 0
        ,InValid = 1
        ,Loss = 2
        ,ToVoid = 3
        ,BlackList = 4
        ,Other = 5
    }
}
