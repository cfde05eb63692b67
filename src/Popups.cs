/*
 * Static front end to GuiPopupManager.Instance, so popups can be shown, hidden and fetched by
 * PopupID from anywhere once the manager's OnEnable has set the instance. An id missing from the
 * manager's dictionary makes these calls throw.
 */
using UnityEngine;

public static class Popups
{
    public static BlastsPopup Show(PopupID targetPopup)
    {
        return GuiPopupManager.Instance.ShowPopup(targetPopup);
    }

    public static bool areThereAnyActivePopUps
    {
        get
        {
            return GuiPopupManager.Instance.areThereAnyActivePopUps;
        }
    }

    public static void RequestHide(BlastsPopup popup)
    {
        GuiPopupManager.Instance.HidePopup(popup.id);
    }

    public static void Hide(PopupID targetPopup)
    {
        GuiPopupManager.Instance.HidePopup(targetPopup);
    }

    public static void HideAll()
    {
        GuiPopupManager.Instance.HideAllPopups();
    }

    public static BlastsPopup Get(PopupID targetPopup)
    {
        return GuiPopupManager.Instance.GetPopup(targetPopup);
    }

    public static BlastsPopup MoveToPopUp(PopupID targetPopUp)
    {
        // Hides every active popup before showing the target.
        return GuiPopupManager.Instance.MoveToPopUp(Get(targetPopUp).gameObject);
    }
}
