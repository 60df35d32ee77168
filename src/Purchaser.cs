/*
 * Wraps Unity IAP for a consumable skiptoken10 product and a non-consumable noads product. The
 * store controller is static and initialization is skipped once it is set. Awake publishes the
 * component as Instance for other scripts. Buy calls start a purchase, and the result arrives
 * later in ProcessPurchase. That method credits 10 tokens or applies no-ads, updates UI objects
 * found by name and writes the PlayerPrefs keys that Menu reads. Restoring is supported only on
 * iPhone and macOS players.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class Purchaser : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Static so it outlives scene reloads. Menu reads prices from it directly. It stays null until
	/// OnInitialized runs.
	/// </summary>
	public static IStoreController m_StoreController;          // The Unity Purchasing system.
	private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

	/// <summary>
	/// Each Awake overwrites this, so the most recently awakened component is the one used.
	/// </summary>
	public static Purchaser Instance { get; set; }

	void Awake()
	{
		Instance = this;
	}
	void Start()
	{
		// Skips initialization when an earlier instance already has a store controller.
		if (m_StoreController == null)
		{
			InitializePurchasing();
		}
	}

	public void InitializePurchasing() 
	{
		if (IsInitialized())
		{
			return;
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());


		builder.AddProduct(PRODUCT_10_SKIP_TOKEN, ProductType.Consumable);
		builder.AddProduct(PRODUCT_NO_ADS, ProductType.NonConsumable);


		// Initialization is asynchronous. The result comes back through OnInitialized or
		// OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	}


	private bool IsInitialized()
	{

		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	/// <summary>
	/// These ids are compared ordinally in ProcessPurchase and also written as literals in Menu, so
	/// all of them must match the store's product ids.
	/// </summary>
	public static string PRODUCT_10_SKIP_TOKEN = "skiptoken10";
	public static string PRODUCT_NO_ADS = "noads";



	public void Buy10SkipToken()
	{		BuyProductID(PRODUCT_10_SKIP_TOKEN);	}
	public void BuyNoAds()
	{		BuyProductID(PRODUCT_NO_ADS);	}




	/// <summary>
	/// Any failure is only logged. Callers get no result, and a success is reported later through
	/// ProcessPurchase or OnPurchaseFailed.
	/// </summary>
	void BuyProductID(string productId)
	{
		if (IsInitialized())
		{
			Product product = m_StoreController.products.WithID(productId);

			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				m_StoreController.InitiatePurchase(product);
			}
			else
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		else
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}


	public void RestorePurchases()
	{
	
		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		// Unity IAP delivers restored non-consumables through ProcessPurchase, so a restored noads
		// purchase is applied there.
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
		{
			Debug.Log("RestorePurchases started ...");
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

			apple.RestoreTransactions((result) => {
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		else 
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}


	
	/// <summary>
	/// Both references are set together, which makes IsInitialized true from here on.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;
	}

	
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}


	/// <summary>
	/// For tokens, a balance of 2 becomes 12 and the label is updated. For noads, the purchase
	/// buttons are rearranged the same way as in Menu.LoadInAppButtons, and the flag is saved. The
	/// named UI objects must be active in the current scene for GameObject.Find to return them.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{

	

		if (String.Equals(args.purchasedProduct.definition.id, PRODUCT_10_SKIP_TOKEN, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

			PlayerPrefs.SetInt ("tokenBalance", PlayerPrefs.GetInt ("tokenBalance") + 10);
			GameObject.Find ("TextTokenBalance").GetComponent<Text> ().text = PlayerPrefs.GetInt ("tokenBalance") +"";



		}
		else if (String.Equals(args.purchasedProduct.definition.id, PRODUCT_NO_ADS, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			GameObject.Find ("ButtonRemoveAds").SetActive (false);
			

			GameObject.Find ("ButtonSkipToken").GetComponent<RectTransform> ().pivot = new Vector2 (0.5f, 0);
			GameObject.Find ("ButtonSkipToken").GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, 10);


			PlayerPrefs.SetInt("noads", 1);
            StaticVariables.noAds = true;
        }
		else 
		{
			Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
		}

		// Return a flag indicating whether this product has completely been received, or if the application needs 
		// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
		// saving purchased products to the cloud, and when that save is delayed. 
		return PurchaseProcessingResult.Complete;
	}


	/// <summary>
	/// Only logs the failure. No PlayerPrefs or UI state changes.
	/// </summary>
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{

		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}
}
