/*
 * Sets the CanvasScaler's width-or-height match once at startup from the screen's height-to-width
 * ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasSwitch : MonoBehaviour
{
    private CanvasScaler _myCanvasScaler;
    void Start()
    {
        _myCanvasScaler = GetComponent<CanvasScaler>();
        float aspect = (float)Screen.height / Screen.width;

        // A screen 2340 high by 1080 wide gives about 2.17, so width is matched.
        if (aspect > 1.6f)
        {
            _myCanvasScaler.matchWidthOrHeight = 0;
        }
        else
        {
            _myCanvasScaler.matchWidthOrHeight = 1;
        }
    }
}
