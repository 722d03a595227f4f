/// <summary>
/// Three destruct modes with default values zero, one and two.
/// </summary>
public enum CustomDestructMode
{
    MODE_FALL,
    MODE_EXPLODE,
    MODE_DIRECTIONAL
}
