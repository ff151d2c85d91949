/*
 * Two logical joiners, And (default value 0) and Or (1).
 */
namespace PubConsole
{
    public enum LogicalOperator
    {
        And,
        Or
    }
}
