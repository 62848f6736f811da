/// <summary>
/// Four social media destinations, valued 0 to 3 in declared order.
/// </summary>
public enum ESocialMediaLink
{
    Discord,
    Steam,
    Twitter,
    YouTube,
}
