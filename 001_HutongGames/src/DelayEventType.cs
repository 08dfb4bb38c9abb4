/// <summary>
/// Lists four delay event kinds by argument: none, float, int or string.
/// </summary>
public enum DelayEventType
{
    NoArgument,
    Float,
    Int,
    String
}
