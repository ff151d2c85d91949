/*
 * Parameterless delegate returning nothing; the type is QuryDataDelegate despite the file name.
 */
namespace PubConsole
{

    public delegate void QuryDataDelegate();
}
