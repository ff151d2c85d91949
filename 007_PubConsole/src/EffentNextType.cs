namespace PubConsole
{
    /// <summary>
    /// Five follow-on choices, with None as the default value 0.
    /// </summary>
    public enum EffentNextType
    {
        None,
        WhenHaveContine,
        WhenNoHaveContine,
        ExcuteEffectRows,
        SolicitationEvent
    }
}
