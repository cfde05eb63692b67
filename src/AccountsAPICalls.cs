/*
 * Wraps the account endpoints of the game server. Each method builds a URL under the account API,
 * sometimes adds a JSON body, and passes both to ServerAPICaller, whose coroutine later calls back
 * with an InterfaceResponse. IsErrorResult decides success, and on failure the result code and
 * message are wrapped in FailResponseData for the optional failCallback. CreateGuestAccount stores
 * the new id in Prefs.userId, which LoadAccountAndLastTournament later reads to log in. The other
 * query-string calls read AccountManager's player account, so that account must be loaded before
 * they run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class AccountsAPICalls
{
    /// <summary>
    /// Asks the server for a new guest account with a bodiless GET and returns it through callback.
    /// </summary>
    public static void CreateGuestAccount(Action<Account> callback, Action<FailResponseData> failCallback = null)
    {
        ServerAPICaller.Instance.StartBaseAPICall(

            Constants.URL_ACCOUNT_API + "createGuestAccount",

            null,
            null,

            (InterfaceResponse iResponse) =>
            {
                if (!iResponse.IsErrorResult())
                {
                    if (callback != null)
                    {
                        // The id is saved to Prefs before the callback runs so a later login call
                        // can find it; because it sits inside the null check, it is stored only
                        // when a callback was supplied.
                        Prefs.userId = iResponse.account.id;
                        callback.Invoke(iResponse.account);
                    }
                }
                else if (failCallback != null)
                {
                    failCallback.Invoke(new FailResponseData(iResponse));
                }
            }
        );
    }

    /// <summary>
    /// Sends the chosen name as a query parameter; EscapeDataString percent-encodes it so spaces or
    /// '&amp;' in a name cannot split the query string.
    /// </summary>
    public static void SelectAccountName(string username, Action callback, Action<FailResponseData> failCallback = null)
    {
        ServerAPICaller.Instance.StartBaseAPICall(

            Constants.URL_ACCOUNT_API + "selectaccountname?userId=" + AccountManager.instance.playerAccount.id +
            "&name=" + Uri.EscapeDataString(username),

            null,
            null,

            (InterfaceResponse iResponse) =>
            {
                if (!iResponse.IsErrorResult())
                {
                    if (callback != null)
                    {
                        // The account the server returns replaces the local player account, again
                        // only when a callback is given.
                        AccountManager.instance.playerAccount = iResponse.account;
                        callback.Invoke();
                    }
                }
                else if (failCallback != null)
                {
                    failCallback.Invoke(new FailResponseData(iResponse));
                }
            }
        );
    }

    /// <summary>
    /// The request carries no account, only the requesterAccountId that InterfaceRequest's
    /// constructor takes from the current player, or 0 if there is none.
    /// </summary>
    public static void GetAccountAndInventory(Action<Account> callback, Action<FailResponseData> failCallback = null)
    {
        InterfaceRequest iRequest = new InterfaceRequest();
        string jsonRequest = JsonSerializerUtil.SerializeObject(iRequest);
        byte[] bytesRequest = System.Text.Encoding.UTF8.GetBytes(jsonRequest);

        // With both a body and a header set, ServerAPICaller builds a WWW with post data, so this
        // goes out as a JSON POST instead of a GET.
        Dictionary<string, string> header = new Dictionary<string, string>
        {
            {"Content-Type", "application/json"}
        };

        ServerAPICaller.Instance.StartBaseAPICall(

            Constants.URL_ACCOUNT_API + "getAccountAndInventory",

            bytesRequest,
            header,

            (InterfaceResponse iResponse) =>
            {
                if (!iResponse.IsErrorResult())
                {
                    if (callback != null)
                    {
                        callback.Invoke(iResponse.account);
                    }
                }
                else if (failCallback != null)
                {
                    failCallback.Invoke(new FailResponseData(iResponse));
                }
            }
        );
    }

    /// <summary>
    /// Posts the whole account inside an InterfaceRequest and hands the caller the account from the
    /// server's reply rather than the one it sent.
    /// </summary>
    public static void SaveAccountAndInventory(Account account, Action<Account> callback,
        Action<FailResponseData> failCallback = null)
    {
        InterfaceRequest iRequest = new InterfaceRequest();
        iRequest.account = account;
        string jsonRequest = JsonSerializerUtil.SerializeObject(iRequest);
        byte[] bytesRequest = System.Text.Encoding.UTF8.GetBytes(jsonRequest);

        Dictionary<string, string> header = new Dictionary<string, string>
        {
            {"Content-Type", "application/json"}
        };

        ServerAPICaller.Instance.StartBaseAPICall(

            Constants.URL_ACCOUNT_API + "saveAccountAndInventory",

            bytesRequest,
            header,

            (InterfaceResponse iResponse) =>
            {
                if (!iResponse.IsErrorResult())
                {
                    if (callback != null)
                    {
                        callback.Invoke(iResponse.account);
                    }
                }
                else if (failCallback != null)
                {
                    failCallback.Invoke(new FailResponseData(iResponse));
                }
            }
        );
    }

    /// <summary>
    /// Logs in with the id kept in Prefs by CreateGuestAccount and returns both the account and the
    /// last tournament from a single response.
    /// </summary>
    public static void LoadAccountAndLastTournament(Action<Account, Tournament> callback,
        Action<FailResponseData> failCallback = null)
    {
        ServerAPICaller.Instance.StartBaseAPICall(

            Constants.URL_ACCOUNT_API + "login?userId=" + Prefs.userId,

            null,
            null,

            (InterfaceResponse iResponse) =>
            {
                if (!iResponse.IsErrorResult())
                {
                    if (callback != null)
                    {
                        callback.Invoke(iResponse.account, iResponse.tournament);
                    }
                }
                else if (failCallback != null)
                {
                    failCallback.Invoke(new FailResponseData(iResponse));
                }
            }
        );
    }

    /// <summary>
    /// Posts the account to the redeemAdminVars endpoint the same way SaveAccountAndInventory does
    /// and returns the account from the reply.
    /// </summary>
    public static void RedeemAdminVars(Account account, Action<Account> callback, Action<FailResponseData> failCallback = null)
    {
        InterfaceRequest iRequest = new InterfaceRequest();
        iRequest.account = account;
        string jsonRequest = JsonSerializerUtil.SerializeObject(iRequest);
        byte[] bytesRequest = System.Text.Encoding.UTF8.GetBytes(jsonRequest);

        Dictionary<string, string> header = new Dictionary<string, string>
        {
            {"Content-Type", "application/json"}
        };

        ServerAPICaller.Instance.StartBaseAPICall(
            Constants.URL_ACCOUNT_API + "redeemAdminVars",

            bytesRequest,
            header,

            (InterfaceResponse iResponse) =>
            {
                if (!iResponse.IsErrorResult())
                {
                    if (callback != null)
                    {
                        callback.Invoke(iResponse.account);
                    }
                }
                else if (failCallback != null)
                {
                    failCallback.Invoke(new FailResponseData(iResponse));
                }
            }
        );
    }
}
