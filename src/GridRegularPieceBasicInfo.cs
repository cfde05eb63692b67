/// <summary>
/// Serializable record of one regular piece: its color and its grid cell.
/// </summary>
[System.Serializable]
public class GridRegularPieceBasicInfo
{
    public PieceColor color;
    public int gridRow;
    public int gridColumn;
}
