/*
 * Forms the JSON body of POST calls; every request carries the requester's account id, and the
 * payload fields are set per call.
 */
using System;
using UnityEngine;


public class InterfaceRequest
{
	public long requesterAccountId;

	public BalanceParameters balanceParameters;
	public Account account;

	public long targetAccountId;
	public int currencyToAdd;

	public InterfaceRequest() {
		// Falls back to 0 when there is no manager, account or id; otherwise Int64.Parse needs the
		// id to be a numeric string.
		requesterAccountId = (AccountManager.instance != null 
            && AccountManager.instance.playerAccount != null && !string.IsNullOrEmpty(AccountManager.instance.playerAccount.id)) ? Int64.Parse(AccountManager.instance.playerAccount.id) : 0;
	}

	public InterfaceRequest(long accountId) {

		requesterAccountId = accountId;
	}
}
