using UnityEngine;
using System;

/// <summary>
/// Represents a full screen that occupies a SCREEN
/// </summary>
public abstract class BlastsScreen : MonoBehaviour
{
    /// <summary>
    /// Id of the current screen to navigate between screens
    /// </summary>
    [SerializeField]
    protected ScreenID _id;

    public ScreenID id
    {
        get { return _id; }
    }

    public Action onShow;

    public Action onHide;

    /// <summary>
    /// The object is deactivated before onHide runs, so listeners see it as hidden.
    /// </summary>
    virtual public void Hide()
    {
		this.gameObject.SetActive(false);
        if(onHide != null)
        {
            onHide();
        }
    }

    public virtual void Show()
    {
        // Activated before onShow so listeners can work with an active screen.
        this.gameObject.SetActive(true);
        if(onShow != null)
        {
            onShow();
        }
    }

    public virtual void ResetScreen()
    {

    }

    public virtual void OnReturnToPreviousScreen()
    {
        // Default back behaviour; screens override this to block or redirect escape.
        GuiNavigationManager.Instance.ReturnToPreviousScreen();
    }
}
