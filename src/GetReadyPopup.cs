/*
 * Shows the pre-game screen: the panel slides up from below the screen, and Play starts a level,
 * first signing up to a tournament when the account has none stored. A rewarded-video event,
 * subscribed only while the popup is enabled, sets a flag and re-runs the Play path. The game then
 * starts with 3 Jokers after an ad, or 0 otherwise. Closing slides the panel down, hides it and
 * then calls onClose.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class GetReadyPopup : BlastsPopup
{
	public RectTransform panel;
	public Action onClose;
	
	/// <summary>
	/// Cleared on each Show, so an ad watched during an earlier opening does not carry over.
	/// </summary>
	private bool _hasSeenAd;

	
	private void OnEnable()
	{
		AdsManager.instance.onJokerAdFinished += OnAdFinished;
	}
	
	private void OnDisable()
	{
		AdsManager.instance.onJokerAdFinished -= OnAdFinished;
	}

	public override void Show()
	{
		_hasSeenAd = false;
		panel.DOKill();
		panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, -Screen.height);
		panel.DOAnchorPosY(0f, 0.5f).SetEase(GuiPopupManager.Instance.showCurve);
		AudioManager.Instance.PlaySoundFX(AudioClipId.PopupOpen);
		base.Show();
	}

	public void OnClickPlay()
	{
		AudioManager.Instance.PlaySoundFX(AudioClipId.ButtonClose);
		AdsManager.instance.ShowBanner();

		if (AccountManager.instance.playerLastTournament != null)
		{
			StartGame();
		}
		else
		{
			TournamentsAPICalls.SignUpToTournament(OnTournamentSignedIn, fail =>
			{
				ErrorPopup popup = (ErrorPopup) Popups.Show(PopupID.ErrorPopup);
				popup.SetMessage("Something went wrong signing to the tournament. Is your connection active?");
			});
		}
	}

	private void StartGame()
	{
		if (_hasSeenAd)
		{
			// The amount is set, not added, so any Jokers left from before are replaced.
			AccountManager.instance.SetPowerupAmount(PowerupType.Joker, 3);
		}
		else
		{
			AccountManager.instance.SetPowerupAmount(PowerupType.Joker, 0);
		}
		
		GameplayManager.instance.Initialize();
		GameplayManager.instance.LoadLevel();
		OnEscapeKey();
	}

	private void OnTournamentSignedIn(Tournament tournament)
	{
		AccountManager.instance.playerLastTournament = tournament;
		// Signing up resets the stored reward state and remembers the tournament id before the
		// game starts.
		Prefs.firstTournamentPlayed = 1;
		Prefs.rewardClaimed = 0;
		Prefs.lastTournamentPlayedId = tournament.id.ToString();
		StartGame();
	}

	public void OnClickAdJokers()
	{
		AudioManager.Instance.PlaySoundFX(AudioClipId.ButtonClose);
		AdsManager.instance.PlayRewardedVideo();
		AnalyticsManager.Instance.AnalyticsRewardedVideo("get ready", 3);
	}
	
	private void OnAdFinished()
	{
		_hasSeenAd = true;
		OnClickPlay();
	}

	public override void OnEscapeKey()
	{
		AudioManager.Instance.PlaySoundFX(AudioClipId.PopupClose);
		panel.DOKill();
		panel.DOAnchorPosY(-Screen.height, 0.5f).SetEase(GuiPopupManager.Instance.hideCurve).OnComplete(HideMe);
	}

	public override void HideMe()
	{
		base.HideMe();
		if (onClose != null)
		{
			onClose();
		}
	}
}
