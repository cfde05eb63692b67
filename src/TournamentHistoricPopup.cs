/*
 * Popup with two panels: a list of past tournaments built from a prefab, and a ranked results
 * table for one of them. SetGUI fills the medal counts and rebuilds the list before Show, which
 * slides the panel up and always opens on the list. OnClickViewTournamentResults swaps to the
 * table, and OnClickBackToHistoric swaps back. Closing slides the panel down, hides it and then
 * calls onClose.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TournamentHistoricPopup : BlastsPopup
{
    public RectTransform panel;

    public RectTransform layout;

    public TextMeshProUGUI goldMedals;

    public TextMeshProUGUI silverMedals;

    public TextMeshProUGUI bronzeMedals;

    public GameObject tournamentPrefab;

    public GameObject historicPanel;

    public GameObject resultsPanel;

    public Action onClose;

    [Space, Header("Tournament results")]
    public List<TextMeshProUGUI> userIDs;

    public List<TextMeshProUGUI> scores;

    public List<Image> rankHighlights;

    public TextMeshProUGUI tenthUserRank;

    public TextMeshProUGUI tournamentID;

    public override void Show()
    {
        // Killing the tween first stops any running close slide, so its HideMe callback does not
        // fire, before the panel is placed one screen height below and raised.
        panel.DOKill();
        panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, -Screen.height);
        panel.DOAnchorPosY(0, 0.5f).SetEase(GuiPopupManager.Instance.showCurve);

        historicPanel.SetActive(true);
        resultsPanel.SetActive(false);

        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupOpen);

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

        // Called after the base hide, and only when a listener is set.
        if (onClose != null)
            onClose();
    }

    public void OnClickBackToHistoric()
    {
        historicPanel.SetActive(true);
        resultsPanel.SetActive(false);
    }

    public void OnClickViewTournamentResults(Tournament tour)
    {
        SetTournamentResultsGUI(tour);

        historicPanel.SetActive(false);
        resultsPanel.SetActive(true);
    }

    void ResetHighlights()
    {
        foreach (var highlight in rankHighlights)
        {
            highlight.enabled = false;
        }
    }

    void SetTournamentResultsGUI(Tournament tournament)
    {
        ResetHighlights();

        // The shown name ends with the last three characters of the id, for example #123.
        string tournamentNumber = tournament.GetTournamentName() + " #" + tournament.id.Substring(tournament.id.Length-3,3);
        tournamentID.text = "Tournament " + tournamentNumber + " results";
        // Sorting ascending and then reversing leaves the scores highest first, reordered in place
        // on the tournament: 40, 90, 70 becomes 90, 70, 40.
        tournament.scores.Sort((x,y)=> x.value.CompareTo(y.value));
        tournament.scores.Reverse();
        bool existsInTop = false;
        // Rows 0 to 8 take the first nine places; row 9 is kept for the player's place or the
        // tenth place.
        int count = Mathf.Min(9, tournament.scores.Count);
        for (int i = 0; i < count; i++)
        {
            userIDs[i].text = tournament.scores[i].userName;
            scores[i].text = tournament.scores[i].value.ToString();
            if (tournament.scores[i].key == AccountManager.instance.playerAccount.id)
            {
                existsInTop = true;
                rankHighlights[i].enabled = true;
            }

            // The tenth row is toggled through its great-grandparent, and the other rows through
            // their parent.
            if (i == 9)
                userIDs[i].transform.parent.parent.parent.gameObject.SetActive(true);
            else
                userIDs[i].transform.parent.gameObject.SetActive(true);
        }

        // Rows past the filled places are hidden, so a tournament with four scores shows four
        // rows.
        for (int i = count; i < 10; i++)
        {
            if (i == 9)
            {
                userIDs[i].transform.parent.parent.parent.gameObject.SetActive(false);
            }
            else
                userIDs[i].transform.parent.gameObject.SetActive(false);
        }

        // The player's row, or the tenth place, goes into the tenth row, which is shown once filled.
        if (!existsInTop)
        {
            // FindIndex is zero-based, so one is added for the shown place; if the player is absent
            // Find returns null.
            tenthUserRank.text = (tournament.scores.FindIndex(x => x.key == AccountManager.instance.playerAccount.id) + 1).ToString();
            // Example: twelve scores with the player in eleventh place give count 9, rank 11, and
            // the player's name, score and highlight in row 9.
            userIDs[count].text = AccountManager.instance.playerAccount.username;
            scores[count].text = tournament.scores.Find(x => x.key == AccountManager.instance.playerAccount.id).value.ToString();
            rankHighlights[count].enabled = true;
            userIDs[count].transform.parent.parent.parent.gameObject.SetActive(true);
        }
        else if (count == 9 && tournament.scores.Count> 9)
        {
            // When the player is already in the top nine and there are more than nine scores, row
            // 9 shows the tenth place, ranked 10, without a highlight.
            tenthUserRank.text = (count + 1).ToString();
            userIDs[count].text = tournament.scores[count].userName;
            scores[count].text = tournament.scores[count].value.ToString();
            userIDs[count].transform.parent.parent.parent.gameObject.SetActive(true);
        }

    }

    public void SetGUI(List<Tournament> tournaments)
    {
        goldMedals.text = "x"+AccountManager.instance.playerAccount.goldMedals.ToString();
        silverMedals.text = "x"+ AccountManager.instance.playerAccount.silverMedals.ToString();
        bronzeMedals.text = "x"+ AccountManager.instance.playerAccount.bronzeMedals.ToString();

        // Destroy takes effect at the end of the frame, so the old entries remain beside the new
        // ones until then.
        ResetLayout();
        foreach (var tour in tournaments)
        {
            GameObject historyElement = Instantiate(tournamentPrefab, layout);
            historyElement.GetComponent<TournamentHistoryElement>().SetGUI(tour);
        }
    }

    private void ResetLayout()
    {
        foreach (Transform child in layout)
        {
            Destroy(child.gameObject);
        }
    }

}
