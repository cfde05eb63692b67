/*
 * Runs every server request as a coroutine on one shared instance. StartBaseAPICall prefixes the
 * path with the base URL and waits on a WWW request, retrying on transport errors. It finally
 * passes the caller's callback an InterfaceResponse, either parsed from the body or built from the
 * error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ServerAPICaller : MonoBehaviour
{

	static ServerAPICaller _Instance;

	public static ServerAPICaller Instance
	{
		get { return _Instance; }
	}

	/// <summary>
	/// Counts requests in flight across all attempts; each attempt adds one and removes it when its
	/// request returns.
	/// </summary>
	public static int ongoingRequests = 0;

	private void Awake()
	{
		// The first instance to wake becomes Instance; any later one destroys its whole
		// GameObject.
		if (_Instance == null)
		{

			_Instance = this;
		}
		else
		{
			Destroy(this.gameObject);
		}
	}

	public void StartBaseAPICall(string APIMethodName, byte[] Request, Dictionary<string,string> header, Action<InterfaceResponse> callback)
	{
		StartCoroutine(BaseAPICall(APIMethodName, Request, header, callback)); 
	}

	IEnumerator BaseAPICall(string APIMethodName, byte[] Request, Dictionary<string,string> header, Action<InterfaceResponse> callback, int retryCount = 0)
	{
		string MethodURL = Constants.BASE_GAE_URL + APIMethodName;
		Debug.Log(MethodURL);
		ongoingRequests++;
		using (var apiCall = (Request != null && header != null) ? new WWW(MethodURL, Request, header) : new WWW(MethodURL))
		{
		
			yield return apiCall;

			ongoingRequests--;

			if (!string.IsNullOrEmpty(apiCall.error))
			{
				Debug.Log(apiCall.error);
				// Allows up to three retries, four attempts in all; after the last, the callback
				// gets result 0, which IsErrorResult treats as a failure.
				if (retryCount < 3) {
					StartCoroutine(BaseAPICall(APIMethodName, Request, header, callback, retryCount + 1));
				}
				else {
					InterfaceResponse failResponse = new InterfaceResponse();
					failResponse.result = 0;
					failResponse.message = apiCall.error;
					callback(failResponse);
				}
            }
			else
			{
				Debug.Log(apiCall.text);

				InterfaceResponse response = JsonSerializerUtil.DeserializeObject<InterfaceResponse>(apiCall.text);

				callback(response);
			}
		}
	}
}
