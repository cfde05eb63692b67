/*
 * Static relay for escape-key and popup open and close events. Callers fire them through the
 * methods here, which invoke every delegate subscribed to the matching static field and do nothing
 * when no delegate is subscribed.
 */
using UnityEngine;

public static class EventDispatcher
{
	public delegate void OnKeyPressedDelegate ();

	public static OnKeyPressedDelegate OnEscapeKeyPressedHandler;

	public static void EscapeKeyPressed()
	{
		if (OnEscapeKeyPressedHandler != null)
		{
			OnEscapeKeyPressedHandler();
		}
	}

	public delegate void OnPopUpInteractionDelegate (PopupID id);

	public static OnPopUpInteractionDelegate OnPopUpOpenedHandler;
	public static OnPopUpInteractionDelegate OnPopUpClosedHandler;

	public static void PopUpWasOpened(PopupID id)
	{
		if (OnPopUpOpenedHandler != null)
		{
			OnPopUpOpenedHandler(id);
		}
	}

	public static void PopUpWasClosed(PopupID id)
	{
		if (OnPopUpClosedHandler != null)
		{
			OnPopUpClosedHandler(id);
		}
	}
}
