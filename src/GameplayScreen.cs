/*
 * Drives the in-game HUD: the score, the best tournament score, the joker count and the joker
 * powerup button. Show resets the labels, moves the top panel on tall screens, and subscribes to
 * gameplay score and powerup-selection events and to account powerup changes. OnDestroy removes
 * those subscriptions, while the rewarded-ad handler follows OnEnable and OnDisable. Clicking the
 * joker either toggles the powerup through GameplayManager or, when activation fails, offers one
 * rewarded video per Show, and the end of that video grants a joker.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameplayScreen : BlastsScreen
{
    public RectTransform topPanel;

    [Header("Jokers")]
    public TextMeshProUGUI jokersLabel;
    public Image jokerButtonImage;

    public Button jokerPowerupButton;

    public Sprite notSelectedJokerButtonImage;
    public Sprite selectedJokerButtonImage;

    public Image jokerIcon;
    public Sprite jokerRegular;
    public Sprite jokerAdsOn;
    public Sprite jokerAdsOff;

    [Header("Settings")]
    public Button settingsButton;

    [Header("Score")]
    public TextMeshProUGUI scoreLabel;
    public TextMeshProUGUI bestScoreLabel;

    /// <summary>
    /// Set once a rewarded video is started from the joker button and cleared by Show, so at most
    /// one ad is offered per Show and the icon switches to the ads-off sprite.
    /// </summary>
    private bool _hasSeenAds = false;

    /// <summary>
    /// Tied to the enable state, so an ad that finishes while the screen is disabled grants nothing
    /// through this screen.
    /// </summary>
    private void OnEnable()
    {
        AdsManager.instance.onJokerAdFinished += OnAdFinished;
    }

    private void OnDisable()
    {
        AdsManager.instance.onJokerAdFinished -= OnAdFinished;
    }

    /// <summary>
    /// The handlers added in Show stay subscribed while the screen is disabled, so they are removed
    /// only when the object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        DeregisterFromGameplayGUIEvents();
        AccountManager.instance.onPowerupsAmountChanged -= RefreshJokersLabel;
    }

    public override void Show()
    {

        base.Show();

        // With no last tournament the best score reads 0; otherwise it is the player's score in
        // that tournament.
        bestScoreLabel.text = AccountManager.instance.playerLastTournament == null ? "0" : AccountManager.instance.playerLastTournament.GetScore(AccountManager.instance.playerAccount.id).ToString();
        scoreLabel.text = "0";
        jokersLabel.text = string.Empty;

        _hasSeenAds = false;

        // The float casts avoid integer division. A 1080x2400 screen gives 2.22 and drops the
        // panel 80 units, while 1080x1920 gives 1.78 and resets the panel to zero.
        if(((float)Screen.height/ (float)Screen.width) > 2.1f)
        {
            topPanel.anchoredPosition = new Vector2
            {
                x = topPanel.anchoredPosition.x,
                y = -80
            };
        }
        else
        {
            topPanel.anchoredPosition = Vector2.zero;
        }

        RegisterToGameplayGUIEvents();
        // Removed before it is added, so each extra Show keeps a single subscription.
        AccountManager.instance.onPowerupsAmountChanged -= RefreshJokersLabel;
        AccountManager.instance.onPowerupsAmountChanged += RefreshJokersLabel;
    }

    private void RegisterToGameplayGUIEvents()
    {
        Debug.Log("RegisterToGameplayGUIEvents");

        // Removing the handlers first keeps repeated calls from stacking them.
        DeregisterFromGameplayGUIEvents();
        GameplayManager.instance.onPowerupSelected += RefreshPowerupButtons;
        GameplayManager.instance.scoreController.onScoreEarned += RefreshScoreGUI;
    }

    private void DeregisterFromGameplayGUIEvents()
    {
        GameplayManager.instance.onPowerupSelected -= RefreshPowerupButtons;
        GameplayManager.instance.scoreController.onScoreEarned -= RefreshScoreGUI;
    }


    private void OnAdFinished()
    {
        AccountManager.instance.AddPowerupAmount(PowerupType.Joker,1);
    }

    private void RefreshScoreGUI()
    {
        scoreLabel.text = GameplayManager.instance.scoreController.score.ToString();
    }

    private void RefreshJokersLabel()
    {
        // Shows, for example, x3 for three jokers, and nothing when none are owned.
        jokersLabel.text = AccountManager.instance.GetPowerupAmount(PowerupType.Joker) > 0 ? "x" + AccountManager.instance.GetPowerupAmount(PowerupType.Joker) : string.Empty;
        SetJokerStateIcon();
    }

    private void RefreshPowerupButtons(PowerupType powerupSelected)
    {
        // The button can be pressed only when no powerup or the joker itself is selected; any
        // other selection greys it to 60 percent.
        jokerPowerupButton.interactable = (powerupSelected == PowerupType.Joker) || (powerupSelected == PowerupType.None);

        jokerButtonImage.color = !jokerPowerupButton.interactable ? new Color(0.6f, 0.6f, 0.6f, 1) : Color.white;
        SetJokerStateIcon();
        RefreshJokersLabel();
    }

    #region Button Callbacks
    public void RefreshScoreLabel(int score)
    {
        scoreLabel.text = score.ToString();
    }

    public void SetInteractableJokerButton(bool interactable)
    {
        jokerPowerupButton.interactable = interactable;
    }

    public void SetInteractableSettingsButton(bool interactable)
    {
        settingsButton.interactable = interactable;
    }

    public void SetJokerStateIcon()
    {
        // Owned jokers show the regular icon; with none, the icon advertises a rewarded video
        // until one has been started during this Show.
        if (AccountManager.instance.GetPowerupAmount(PowerupType.Joker) > 0)
            jokerIcon.sprite = jokerRegular;
        else
        {
            jokerIcon.sprite = !_hasSeenAds ? jokerAdsOn : jokerAdsOff;
        }
    }
    public void OnClickJoker()
    {
        // A false result means no joker could be used, so a rewarded video is offered once and its
        // OnAdFinished grant arrives later.
        bool activated = GameplayManager.instance.ActivateJokerPowerup();

        if (!activated)
        {
            if(!_hasSeenAds)
            {
                AdsManager.instance.PlayRewardedVideo();
                AnalyticsManager.Instance.AnalyticsRewardedVideo("gameplay",1);

                _hasSeenAds = true;
            }
        }
        else
        {
            // After activation, no active powerup means the click unequipped the joker.
            if (PowerupsManager.instance.activePowerupType == PowerupType.None)
            {
                jokerButtonImage.sprite = notSelectedJokerButtonImage;
                AudioManager.Instance.PlaySoundFX(AudioClipId.JokerUnequip);
            }
                
            else
            {
                jokerButtonImage.sprite = selectedJokerButtonImage;
                AudioManager.Instance.PlaySoundFX(AudioClipId.JokereEquip);
            }
        }
    }

    public void OnClickPause()
    {
        AudioManager.Instance.PlayButtonSound();
        Popups.Show(PopupID.PausePopup);
    }

    private void OnPurchaseCompleted(bool b)
    {
        RefreshJokersLabel();
    }
    #endregion
}
