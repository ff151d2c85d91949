/*
 * Ten comparison operators, from Equal (0) in order to NotEqual (9).
 */
namespace PubConsole
{

    public enum ComparOperators
    {
        Equal,
        Greater,
        Less,
        GreaterAndEqual,
        LessAndEqual,
        Like,
        In,
        NotIn,
        Is,
        NotEqual
    }
}
