/*
 * Static shortcuts to the navigation manager's instance; moving by id looks up the screen object,
 * so MoveToScreen hides the rest and pushes the id onto the history.
 */
using UnityEngine;
public static class Navigation
{
    public static void MoveToScreenById(ScreenID targetScreen)
    {
        GuiNavigationManager.Instance.MoveToScreen(GuiNavigationManager.Instance.screens[targetScreen].gameObject);
    }

    public static void HideAllScreens()
    {
        GuiNavigationManager.Instance.HideAllScreens();
    }

    public static BlastsScreen GetScreen(ScreenID targetScreen)
    {
        return GuiNavigationManager.Instance.GetScreen(targetScreen);
    }
}
