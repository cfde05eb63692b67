/*
 * Base for popups identified by a PopupID. Show activates the object, raises OnStartToShow and
 * reports the opening to EventDispatcher. Hide reports the closing and either deactivates the
 * object at once or, when OnStartToHide has listeners, raises it and leaves deactivation to
 * OnTweenOutHasEnded. Only enabled popups listen for the escape key, which each subclass handles
 * in OnEscapeKey.
 */
using UnityEngine;
using System;

public abstract class BlastsPopup : MonoBehaviour
{
    [SerializeField]
    protected PopupID _id;

    public PopupID id
    {
        get { return _id; }
    }

    public Action OnStartToShow;
    public Action OnFinishedToShow;

    public Action OnStartToHide;
    public Action OnFinishedToHide;

    private void OnEnable()
    {
        EventDispatcher.OnEscapeKeyPressedHandler += OnEscapeKey;
    }

    private void OnDisable()
    {
        EventDispatcher.OnEscapeKeyPressedHandler -= OnEscapeKey;
    }

    public virtual void Hide()
    {
        // With a listener here, the object stays active until OnTweenOutHasEnded deactivates it.
        if(OnStartToHide != null)
        {
            TweenOut();
        }
        else
        {
            this.gameObject.SetActive(false);
        }
        EventDispatcher.PopUpWasClosed(this.id);
    }

    public virtual void Show()
    {
        this.gameObject.SetActive(true);
        TweenIn();
        EventDispatcher.PopUpWasOpened(this.id);
    }

    public abstract void OnEscapeKey();

    public virtual void HideMe()
    {
        // Goes through the popup manager, which calls Hide on the popup registered under this id.
        Popups.RequestHide(this);
    }

    public virtual void ResetPopup()
    {
        
    }

    public virtual void OnTweenInHasEnded()
    {
        if (OnFinishedToShow != null)
        {
            OnFinishedToShow();
        }
    }

    public virtual void OnTweenOutHasEnded()
    {
        if (OnFinishedToHide != null)
        {
            OnFinishedToHide();
        }
        this.gameObject.SetActive(false);
    }

    protected void TweenIn()
    {
        if (OnStartToShow != null)
        {
            OnStartToShow();
        }
    }

    protected void TweenOut()
    {
        if (OnStartToHide != null)
        {
            OnStartToHide();
        }
    }
}
