using UnityEngine;

/// <summary>
/// Curves of the popups' show and hide animations, loaded by GuiPopupManager from
/// Resources/ScriptableObjects/NavigationAnimationCurves.
/// </summary>
public class NavigationAnimationCurves : ScriptableObject
{
    public AnimationCurve showPopupAnimcurve;
    public AnimationCurve hidePopupAnimcurve;
}
