/// <summary>
/// Enumerates armor kinds; None comes first, so it is the default value.
/// </summary>
public enum ArmorType
{
    None,
    RoadCone,
    Bucket,
    FootballHelmet,
    MiningHelmet,
    ScreenDoor
}
