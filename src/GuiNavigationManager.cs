using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Contains logical actions to navigate between screens
/// </summary>

public class GuiNavigationManager : MonoBehaviour
{
    private static GuiNavigationManager _Instance;

    public ScreenID mainScreen;

	/// <summary>
	/// Contains all the screens that HAS to be on the application. Define other variables if you add more than one per scene fx:
	/// or derivate screens if you want to implement navigation between screens i.e:
	/// 
	/// public MainMenuScreen mainMenuScreen;
	/// </summary>
	[Tooltip("Drag here every screen on the application.")]
	[SerializeField]
    private List<BlastsScreen> _screenList;

	// A dictionary that holds a reference to every screen of the navigation section
	private Dictionary<ScreenID, BlastsScreen> _screens;

    // Stack of previous screens, can be deleted and modified at runtime, but has to be  specially populated in the beggining, pushing the first screen
    private Stack<ScreenID> _screenStack;

    // Currently showing screen
    private ScreenID _currentScreen;

    public static GuiNavigationManager Instance
    {
        get
        {
            return _Instance;
        }
    }

    public Dictionary<ScreenID,BlastsScreen> screens
    {
        get
        {
            return _screens;
        }
    }

    public Stack<ScreenID> screenStack
    {
        get
        {
            return _screenStack;
        }

        set
        {
            _screenStack = value;
        }
    }

	public ScreenID currentScreen
	{
		get
		{
			return _currentScreen;
		}
	}

    private void Awake()
    {

    }

    // Use this for initialization
    void OnEnable()
    {
        // Instance and stack are rebuilt on every enable, so disabling and re-enabling loses
        // navigation history.
        _Instance = this;
        _screenStack = new Stack<ScreenID>();
        InitEvents();
        FillDictionaryWithScreens();
    }

    [ContextMenu("IsInstance")]
    public void IsInstance()
    {
        Debug.Log(Instance == this);
    }

    private void OnDisable()
    {
        UnsubscribeEvents();
    }

    void Start()
    {
        if (mainScreen != ScreenID.None)
        {
            // Runs in Start so other objects' OnEnable and Awake, including the popup manager,
            // have run first.
            Navigation.MoveToScreenById(mainScreen);
        }
    }

    /// <summary>
    /// Subscribe or unsubscribe to logical events here
    /// </summary>
    private void InitEvents()
    {
        EventDispatcher.OnEscapeKeyPressedHandler += OnEscapeKeyPressed;
    }

    /// <summary>
    /// Subscribe or unsubscribe to logical events here
    /// </summary>
    private void UnsubscribeEvents()
    {
        EventDispatcher.OnEscapeKeyPressedHandler -= OnEscapeKeyPressed;
    }

    private void FillDictionaryWithScreens()
    {
        _screens = new Dictionary<ScreenID, BlastsScreen>();

        for (int i = 0; i < _screenList.Count; i++)
        {
            if (_screenList[i] != null)
            {
                // Dictionary.Add throws if two screens share an id; null list entries are skipped.
                _screens.Add(_screenList[i].id, _screenList[i]);
            }
        }
    }

	/// <summary>
	/// Hide all the active screens of the current scene
	/// </summary>
    public void HideAllScreens()
    {
        for (int i = 0; i < _screenList.Count; i++)
        {
            // Null entries in the list would throw here, though the dictionary fill skips them.
            if (_screenList[i].gameObject.activeInHierarchy)
            {
                _screenList[i].Hide();
            }
        }
    }

    public void ClearStack()
    {
        _screenStack.Clear();
    }

    public void HideScreen(ScreenID targetScreen)
    {
        _screens[targetScreen].Hide();
    }

    public void ShowScreen(ScreenID targetScreen)
    {
        // Sets the current screen without pushing it, so back navigation ignores screens shown
        // this way.
        _currentScreen = targetScreen;
        _screens[targetScreen].Show();
    }

    public BlastsScreen GetScreen(ScreenID targetScreen)
    {
        return _screens[targetScreen];
    }

    /// <summary>
    /// Hide all the active screens and show the target screen, pushing it onto the stack
    /// </summary>
    public void MoveToScreen(GameObject targetScreen)
    {
        // The object must carry a BlastsScreen whose id was registered, or the lookup throws.
        ScreenID target = targetScreen.GetComponent<BlastsScreen>().id;

        HideAllScreens();

        _screens[target].Show();

        _currentScreen = target;

        // The stack top is always the current screen after a move; back navigation pops it and
        // shows the one below.
        _screenStack.Push(target);
    }

    public void PushScreen(ScreenID screenId)
    {
        _screenStack.Push(screenId);
    }

    private void ReturnToScreen(ScreenID targetScreen)
    {
        HideAllScreens();
        _screens[targetScreen].Show();
        _currentScreen = targetScreen;
    }

    public void OnEscapeKeyPressed()
    {
        // If the current screen is hidden, for example by a popup flow, escape falls back to plain
        // stack navigation.
        if (screens.ContainsKey(_currentScreen) && screens[_currentScreen].gameObject.activeInHierarchy)
        {
            screens[_currentScreen].OnReturnToPreviousScreen();
        }
        else
        {
            Debug.Log("Just returning");
            ReturnToPreviousScreen();
        }
    }

    public void ReturnToPreviousScreen(List<ScreenID> exceptions)
    {
        // Listing a Stack enumerates top first, and rebuilding a Stack from a list pushes in
        // order, so the list is reversed first to keep the top on top.
        List<ScreenID> newStack = new List<ScreenID>(_screenStack);
        foreach (ScreenID exception in exceptions)
        {
            newStack.RemoveAll((obj) => obj == exception);
        }
        newStack.Reverse();
        _screenStack = new Stack<ScreenID>(newStack);
        ReturnToPreviousScreen();
    }

    /// <summary>
    /// Pops the current screen and shows the new top; with one or no entries left, nothing is shown
    /// and the current screen stays.
    /// </summary>
    public void ReturnToPreviousScreen()
    {
        if (_screenStack.Count > 0)
        {
            _screenStack.Pop();
        }

        if (_screenStack.Count > 0)
        {
            ReturnToScreen(_screenStack.Peek());
        }
    }
}
