/*
 * Parameter data types with explicit codes; 2 is skipped, so Decimal is 3.
 */
using System;

namespace PubConsole
{
    public enum ParamDataType
    {
        String = 0
        ,Integer = 1
        ,Decimal = 3
        ,DateTime = 4
        ,DBNull=5
    }
}
