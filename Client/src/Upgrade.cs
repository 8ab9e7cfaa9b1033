/// <summary>
/// Upgrade progress: value counts bought levels, which the upgrades menu caps at size.
/// </summary>
public class Upgrade
{
    public int value;
    public int size;
}
