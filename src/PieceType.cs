/// <summary>
/// Piece kinds: Regular or Multiplier, valued 0 and 1.
/// </summary>
public enum PieceType
{
    Regular,
    Multiplier
}
