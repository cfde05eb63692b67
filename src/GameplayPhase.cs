/// <summary>
/// Gameplay phases as plain enum values, numbered 0 to 9 in declared order.
/// </summary>
public enum GameplayPhase
{
    Initialization,
    LoadLevel,
    CheckSpawnPieces,
    WaitingPlayerToMove,
    ResolvingPlayerBlasts,
    CheckIfWin,
    CheckIfLose,
    LastLoopPhase,
    GameWon,
    GameLost
}
