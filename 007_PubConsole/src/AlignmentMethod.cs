/*
 * Names three alignment choices: Center (default value 0), Left and Right.
 */
namespace PubConsole
{

    public enum AlignmentMethod
    {
        Center,
        Left,
        Right
    }
}
