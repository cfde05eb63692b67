/*
 * Keeps one global manager that caps the frame rate, activates the Play Games platform, forwards
 * the Escape key as an event and sets camera zoom from the screen's shape.
 */
using UnityEngine;

public class GlobalManager : MonoBehaviour
{
    public static GlobalManager instance;

    #region Settings

    // Used for development
    public bool isTesting;

    // User for version control
    public int minVersion;

    public int currentVersion;
    #endregion

    const string PuzzleStartedKey = "PuzzleStarted_PlayerPref";

    private void Awake()
    {
        // The first instance claims the static slot, and any later copy destroys its whole
        // GameObject.
        if (instance == null)
        {
            instance = this;

            Application.targetFrameRate = 30;

            GooglePlayGames.PlayGamesPlatform.Activate();
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            EventDispatcher.EscapeKeyPressed();
        }
    }

    public void SetCameraSize()
    {
        // Taller screens get a larger view; e.g. 2340/1080 ≈ 2.17 is above 2.1, so the size is 12.
        if ((float)Screen.height / Screen.width > 2.1f)
        {
            Camera.main.orthographicSize = 12f;
        }
        else
        {
            Camera.main.orthographicSize = 11f;
        }
    }
}
