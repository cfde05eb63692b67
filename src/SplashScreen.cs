/*
 * Runs the startup screen. It starts loading the next scene in the background with activation held
 * back, fetches balance parameters and checks the minimum version. It then loads the stored
 * account or creates a guest one. Server callbacks change a local counter that each coroutine
 * waits on before going on. After login it starts purchasing and activates the scene once loading
 * reaches its held point, while the bar itself moves by timed tweens.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections;

public class SplashScreen : MonoBehaviour
{
    public Image loadingBarImage;
    public TextMeshProUGUI loadingText;
    
    public GameObject noInternetPanel;
    public GameObject noMinVersionPanel;

    public string sceneToLoad;

    private float _loadingProgress = 0;
    private AsyncOperation _sceneLoadingOp;

    /// <summary>
    /// -1 marks the full width as not yet captured; the fullLoadingBarWidth getter captures it on
    /// first use.
    /// </summary>
    private float _fullLoadingBarWidth = -1f;

    public float loadingProgress
    { 
        get
        {
            return _loadingProgress;
        }
        set
        {
            // Clamped to 0..1, and every set redraws the bar and the text; e.g. setting 1.3 stores
            // 1.
            _loadingProgress = Mathf.Clamp(value, 0f, 1f);
            RefreshLoadingGUI();
        }
    }

    private float fullLoadingBarWidth
    {
        get
        {
            if (_fullLoadingBarWidth == -1f)
            {
                SetFullLoadingBarWidth();
            }

            return _fullLoadingBarWidth;
        }
    }

    private void Start()
    {
        SetFullLoadingBarWidth();

        Invoke("StartLoadingFlow", 0.25f);
    }

    private void SetFullLoadingBarWidth()
    {
        // Records the bar's designed width, then collapses it to zero so tweens grow it from
        // empty.
        _fullLoadingBarWidth = loadingBarImage.rectTransform.sizeDelta.x;
        loadingBarImage.rectTransform.sizeDelta = new Vector2(0, loadingBarImage.rectTransform.sizeDelta.y);
    }

    private void RefreshLoadingGUI()
    {
        RefreshLoadingBarGUI();
        RefreshLoadingTextGUI();
    }

    private void RefreshLoadingBarGUI()
    {
        loadingBarImage.rectTransform.DOKill();
        // Kills any running tween first so two size tweens don't compete; e.g. width 600 and
        // progress 0.5 tween to 300 over half a second.
        loadingBarImage.rectTransform.DOSizeDelta(new Vector2(fullLoadingBarWidth * loadingProgress, loadingBarImage.rectTransform.sizeDelta.y), 0.5f);
    }

    private void RefreshLoadingTextGUI()
    {
        loadingText.text = (int)(loadingProgress * 100) + "% completed";
    }


    private void FakeLoadBarTo(float progress, float time)
    {
        float auxProgress = 0;
        loadingBarImage.rectTransform.DOKill();
        loadingBarImage.rectTransform.DOSizeDelta(new Vector2(fullLoadingBarWidth * progress, loadingBarImage.rectTransform.sizeDelta.y), time)
            .OnUpdate(() =>
            {
                // The text follows the bar's current width, not loadingProgress: a bar 240 of 600
                // wide shows "40% completed".
                auxProgress = loadingBarImage.rectTransform.sizeDelta.x / fullLoadingBarWidth;

                loadingText.text = (int)(auxProgress * 100) + "% completed";
            });
    }

    public void StartLoadingFlow()
    {
        loadingProgress = 0;

        _sceneLoadingOp = SceneManager.LoadSceneAsync(sceneToLoad);

        // Unity halts an async load at 0.9 progress while activation is disallowed, so the scene
        // stays hidden until OnLoginFlowFinished allows it.
        _sceneLoadingOp.allowSceneActivation = false;

        StartCoroutine("_StartLoadingFlow");
    }

    private IEnumerator _StartLoadingFlow()
    {
        int pendingServerAnswers = 0;

        FakeLoadBarTo(0.4f, 1f);

        pendingServerAnswers++;
        BalanceParametersAPICalls.GetBalanceParameters(
            (BalanceParameters balanceParameters, int minV, int maxV) =>
            {
                BalanceParameters.parameters = balanceParameters;

                // An outdated build shows the update panel and raises the counter, so it never
                // returns to zero and the flow stays at the wait below.
                if (GlobalManager.instance.currentVersion < minV)
                {
                    pendingServerAnswers++;
                    noMinVersionPanel.SetActive(true);
                }

                pendingServerAnswers--;
            },
            (FailResponseData fResponseData) =>
            {
                // The counter is left at one, so the flow does not pass the wait below.
                Debug.LogError("There is no internet connection and there are not parameters stored");
                noInternetPanel.SetActive(true);
            });

        yield return new WaitUntil(delegate { return pendingServerAnswers == 0; });

        FakeLoadBarTo(0.8f, 0.4f);

        OnLoadingFlowFinished();
    }

    private void OnLoadingFlowFinished()
    {
        StartLoginFlow();
    }
    
    public void StartLoginFlow()
    {
        StartCoroutine("_StartLoginFlow");
    }

    private IEnumerator _StartLoginFlow()
    {
        int pendingServerAnswers = 0;

        // A stored user ID loads that account and its last tournament; otherwise a guest account
        // is created.
        if (Prefs.userId != string.Empty)
        {
            pendingServerAnswers += 1;
            AccountsAPICalls.LoadAccountAndLastTournament(
            (Account user, Tournament lastTournament) =>
            {
                pendingServerAnswers--;
                AccountManager.instance.playerAccount = user;
                AccountManager.instance.playerLastTournament = lastTournament;
            },
            (FailResponseData failResponse) =>
            {
                pendingServerAnswers--;
                noInternetPanel.SetActive(true);
            });

        }
        else
        {
            pendingServerAnswers += 1;

            AccountManager.instance.CreateGuestAccount(
                /*OnSuccess*/
                () => {

                    pendingServerAnswers--;
                },
                /*OnFailure*/
                () => {
                    pendingServerAnswers--;
                    noInternetPanel.SetActive(true);
                });

        }
        
        // A failed login or guest account keeps the game on the no-internet panel.
        do { yield return new WaitForEndOfFrame(); } while (pendingServerAnswers > 0 || noInternetPanel.activeSelf);

        // Purchasing starts only once an account is loaded, since ProcessPurchase writes to
        // AccountManager's player account.
        Purchaser.Instance.InitializePurchasing();

        FakeLoadBarTo(1f, 0.2f);

        StartCoroutine("OnLoginFlowFinished");
    }

    private IEnumerator OnLoginFlowFinished()
    {
        // Waits for the held load to reach 0.9, then pauses half a second so the final bar tween
        // can show before activation.
        while (_sceneLoadingOp.progress < 0.9f)
            yield return null;

        yield return new WaitForSeconds(0.5f);

        _sceneLoadingOp.allowSceneActivation = true;
    }

    public void ButtonQuit()
    {
        Application.Quit();
    }

    public void OnClickUpdate()
    {
        Application.OpenURL(Constants.ANDROID_APP_LINK);
    }
}
