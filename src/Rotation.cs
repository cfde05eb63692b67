/// <summary>
/// Quarter turns clockwise from the shape as it is stored.
/// </summary>
public enum Rotation
{
    Rotation_0,
    Rotation_1,
    Rotation_2,
    Rotation_3
}
