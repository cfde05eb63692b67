/*
 * Reads and changes the app version range held on the server through ServerAPICaller. Both static
 * methods send bodiless GET requests. The reply goes to the optional success callback, or to
 * failCallback as a FailResponseData.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class AppVersionManager : MonoBehaviour
{
	public static void GetAppVersion(Action<int, int> callback, Action<FailResponseData> failCallback = null)
	{
		ServerAPICaller.Instance.StartBaseAPICall(
                
            Constants.URL_APPLICATION_CONTROLLER + "GetVersion",

            null,
            null,

           	(InterfaceResponse iResponse) =>
			{
				if (!iResponse.IsErrorResult()) {
					if (callback != null) 
					{
						// Passes the minimum and maximum version integers straight from the
						// response.
						callback.Invoke(iResponse.minVersion, iResponse.maxVersion);
					}
				} else if (failCallback != null) {
					failCallback.Invoke(new FailResponseData(iResponse));
				}
			}
        );
	}

	/// <summary>
	/// The new versions are appended to the query string exactly as given, and the callback
	/// receives nothing from the reply.
	/// </summary>
	public static void SetAppVersion(string minVersion, string maxVersion, Action callback, Action<FailResponseData> failCallback = null)
	{
		ServerAPICaller.Instance.StartBaseAPICall(
                
            Constants.URL_APPLICATION_CONTROLLER + "modifyversion?newminimumversion=" + minVersion + "&newmaximumversion=" + maxVersion,

            null,
            null,

           	(InterfaceResponse iResponse) =>
			{
				if (!iResponse.IsErrorResult()) {
					if (callback != null) 
					{
						callback.Invoke();
					}
				} else if (failCallback != null) {
					failCallback.Invoke(new FailResponseData(iResponse));
				}
			}
        );
	}
}
