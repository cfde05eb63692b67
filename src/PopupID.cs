/// <summary>
/// Identifies each popup by its own enum value, declared in alphabetical order.
/// </summary>
public enum PopupID
{
    ErrorPopup,
    GameFinishedPopup,
    GetReadyPopup,
    HowToPlayPopup,
    JokerPopup,
    LoseGamePopup,
    PausePopup,
    RateUsPopup,
    SelectNamePopup,
    StorePopup,
    TournamentHistoryPopup,
    TournamentRewardPopup
}
