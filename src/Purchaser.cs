/*
 * Sells one non-consumable no-ads product and four consumable joker packs through Unity
 * Purchasing, and acts as its store listener. InitializePurchasing registers the products and
 * starts the asynchronous setup. Its OnInitialized callback fills the static controller and
 * extension references, which every buy and restore checks first. Buy calls go through
 * BuyProductID, and the store answers later in ProcessPurchase or OnPurchaseFailed. Those
 * callbacks grant jokers or the no-ads flag on the account, save it, and report the outcome
 * through onPurchaseCompleted.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

// Deriving the Purchaser class from IStoreListener enables it to receive messages from Unity Purchasing.
public class Purchaser : MonoBehaviour, IStoreListener
{
    private static Purchaser _Instance;
    /// <summary>
    /// Static, so every instance shares the store connection; it stays null until OnInitialized
    /// runs.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    /// <summary>
    /// Callers set this to hear the outcome: true once a purchase has been granted and saved, false
    /// when the store reports a failure.
    /// </summary>
    public Action<bool> onPurchaseCompleted;

    /// <summary>
    /// The same store-specific identifier is mapped for both the Apple and Google stores under the
    /// general no-ads identifier.
    /// </summary>
    private static string kProductNameAppleNoAds = "com.unity3d.blockpuzzletournament.services.purchasing.noads";
    private static string kProductNameGooglePlayNoAds = "com.unity3d.blockpuzzletournament.services.purchasing.noads";

    // The joker packs the StorePopup offers, by tier 1 to 4
    private static string[] kProductIDJokerPacks = { "jokers10", "jokers55", "jokers180", "jokers325" };
    /// <summary>
    /// Parallel to kProductIDJokerPacks: the count at index i is granted for the pack ID at the
    /// same index, so both arrays must keep the same order and length.
    /// </summary>
    private static int[] kJokerPackAmounts = { 10, 55, 180, 325 };


    public static Purchaser Instance { get { return _Instance; } }

    /// <summary>
    /// Exposes the shared static controller; ProcessPurchase reads product metadata through it.
    /// </summary>
    public IStoreController mStoreController
    {
        get
        {
            return m_StoreController;
        }
        set
        {
            m_StoreController = value;
        }
    }

    /// <summary>
    /// Keeps the first Purchaser as the global Instance and destroys the GameObject of any later
    /// duplicate.
    /// </summary>
    private void Awake()
    {
        if (_Instance == null)
        {
            _Instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
		
    void Start()
    {
    }

    /// <summary>
    /// Returns at once when a controller is already held, so repeated calls do not start a second
    /// setup.
    /// </summary>
    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (m_StoreController != null)
        {
            // ... we are done here.
            return;
        }

        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier, associating the general identifier
        // with its store-specific identifiers.
        builder.AddProduct(Constants.kProductIDNoAds, ProductType.NonConsumable, new IDs(){
            { kProductNameAppleNoAds, AppleAppStore.Name },
            { kProductNameGooglePlayNoAds, GooglePlay.Name }
        });
        // Each joker pack is registered as a consumable under its plain identifier, with no
        // store-specific mapping, so it can be bought again and again.
        foreach (string jokerPackID in kProductIDJokerPacks)
        {
            builder.AddProduct(jokerPackID, ProductType.Consumable);
        }

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// pack is one-based to match the store tiers: pack 2 selects index 1, "jokers55". Values
    /// outside 1 to 4 throw here, before BuyProductID's exception handling.
    /// </summary>
    public void BuyConsumable(int pack)
    {
        BuyProductID(kProductIDJokerPacks[pack - 1]);
    }

    public void BuyNonConsumable()
    {
        // Buy the non-consumable product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        BuyProductID(Constants.kProductIDNoAds);
    }


    /// <summary>
    /// Only starts a purchase and grants nothing. Every failure path only logs, so callers hear
    /// nothing unless the store later calls ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    private void BuyProductID(string productId)
    {
        try
        {
            // If Purchasing has been initialized ...
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = m_StoreController.products.WithID(productId);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                    // asynchronously.
                    m_StoreController.InitiatePurchase(product);

                }
                // Otherwise ...
                else
                {
                    // ... report the product look-up failure situation  
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            // Otherwise ...
            else
            {
                // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
                // retrying initiailization.
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }
        catch (Exception e)
        {
            // Exceptions from the lookup or from starting the purchase are logged and swallowed,
            // so onPurchaseCompleted is not invoked for them.
            Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
        }
    }

    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || 
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        // Otherwise ...
        else
        {
            // ... we are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;
    }

    /// <summary>
    /// Only logs; the references stay null, so later buy and restore calls fail their IsInitialized
    /// check.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Called by the store for each completed or restored transaction. Joker packs are matched
    /// first, and any other product goes down the no-ads path. Returning Complete tells Unity
    /// Purchasing the transaction is processed, so it is not delivered again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.Log("\nProcessPurchase\nargs: " + JsonSerializerUtil.SerializeObject(args) + "\n");

        int packInt = 0;
        string noAdsString = string.Empty;

        // IndexOf returns -1 for an ID that is not a joker pack, which makes packInt 0. A match
        // gives a one-based tier: "jokers180" is index 2, so packInt is 3 and kJokerPackAmounts[2]
        // = 180 jokers are granted.
        packInt = Array.IndexOf(kProductIDJokerPacks, args.purchasedProduct.definition.id) + 1;
        if (packInt > 0)
        {
            AccountManager.instance.AddPowerupAmount(PowerupType.Joker, kJokerPackAmounts[packInt - 1]);
            // The account is saved before listeners are told, so they see the new jokers already
            // stored.
            AccountManager.instance.Save();
            onPurchaseCompleted?.Invoke(true);
            return PurchaseProcessingResult.Complete;
        }

        // Ordinal comparison, so the ID must match character for character.
        if (String.Equals(args.purchasedProduct.definition.id, Constants.kProductIDNoAds, StringComparison.Ordinal))
        {
            noAdsString = Constants.kProductIDNoAds;
        }
        Debug.Log("\nProcessPurchase 2\n");
        // Reads the no-ads product's store-specific ID, currency code and localized price from the
        // controller, and casts the decimal price to double.
        PurchaseHasBeenMade("", mStoreController.products.WithID(noAdsString).definition.storeSpecificId, mStoreController.products.WithID(noAdsString).metadata.isoCurrencyCode, (double)mStoreController.products.WithID(noAdsString).metadata.localizedPrice);

        Debug.Log("\nProcessPurchase 3\n");

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Grants the no-ads entitlement. It sets hasPurchased, saves the account, hides the main
    /// lobby's no-ads object, then reports success.
    /// </summary>
    private void PurchaseHasBeenMade(string contentType, string contentId, string currency, double price)
    {
        AccountManager.instance.playerAccount.hasPurchased = true;
        AccountManager.instance.Save();

        ((MainLobbyScreen)Navigation.GetScreen(ScreenID.MainLobby)).noAdsGameObject.SetActive(false);

        if (onPurchaseCompleted != null)
        {
            onPurchaseCompleted(true);
        }
    }

    public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        
        // Reports false to listeners; nothing on the account is changed.
        if (onPurchaseCompleted != null)
        {
            onPurchaseCompleted(false);
        }
    }
}
