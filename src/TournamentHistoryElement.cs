/*
 * Fills one tournament history row with three things: the tournament name plus the last three
 * characters of its ID, the player's place with an ordinal suffix and medal highlight, and the
 * player's score. Its button opens that tournament's results popup.
 */
using UnityEngine;
using TMPro;
using System.Linq;
using UnityEngine.UI;

public class TournamentHistoryElement : MonoBehaviour
{
    public TextMeshProUGUI tournamentID;
    public TextMeshProUGUI score;
    public TextMeshProUGUI position;

    public Image highlightImage;

    public Color goldHighlightColor;
    public Color silverHighlightColor;
    public Color bronzeHighlightColor;

    public Tournament myTournament { get; set; }

    public void SetGUI(Tournament t)
    {
        myTournament = t;

        tournamentID.text = t.GetTournamentName() + " #" + t.id.Substring(t.id.Length - 3, 3);


        // An ascending sort followed by Reverse puts the highest score first, and the player's
        // index in that list is their place.
        var sortedScoresList = t.scores.OrderBy(o => o.value).ToList();
        sortedScoresList.Reverse();
        int place = sortedScoresList.FindIndex(x => x.key == AccountManager.instance.playerAccount.id);

        // Ladder place suffix
        string suffix = string.Empty;
        if (place == 0)
        {
            suffix = "st";
            highlightImage.color = goldHighlightColor;
            highlightImage.enabled = true;
        }
        else
        if (place == 1)
        {
            suffix = "nd";
            highlightImage.color = silverHighlightColor;
            highlightImage.enabled = true;
        }
        else
        if (place == 2)
        {
            suffix = "rd";
            highlightImage.color = bronzeHighlightColor;
            highlightImage.enabled = true;
        }
        else
        {
            suffix = "th";
            highlightImage.enabled = false;
        }

        // place is zero-based, so index 1 shows "2nd"; fourth place and lower use "th" with no
        // highlight.
        this.position.text = (place + 1).ToString() + suffix;

        this.score.text = sortedScoresList[place].value.ToString();
    }

    public void OnClickViewResults()
    {
        ((TournamentHistoricPopup)Popups.Get(PopupID.TournamentHistoryPopup)).OnClickViewTournamentResults(myTournament);
    }
}
