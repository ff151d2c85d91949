/*
 * Column editor control kinds, numbered explicitly from 0 to 5.
 */
namespace PubConsole
{
    public enum ColumnControl
    {
        TextBox = 0,
        CombBox = 1,
        
        Button = 2,
        ButtonEx = 3,
        CheckBox = 4,
        Calendar = 5
    }
}
