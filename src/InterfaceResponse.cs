/*
 * Holds every field any server reply can carry; each endpoint fills only its own fields, and
 * result decides success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InterfaceResponse
{
	public string message;
	public int result;
	public string errorMessage;

	public int minVersion;
	public int maxVersion;

	public BalanceParameters balanceParameters;

	public Account account;

    public Tournament tournament;
    public List<Tournament> tournaments;

    public List<Tuple> scores;

    public InterfaceResponse() {
		
	}

	public bool IsErrorResult() {
		// Only positive results count as success, so the 0 that ServerAPICaller sets after its
		// last failed retry is an error.
		return result < 1;
	}
}
