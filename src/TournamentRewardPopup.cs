/*
 * Popup announcing a finished tournament's final ranking, with confetti on both sides as it slides
 * up. SetGUI ranks the scores the same way as the history popup, with nine top rows and a tenth
 * row for the player or the tenth place, and sets the player's row highlight pulsing. Closing
 * slides it down, hides it and then calls onClose.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TournamentRewardPopup : BlastsPopup
{
    public RectTransform panel;

    public List<TextMeshProUGUI> userIDs;
    public List<TextMeshProUGUI> scores;

    public List<Image> rankHighlights;
    public TextMeshProUGUI tenthUserRank;

    public TextMeshProUGUI tournamentID;

    public ConfettiSpawner LConfetti;
    public ConfettiSpawner RConfetti;

    public System.Action onClose;

    public override void Show()
    {
        // Stops any running slide, so a pending close does not hide the popup while it opens.
        panel.DOKill();
        panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, -Screen.height);
        panel.DOAnchorPosY(0f, 0.5f).SetEase(GuiPopupManager.Instance.showCurve);

        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupOpen);

        LConfetti.SpawnConfetti();
        RConfetti.SpawnConfetti();
        base.Show();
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
            onClose();
    }

    void ResetHighlights()
    {
        foreach (var highlight in rankHighlights)
        {
            highlight.enabled = false;
        }
    }

    #region Tournament results
    public void SetGUI(Tournament tournament)
    {
        ResetHighlights();

        tournamentID.text = tournament.GetTournamentName() + " #" + tournament.id.Substring(tournament.id.Length-3,3);
        // Highest scores first, reordered in place on the passed tournament.
        tournament.scores.Sort((x, y) => x.value.CompareTo(y.value));
        tournament.scores.Reverse();
        bool existsInTop = false;

        // At most nine rows are filled here; for twelve scores, count is 9 and the tenth row is
        // filled below.
        int count = Mathf.Min(9, tournament.scores.Count);
        for (int i = 0; i < count; i++)
        {
            userIDs[i].text = tournament.scores[i].userName;
            scores[i].text = tournament.scores[i].value.ToString();
            if (tournament.scores[i].key == AccountManager.instance.playerAccount.id)
            {
                existsInTop = true;
                rankHighlights[i].enabled = true;
                // Killing the earlier tween and restoring full alpha keeps repeated SetGUI calls
                // from stacking pulses; the fade then runs to zero and back without end.
                rankHighlights[i].DOKill();
                rankHighlights[i].color = new Color(rankHighlights[i].color.r, rankHighlights[i].color.g, rankHighlights[i].color.b,
                    1);
                rankHighlights[i].DOFade(0f, 0.5f).SetLoops(-1, LoopType.Yoyo);
            }

            // Only the direct parents are shown here; the tenth row's great-grandparent is
            // switched on below when that row is used.
            userIDs[i].transform.parent.gameObject.SetActive(true);
        }

        // Rows past the filled count are hidden; filled rows are shown again, as in the history
        // popup.
        for (int i = count; i < 10; i++)
        {
            if (i == 9)
            {
                userIDs[i].transform.parent.parent.parent.gameObject.SetActive(false);
            }
            else
                userIDs[i].transform.parent.gameObject.SetActive(false);
        }

        if (!existsInTop)
        {
            // Zero-based index, so one is added for the shown place; a player missing from the list
            // gives a null Find below.
            tenthUserRank.text = (tournament.scores.FindIndex(x => x.key == AccountManager.instance.playerAccount.id) + 1).ToString();
            // When the player is outside the top nine, row 9 gets their name and score with a
            // highlight, ranked by their place in the sorted list.
            userIDs[count].text = AccountManager.instance.playerAccount.username;
            scores[count].text = tournament.scores.Find(x => x.key == AccountManager.instance.playerAccount.id).value.ToString();
            rankHighlights[count].enabled = true;
            userIDs[count].transform.parent.parent.parent.gameObject.SetActive(true);
        }
        else if (count == 9 && tournament.scores.Count > 9)
        {
            // When the player is in the top nine and there are more than nine scores, row 9 shows
            // the tenth place without a highlight.
            tenthUserRank.text = (count + 1).ToString();
            userIDs[count].text = tournament.scores[count].userName;
            scores[count].text = tournament.scores[count].value.ToString();
            userIDs[count].transform.parent.parent.parent.gameObject.SetActive(true);
        }

    }
    #endregion
}
