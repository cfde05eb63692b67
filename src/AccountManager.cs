using System;
using UnityEngine;

/// <summary>
/// Holds the player's account, with its joker stock, and the last tournament the player joined.
/// </summary>
public class AccountManager : MonoBehaviour
{
    public static AccountManager instance;

    public Account playerAccount;
    public Tournament playerLastTournament;

    public Action onPowerupsAmountChanged;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    public void CreateGuestAccount(Action onSuccess, Action onFailure)
    {
        AccountsAPICalls.CreateGuestAccount(
            (Account account) =>
            {
                playerAccount = account;
                Debug.Log("CreateGuestAccount - new account: " + account.id);
                onSuccess.SafeInvoke();
            },
            (FailResponseData fail) =>
            {
                Debug.Log("CreateGuestAccount failed - " + fail);
                onFailure.SafeInvoke();
            });
    }

    /// <summary>
    /// Sends the account to the server and keeps the account it answers with.
    /// </summary>
    public void Save()
    {
        AccountsAPICalls.SaveAccountAndInventory(playerAccount,
            (Account account) =>
            {
                if (account == null)
                {
                    return;
                }

                bool jokersChanged = playerAccount == null || playerAccount.jokers != account.jokers;
                playerAccount = account;
                if (jokersChanged)
                {
                    onPowerupsAmountChanged.SafeInvoke();
                }
            },
            (FailResponseData fail) =>
            {
                Debug.Log("Save account failed - " + fail);
            });
    }

    /// <summary>
    /// The best score known for the player: the one in the last tournament, 0 without one.
    /// </summary>
    public long CalculateMaxScore()
    {
        if (playerLastTournament == null || playerAccount == null)
        {
            return 0;
        }

        return playerLastTournament.GetScore(playerAccount.id);
    }

    public int GetPowerupAmount(PowerupType powerupType)
    {
        if (powerupType == PowerupType.Joker && playerAccount != null)
        {
            return playerAccount.jokers;
        }

        return 0;
    }

    /// <summary>
    /// Only jokers are kept in the account; the stock never goes below 0.
    /// </summary>
    public void SetPowerupAmount(PowerupType powerupType, int amount)
    {
        if (powerupType != PowerupType.Joker || playerAccount == null)
        {
            Debug.LogWarning("SetPowerupAmount - no stock kept for " + powerupType);
            return;
        }

        playerAccount.jokers = Math.Max(0, amount);
        onPowerupsAmountChanged.SafeInvoke();
    }

    public void AddPowerupAmount(PowerupType powerupType, int amount)
    {
        SetPowerupAmount(powerupType, GetPowerupAmount(powerupType) + amount);
    }
}
