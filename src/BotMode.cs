/// <summary>
/// Four bot modes with no explicit values, so they number zero to three.
/// </summary>
public enum BotMode
{
    CoolDown,
    Rotate,
    Dash,
    DashSlow
}
