/// <summary>
/// Two values giving a blast's direction: horizontal or vertical.
/// </summary>
public enum BlastOrientation
{
    Horizontal,
    Vertical
}
