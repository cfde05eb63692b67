/// <summary>
/// Shapes a group of pieces can take, from Single to BigL5.
/// </summary>
public enum PieceGroupShape
{
    Single,
    Line2,
    Line3,
    Line4,
    Line5,
    Square2,
    Square3,
    L3,
    L4,
    J4,
    T4,
    S4,
    Z4,
    BigL5
}
