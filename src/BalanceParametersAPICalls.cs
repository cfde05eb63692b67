/*
 * Fetches and updates the balance parameters stored on the server. GetBalanceParameters is a
 * bodiless GET whose reply also carries the minimum and maximum app version.
 * UpdateBalanceParameters posts the parameters as JSON inside an InterfaceRequest. Both route the
 * reply through ServerAPICaller to the success callback, or to failCallback as FailResponseData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class BalanceParametersAPICalls
{
	public static void GetBalanceParameters(Action<BalanceParameters, int, int> callback, Action<FailResponseData> failCallback = null)
    {
        ServerAPICaller.Instance.StartBaseAPICall(
                
            Constants.URL_BALANCEPARAMETERS_API + "getBalanceParameters",

            null,
            null,

           	(InterfaceResponse iResponse) =>
			{
				if (!iResponse.IsErrorResult()) {
					// The serialized parameters are logged on every successful fetch, even when no
					// callback was supplied.
					Debug.Log("GetBalanceParameters - balanceParameters: " + JsonSerializerUtil.SerializeObject(iResponse.balanceParameters));
					if (callback != null) 
					{
						callback.Invoke(iResponse.balanceParameters, iResponse.minVersion, iResponse.maxVersion);
					}
				} else if (failCallback != null) {
					failCallback.Invoke(new FailResponseData(iResponse));
				}
			}
        );
    }

	/// <summary>
	/// Posts the given parameters and hands callback the balanceParameters field of the server's
	/// reply.
	/// </summary>
	public static void UpdateBalanceParameters(BalanceParameters balanceParameters, Action<BalanceParameters> callback, Action<FailResponseData> failCallback = null)
	{
		InterfaceRequest iRequest = new InterfaceRequest();
		iRequest.balanceParameters = balanceParameters;
		string jsonRequest = JsonSerializerUtil.SerializeObject(iRequest);
		byte[] bytesRequest = System.Text.Encoding.UTF8.GetBytes(jsonRequest);

		Dictionary<string, string> header = new Dictionary <string, string>
		{ 
			{ "Content-Type", "application/json" }
		};

		ServerAPICaller.Instance.StartBaseAPICall(

            Constants.URL_BALANCEPARAMETERS_API + "updateBalanceParameters",

            bytesRequest,
            header,

           	(InterfaceResponse iResponse) =>
			{
				if (!iResponse.IsErrorResult()) {
					if (callback != null) 
					{
						callback.Invoke(iResponse.balanceParameters);
					}
				} else if (failCallback != null) {
					failCallback.Invoke(new FailResponseData(iResponse));
				}
			}
        );
	}
}
