using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Contains all the popups that HAS to be on the application. Define other variables if you add more than one per scene fx:
    /// or derivate all the popups if you want to implement navigation between popups i.e:
    /// 
    /// public RuleSetPopup ruleSetPopup;
/// </summary>
public class GuiPopupManager : MonoBehaviour
{
    private static GuiPopupManager _Instance;

    [Tooltip("Drag here every popup on the application.")]
    [SerializeField]
    private List<BlastsPopup> _popupList;

    // A dictionary that holds a reference to every popup of the navigation section
    private Dictionary<PopupID, BlastsPopup> _popups;

    public static GuiPopupManager Instance
    {
        get
        {
            return _Instance;
        }
    }

    /// <summary>
    /// Stay null when the curves asset is not found at the Resources path.
    /// </summary>
    public AnimationCurve showCurve { get; set; }

    public AnimationCurve hideCurve { get; set; }

    public bool areThereAnyActivePopUps
    {
        get
        {
            // Null entries in the popup list would throw here.
            foreach (BlastsPopup popUp in _popupList)
            {
                if (popUp.gameObject.activeInHierarchy)
                {
                    return true;
                }
            }

            return false;
        }
    }

    // Use this for initialization
    void Awake()
    {
        // Loaded from Resources at this fixed path; a missing or wrong-type asset leaves both
        // curves unset.
        Object animCurves = Resources.Load("ScriptableObjects/NavigationAnimationCurves");
        if (animCurves is NavigationAnimationCurves)
        {
            showCurve = (animCurves as NavigationAnimationCurves).showPopupAnimcurve;
            hideCurve = (animCurves as NavigationAnimationCurves).hidePopupAnimcurve;
        }
    }

    // Use this for initialization
    void OnEnable()
    {
        // Instance is reassigned on each enable, so the most recently enabled manager wins.
        _Instance = this;
        FillDictionaryWithPopups();
        InitEvents();
    }

    private void OnDisable()
    {
        UnsubscribeEvents();
    }

    /// <summary>
    /// Subscribe or unsubscribe to logical events here
    /// </summary>
    private void InitEvents()
    {

    }

    /// <summary>
    /// Subscribe or unsubscribe to logical events here
    /// </summary>
    private void UnsubscribeEvents()
    {

    }

    private void FillDictionaryWithPopups()
    {
        _popups = new Dictionary<PopupID, BlastsPopup>();

        for (int i = 0; i < _popupList.Count; i++)
        {
            if (_popupList[i] != null)
            {
                // Dictionary.Add throws on duplicate popup ids; null entries are skipped.
                _popups.Add(_popupList[i].id, _popupList[i]);
            }
        }
    }

    /// <summary>
    /// Hide all the active popups of the current scene
    /// </summary>
    public void HideAllPopups()
    {
        for (int i = 0; i < _popupList.Count; i++)
        {
            if (_popupList[i].gameObject.activeInHierarchy)
            {
                _popupList[i].Hide();
            }
        }
    }

    public BlastsPopup MoveToPopUp(GameObject targetPopUp)
    {
        PopupID target = targetPopUp.GetComponent<BlastsPopup>().id;

        // Hiding the others first means only the target is left showing; Hide on the target itself
        // would also hide it before Show.
        HideAllPopups();

        _popups[target].Show();
        return _popups[target];
    }

    public BlastsPopup ShowPopup(PopupID targetPopup)
    {
        _popups[targetPopup].Show();
        return _popups[targetPopup];
    }

    public BlastsPopup GetPopup(PopupID targetPopup)
    {
        return _popups[targetPopup];
    }

    public void HidePopup(PopupID targetPopup)
    {
        _popups[targetPopup].Hide();
    }
}
