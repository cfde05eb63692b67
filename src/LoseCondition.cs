/// <summary>
/// Two ways a game can be lost: CannotMove and Timeout.
/// </summary>
public enum LoseCondition
{
    CannotMove,
    Timeout
}
