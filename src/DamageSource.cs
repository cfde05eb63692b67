/// <summary>
/// Tells what dealt damage: a blast or a drill.
/// </summary>
public enum DamageSource
{
    Blast,
    Drill
}
