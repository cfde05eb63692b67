/// <summary>
/// None and Max bound the real colours, so a random colour is drawn from 1 to Max - 1.
/// </summary>
public enum PieceColor
{
    None,
    Blue,
    CamouflageGreen,
    LightBlue,
    LightOrange,
    Pink,
    Purple,
    Yellow,
    Max
}
