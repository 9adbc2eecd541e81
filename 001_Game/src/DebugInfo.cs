/// <summary>
/// Holds three float scale factors, for max speed, dash and max stamina, each starting at 1.
/// </summary>
public class DebugInfo
{
    public float speedMaxScale = 1;
    public float dashScale = 1;
    public float staminaMaxScale = 1;
}
