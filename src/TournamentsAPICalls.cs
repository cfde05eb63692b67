/*
 * Wraps the tournament endpoints. Every call is a bodiless GET whose query string carries the
 * current player's id, so AccountManager's player account must be loaded first. Replies go through
 * ServerAPICaller to the optional callback, or to failCallback as FailResponseData. Two calls also
 * update AccountManager: signing up replaces the player account, and reporting a score stores the
 * returned tournament as the player's last one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class TournamentsAPICalls
{
	public static void SignUpToTournament(Action<Tournament> callback, Action<FailResponseData> failCallback = null)
    {
		ServerAPICaller.Instance.StartBaseAPICall(

			Constants.URL_TOURNAMENTS_API + "signuptotournament?userId=" + AccountManager.instance.playerAccount.id,

            null,
            null,

            (InterfaceResponse iResponse) =>
			{
				if (!iResponse.IsErrorResult()) {
					if (callback != null) {
						// The account is replaced only when a callback is given.
						AccountManager.instance.playerAccount = iResponse.account;
						callback.Invoke(iResponse.tournament);
					}
				} else if (failCallback != null) {
					failCallback.Invoke(new FailResponseData(iResponse));
				}
			}
        );
	}

	/// <summary>
	/// Sends the player's score for the given tournament as query parameters, with the tournament
	/// id appended as given.
	/// </summary>
	public static void ReportScore(string tournamentId, int score, Action<Tournament> callback, Action<FailResponseData> failCallback = null)
    {
		ServerAPICaller.Instance.StartBaseAPICall(

			Constants.URL_TOURNAMENTS_API + "reportscore?userId=" + AccountManager.instance.playerAccount.id
											+ "&tournamentId=" + tournamentId
											+ "&score=" + score.ToString(),

            null,
            null,

            (InterfaceResponse iResponse) =>
			{
				if (!iResponse.IsErrorResult()) {
					// This is stored before the null check, so the last tournament is updated even
					// without a callback.
					AccountManager.instance.playerLastTournament = iResponse.tournament;
					if (callback != null) {
						callback.Invoke(iResponse.tournament);
					}
				} else if (failCallback != null) {
					failCallback.Invoke(new FailResponseData(iResponse));
				}
			}
        );
	}

	/// <summary>
	/// Returns both the account and the tournament from one response.
	/// </summary>
	public static void GetLastTournamentResults(Action<Account, Tournament> callback, Action<FailResponseData> failCallback = null)
    {
        ServerAPICaller.Instance.StartBaseAPICall(

				Constants.URL_TOURNAMENTS_API + "getlasttournamentresults?userId=" + AccountManager.instance.playerAccount.id,

                null,
                null,

                (InterfaceResponse iResponse) =>
				{
					if (!iResponse.IsErrorResult()) {
						if (callback != null) {
							callback.Invoke(iResponse.account, iResponse.tournament);
						}
					} else if (failCallback != null) {
						failCallback.Invoke(new FailResponseData(iResponse));
					}
				}
        );
	}

	/// <summary>
	/// Hands the caller the whole list of tournaments from the reply.
	/// </summary>
	public static void GetMyTournaments(Action<List<Tournament>> callback, Action<FailResponseData> failCallback = null)
    {
		ServerAPICaller.Instance.StartBaseAPICall(

			Constants.URL_TOURNAMENTS_API + "getusertournaments?userID=" + AccountManager.instance.playerAccount.id,

            null,
            null,

            (InterfaceResponse iResponse) =>
			{
				if (!iResponse.IsErrorResult()) {
					if (callback != null) {
						callback.Invoke(iResponse.tournaments);
					}
				} else if (failCallback != null) {
					failCallback.Invoke(new FailResponseData(iResponse));
				}
			}
        );
	}
}
