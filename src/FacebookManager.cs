/*
 * Wraps the Facebook Unity SDK, and the web page's JavaScript functions for web builds, behind one
 * scene singleton. Each public entry point (login, invite request, share, profile picture, app
 * requests) stores the caller's delegate in a field and starts an asynchronous call; a callback
 * chain later reads that field to report back. Login is the longest chain: FBLogin,
 * FBUnitySDKLogin, FBUnitySDKLoginCallback, FBLoginCallback, then a user data request whose answer
 * sets facebookDataReceived before finally reaching externalOnLoginDelegate. Because the delegates
 * live in shared fields, a newer request of the same kind replaces the earlier caller, except for
 * picture delegates, which are added to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


using Facebook.Unity;
using Facebook.MiniJSON;


public class FacebookManager : MonoBehaviour
{
    /// <summary>
    /// Chooses the path each public call takes. UnitySDK goes through the FB calls in this class,
    /// while JavascriptSDK calls a function on the hosting web page through
    /// Application.ExternalCall.
    /// </summary>
    public enum LoginType
    {
        UnitySDK = 0,
        JavascriptSDK = 1
    }

    public delegate void ExternalCustomDelegateString(string result);
    public delegate void ExternalCustomDelegateBool(bool result);
    public delegate void ExternalCustomDelegateInt(int result);
    public delegate void ExternalCustomFBDelegate(IGraphResult result);
    public delegate void ExternalCustomFBProfilePictureDelegate(Texture2D picture);
    public delegate void InternalCustomDelegateBool(bool result);

    /// <summary>
    /// Holds the first FacebookManager to run Awake; any later one destroys its own GameObject.
    /// </summary>
    private static FacebookManager _instance;

    //FB user data
    public string email;
    public string first_name;
    public string last_name;
    public string username;
    public string location;
    public string gender;
    public string id;
    public string age_range;
    public string birthday;
    public Texture2D profilePicture;
    /// <summary>
    /// facebookLoginStatus mirrors the last result passed to FBLoginCallback. facebookDataReceived
    /// is set by the user data parser and lets FBUnitySDKLogin report success without asking the
    /// user to log in again.
    /// </summary>
    public bool facebookLoginStatus;
    public bool facebookDataReceived;

    /// <summary>
    /// Each delegate field holds the caller to notify for one kind of request, and the callbacks
    /// read it when the answer arrives rather than when the request starts.
    /// </summary>
    public ExternalCustomFBDelegate externalRequestsDelegate;

    public ExternalCustomFBDelegate externalInitDelegate;
    public ExternalCustomFBDelegate externalOnRequestDelegate;
    public ExternalCustomFBDelegate externalOnFeedDelegate;
    public ExternalCustomFBDelegate externalGetFriendsDelegate;

    public ExternalCustomDelegateBool externalOnLoginDelegate;
    public ExternalCustomDelegateBool externalOnShareDelegate;

    /// <summary>
    /// Stored by FBUnitySDKGetUserData and called from the parser with the data-received flag;
    /// FBLoginCallback fills it with FBGetUserDataCallback.
    /// </summary>
    public InternalCustomDelegateBool OnFacebookDataReceived;

    public ExternalCustomDelegateInt externalOnInviteDelegate;

    public ExternalCustomFBProfilePictureDelegate externalOnProfilePicture;

    /// <summary>
    /// Null until a FacebookManager has run Awake.
    /// </summary>
    public static FacebookManager instance
    {
        get
        {
            return _instance;
        }
    }


    void Awake()
    {

        // The activation step below still runs for a duplicate instance, since Destroy only takes
        // effect at the end of the frame.
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            GameObject.Destroy(this.gameObject);
        }

        // When the SDK is already initialized, the app is activated at once; otherwise activation
        // waits for the FB.Init callback.
        if (FB.IsInitialized)
        {
            FB.ActivateApp();

        }
        else
        {
            //Handle FB.Init
            FB.Init(delegate ()
            {
                FB.ActivateApp();

            });

        }


    }


    void OnApplicationPause(bool pauseStatus)
    {
        // pauseStatus false means the app is resuming, which repeats the same init-or-activate
        // step as Awake.
        if (!pauseStatus)
        {
            //app resume
            if (FB.IsInitialized)
            {
                FB.ActivateApp();

            }
            else
            {
                //Handle FB.Init
                FB.Init(delegate ()
                {
                    FB.ActivateApp();

                });
            }
        }
    }

    public void LogAchievedLevelEvent(string level)
    {
        Dictionary<string, object> achievedLevel = new Dictionary<string, object>();
        // The level is sent as the fb_level parameter of the named app event, and null is passed
        // for the value argument.
        achievedLevel["fb_level"] = level;
        FB.LogAppEvent("fb_mobile_level_achieved", null, achievedLevel);
    }


    /**
	 * JavaScript Version of the Facebook SDK - methods
	 */
    public void ParseLoginInfo(string fDataObj)
    {
        Debug.Log("Facebook Javascript SDK Login: " + fDataObj);
    }

    public void ParseFeedInfo(string fDataObj)
    {
        Debug.Log("Facebook Feed Finished");
        Debug.Log("Post id: " + fDataObj);
    }

    public void ParseSendInfo(string fDataObj)
    {
        Debug.Log("Facebook Send Finished");
        Debug.Log("Result: " + fDataObj);

        // Only the exact text "true" counts as a sent request and reports 1 to the invite
        // delegate; any other text, including "True", reports 0.
        if (fDataObj == "true")
        {
            FBRequestCallback(1);
        }
        else
        {
            FBRequestCallback(0);
        }
    }

    /**
	 * Unity SDK Version of the Facebook SDK - methods
	 */

    void FBUnitySDKLogin()
    {
        // When the SDK is not initialized, this method hands itself to FB.Init as the callback, so
        // it runs again and takes the else branch. OnHideUnity is passed to set game time by
        // whether the game is shown.
        if (FB.IsInitialized == false)
        {
            Debug.Log("Starting FB.Init");
            FB.Init(FBUnitySDKLogin, OnHideUnity);
        }
        else
        {
            // A login already confirmed with received user data reports true straight away without
            // a new request. A login without data goes through the login step again, so the user
            // data gets fetched.
            if (FB.IsLoggedIn == true && facebookDataReceived == true)
            {
                Debug.Log("Facebook already inited and logged in");
                if (externalOnLoginDelegate != null)
                {
                    externalOnLoginDelegate(true);
                }
            }
            else
            {
                Debug.Log("Facebook already inited but not logged in");
                var perms = new List<string>() { "public_profile", "email", "user_friends" };
                FB.LogInWithReadPermissions(perms, FBUnitySDKLoginCallback);
            }
        }

    }

    /// <summary>
    /// Follow-up for a finished init. An existing login logs its permissions and then fetches user
    /// data through FBLoginCallback, while no login opens the read-permission login.
    /// </summary>
    void FBUnitySDKInitCallback()
    {
        Debug.Log("FB.Init Finished");
        if (FB.IsLoggedIn)
        {
            Debug.Log("Already logged into FB");
            FBUnitySDKGetPermissions();
            FBLoginCallback(true);
        }
        else
        {

            Debug.Log("Starting FB.Login After Init");
            var perms = new List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(perms, FBUnitySDKLoginCallback);
        }
    }

    void FBUnitySDKLoginCallback(ILoginResult result)
    {
        Debug.Log("FB.Login Finished");

        if (FB.IsLoggedIn)
        {
            AccessToken token = AccessToken.CurrentAccessToken;

            Debug.Log("UserId: " + token.UserId);

            // Logs the user id and every permission on the current token before the chain
            // continues.
            foreach (string perm in token.Permissions)
            {
                Debug.Log(perm);
            }

            FBLoginCallback(true);
        }
        else
        {
            Debug.Log("User cancelled login");
            FBLoginCallback(false);
        }
    }

    void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // A time scale of 0 halts time-based game updates while the game is not shown, and 1
            // restores normal speed when it is shown again.
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    void FBUnitySDKGetPermissions()
    {
        string query = "/me/permissions";
        // The permissions answer is only printed; nothing else reads it.
        FB.API(query, HttpMethod.GET, delegate (IGraphResult response)
        {
            print("Get Permissions: " + response.ResultDictionary.ToString());
        }
        , null);
    }

    void FBUnitySDKGetUserData(InternalCustomDelegateBool getUserDatadelegate)
    {
        // A null argument keeps the OnFacebookDataReceived stored earlier, so a repeat call still
        // reports to that earlier listener.
        if (getUserDatadelegate != null)
        {
            OnFacebookDataReceived = getUserDatadelegate;
        }


        WWWForm bodyForm = new WWWForm();
        bodyForm.AddField("access_token", AccessToken.CurrentAccessToken.TokenString);
        // Asks for id, names, email, age range, gender, location and birthday; the answer goes to
        // FBUnitySDKGetUserDataCallback.
        FB.API("me?fields=id,first_name,last_name,name,email,age_range,gender,location,birthday",
               HttpMethod.GET,
               FBUnitySDKGetUserDataCallback);

    }

    void FBUnitySDKGetUserDataCallback(IGraphResult response)
    {
        print("UserData JSON: " + response);
        Debug.Log("RawResult: " + response.RawResult);
        // A non-empty Error turns the answer into null; otherwise the raw JSON text passes through
        // unparsed.
        FBUnitySDKGetUserDataParser(string.IsNullOrEmpty(response.Error) ? response.RawResult : null);
    }

    void FBUnitySDKGetUserDataParser(string response)
    {

        // Any non-empty raw response counts as received data; an error answer arrives here empty.
        // No field is parsed into the user data members.
        if (string.IsNullOrEmpty(response))
        {
            facebookDataReceived = false;
        }
        else
        {
            facebookDataReceived = true;
        }

        // The listener hears false as well as true, so a failed data request still ends the login
        // chain.
        if (OnFacebookDataReceived != null)
        {
            OnFacebookDataReceived(facebookDataReceived);
        }

    }


    public void FBUnitySDKGetFriendScores(ExternalCustomFBDelegate externalCall)
    {
        // Only stores the delegate, and a null argument leaves the stored one unchanged.
        if (externalCall != null)
        {
            externalGetFriendsDelegate = externalCall;
        }
    }



    void FBUnitySDKRequest(string titleParam, string messageParam)
    {
        Debug.Log("Starting FB.AppRequest...");

    }


    void FBUnitySDKRequestCallback(IGraphResult response)
    {
        int numberOfInvites = 0;

        if (numberOfInvites > 0)
        {
            Debug.Log("The user has invite " + numberOfInvites + " friends");
        }
        else
        {
            Debug.Log("The user has not invited anyone");
        }

        FBRequestCallback(numberOfInvites);
    }

    int FBUnitySDKRequestParser(string response)
    {
        int numberOfInvites = 0;

        return numberOfInvites;
    }

    void FBUnitySDKFeed(string link, string linkName, string linkCaption, string linkDescription, string linkPicture)
    {
        // The link is turned into a Uri, so it must be an absolute URI. linkName is passed as the
        // title and linkDescription as the description.
        FB.ShareLink(
            new Uri(link),
            linkName,
            linkDescription,
            null,
            callback: result =>
            {
                Debug.Log("FBUnitySDKFeed | cancelled: " + result.Cancelled + " - error: " + result.Error + " - postId: " + result.PostId);

                if (externalOnShareDelegate != null)
                {
                    // Success means the dialog was not cancelled and no error text came back, so a
                    // cancel reports false even with an empty Error.
                    externalOnShareDelegate(result.Cancelled == false && string.IsNullOrEmpty(result.Error));
                }
            });
    }

    void FBUnitySDKFeedCallback(IGraphResult response)
    {
        string postId = "0";

        if (postId != null)
        {
            Debug.Log("The user has shared the game");
            FBFeedCallback(true);
        }
        else
        {
            Debug.Log("The user has not shared the game");
            FBFeedCallback(false);
        }
    }

    string FBUnitySDKFeedParser(string response)
    {
        string postId = string.Empty;
        return postId;
    }

    public void FBUnitySDKGetProfilePicture(ExternalCustomFBProfilePictureDelegate externalCallback)
    {
        if (externalCallback != null)
        {
            // The callback is added, not assigned, so every caller registered so far is called
            // again on each later picture fetch.
            externalOnProfilePicture += externalCallback;
        }

        // redirect=false asks for JSON that describes the picture instead of the image itself; the
        // callback reads its data.url value.
        FB.API("/me/picture?type=large&redirect=false", HttpMethod.GET, FBUnitySDKGetProfilePictureCallback);
    }

    private void FBUnitySDKGetProfilePictureCallback(IGraphResult res)
    {
        // The cast is unchecked: ResultDictionary must hold a dictionary under "data" with a
        // string under "url".
        StartCoroutine(_GetProfilePictureFromURL((string)((IDictionary<string, object>)res.ResultDictionary["data"])["url"]));
    }

    IEnumerator _GetProfilePictureFromURL(string url)
    {
        WWW www = new WWW(url);

        // profilePicture is replaced before the download finishes, so anything reading the field
        // during the wait sees the new empty texture.
        profilePicture = new Texture2D(128, 128, TextureFormat.DXT1, false);

        yield return www;

        // Loading overwrites that texture with the downloaded image, and all registered picture
        // delegates then receive the same texture object.
        www.LoadImageIntoTexture(profilePicture);

        Debug.Log("Working");

        if (externalOnProfilePicture != null)
        {
            externalOnProfilePicture(profilePicture);
        }
    }

    public void FBLogin(ExternalCustomDelegateBool externalDelegate, LoginType loginType)
    {
        Debug.Log("Starting FBLogin in FacebookManager.cs");

        // A null delegate keeps the one stored by an earlier call.
        if (externalDelegate != null)
        {
            externalOnLoginDelegate = externalDelegate;
        }

        switch (loginType)
        {
            case LoginType.UnitySDK:
                FBUnitySDKLogin();
                break;

            case LoginType.JavascriptSDK:
                Debug.Log("Starting JavascriptSDK Login...");
                // Calls the web page's FBLogin function with no arguments.
                Application.ExternalCall("FBLogin");
                break;
        }
    }

    public void FBLogout()
    {
        Debug.Log("FBLogout - isLoggedIn: " + FB.IsLoggedIn);

        // Logs out only when FB.IsLoggedIn is true; facebookDataReceived and the user data members
        // keep their values.
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
        }
    }


    public void FBLoginCallback(bool result)
    {
        Debug.Log("FBLoginCallback Result: " + result);

        facebookLoginStatus = result;

        // On success, the login delegate is not called here. The user data request goes first, and
        // its outcome is what the delegate finally gets, so a login whose data request fails
        // reports false. A failed login reports false at once.
        if (facebookLoginStatus == true)
        {
            FBUnitySDKGetUserData(new InternalCustomDelegateBool(FBGetUserDataCallback));


        }
        else
        {
            if (externalOnLoginDelegate != null)
            {
                externalOnLoginDelegate(false);
            }

        }



    }



    public void FBGetUserDataCallback(bool result)
    {
        Debug.Log("FBGetUserDataCallback: User Data Received");

        // result is the data-received flag from the parser, so the caller of FBLogin learns
        // whether user data arrived, not just whether login succeeded.
        if (externalOnLoginDelegate != null)
        {
            externalOnLoginDelegate(result);
        }
    }

    /**
	 * Sends FB App Request
	 */

    public void FBRequest(ExternalCustomDelegateInt externalDelegate, LoginType loginType, string title, string message)
    {
        Debug.Log("Starting FBRequest in FacebookManager.cs - LoginType: " + loginType.ToString());

        // A null delegate keeps the earlier one. On the JavaScript path, ParseSendInfo later
        // reports 1 or 0 to it through FBRequestCallback.
        if (externalDelegate != null)
        {
            externalOnInviteDelegate = externalDelegate;
        }

        switch (loginType)
        {
            case LoginType.UnitySDK:
                FBUnitySDKRequest(title, message);
                break;

            case LoginType.JavascriptSDK:
                Application.ExternalCall("FBSend");
                break;
        }
    }

    private void FBRequestCallback(int numberOfInvites)
    {
        Debug.Log("FBRequestCallback Result: " + numberOfInvites);

        if (externalOnInviteDelegate != null)
        {
            externalOnInviteDelegate(numberOfInvites);
        }
    }

    public void FBFeed(ExternalCustomDelegateBool externalDelegate, LoginType loginType, string shareLink, string shareLinkName, string shareLinkCaption, string shareLinkDescription, string sharePicture)
    {
        Debug.Log("Starting FBFeed in FacebookManager.cs");
        // Unlike FBLogin and FBRequest, the delegate is assigned even when null, replacing any
        // earlier one.
        externalOnShareDelegate = externalDelegate;
        switch (loginType)
        {
            case LoginType.UnitySDK:
                FBUnitySDKFeed(shareLink, shareLinkName, shareLinkCaption, shareLinkDescription, sharePicture);
                break;

            case LoginType.JavascriptSDK:
                // The page's FBFeed function receives all five share values in this order.
                Application.ExternalCall("FBFeed", shareLink, shareLinkName, shareLinkCaption, shareLinkDescription, sharePicture);
                break;
        }
    }


    /**
	 * Share on Facebook callback 
	 */
    private void FBFeedCallback(bool result)
    {
        Debug.Log("FBFeedCallback Result: " + result);

        externalOnShareDelegate(result);
    }




    /**
	 * Sends FB App Request
	 */

    public void SendFBInvitation()
    {

        // With a login, the request goes out now. Otherwise FB.Init is given OnFBInitFBInvitation,
        // which logs in when needed and then calls this method again.
        if (FB.IsLoggedIn)
        {
            Debug.Log("Send Invitation");

            var data = new Dictionary<string, string>();

            // The empty dictionary serializes to an empty JSON object, which is sent as the
            // request's data.
            string dataJson = Json.Serialize(data);

            FB.AppRequest(
                "message",
                null,
                null,
                null,
                null,
                dataJson,
                "title",
                SendFBInvitationCallback
            );

        }
        else
        {
            FB.Init(OnFBInitFBInvitation, OnHideUnity);
        }



    }

    public void OnFBInitFBInvitation()
    {

        if (FB.IsLoggedIn)
        {
            SendFBInvitation();
        }
        else
        {

            Debug.Log("Starting FB.Login After Init");
            var perms = new List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(perms, OnFBLoginFBInvitation);
        }
    }

    void OnFBLoginFBInvitation(ILoginResult result)
    {
        Debug.Log("FB.Login Finished");

        // After a successful login, this calls SendFBInvitation again, which now takes the
        // logged-in branch. A cancelled login only logs, and no caller is told.
        if (FB.IsLoggedIn)
        {
            AccessToken token = AccessToken.CurrentAccessToken;

            Debug.Log("UserId: " + token.UserId);

            SendFBInvitation();
        }
        else
        {
            Debug.Log("User cancelled login");
        }



    }

    public void SendFBInvitationCallback(IAppRequestResult result)
    {

        DeserializeJSONInvitationsFB(result.RawResult);


    }

    public void DeserializeJSONInvitationsFB(string response)
    {
    }

    /**Read FB App Request**/

    public void ReadMyFBAppRequests(ExternalCustomFBDelegate externalDelegate)
    {
        // The callback uses whatever externalRequestsDelegate holds when it runs, so the
        // assignment just below is the one it calls.
        FB.API("me/apprequests?fields=id,object,action_type,data,application,from,created_time,message,to", HttpMethod.GET, ReadMyFBAppRequestsCallback);
        externalRequestsDelegate = externalDelegate;
    }

    public void ReadMyFBAppRequestsCallback(IGraphResult result)
    {

        externalRequestsDelegate(result);
    }

    public List<FBAppRequest> DeserializeJSONReadMyFBAppRequests(string response)
    {
        List<FBAppRequest> result = new List<FBAppRequest>();
        return result;
    }

    public Dictionary<string, string> GetJSONInvitationData(string JSONstring)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();

        return result;

    }


    public void DeleteAppRequest(string requestId)
    {
        // The request id is appended to the root path for a DELETE, and the answer is only logged.
        FB.API("/" + requestId, HttpMethod.DELETE, DeleteAppRequestCallback);
    }

    public void DeleteAppRequestCallback(IGraphResult result)
    {
        Debug.Log("DeleteAppRequestCallback: " + result.RawResult);
    }


}
