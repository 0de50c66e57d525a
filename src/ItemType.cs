/// <summary>
/// Item kinds; after None, members take 1 through 8 in order.
/// </summary>
public enum ItemType
{
    None = 0,
    Ruby,
    Lightening,
    AddBalls,
    Ball,
    Del1Line,
    LaserGem,
    Defense,
    EtcPass,
}
