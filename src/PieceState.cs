/// <summary>
/// Placed is the default, so pieces created straight on the grid start placed; spawned shapes set
/// InSpawner themselves.
/// </summary>
public enum PieceState
{
    Placed,
    InSpawner,
    Picked
}
