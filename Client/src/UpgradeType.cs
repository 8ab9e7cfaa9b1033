/// <summary>
/// Three upgrade kinds; Scene builds one upgrade row per value, in this order.
/// </summary>
public enum UpgradeType
{
    Glow,
    Size,
    Speed
}
