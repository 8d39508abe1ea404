using System;
using System.Collections.Generic;

using NXMPurchasing;


//  Wrapper interface to isolate game code from platform purchase implementation details.
//

public interface IPurchaseMgr
{
    // Init - called on game launch initialization.
    //
	// onSuccess executes on success
	// onFail executes on failure
    void Init (Action onSuccess, Action onFail);
	
    // AddPurchasableItem - can be called multiple times to add items one at a time.
    //
    // Returns the generated id for the item, which can be passed to GetItemDescription.
    int AddPurchasableItem(
        PurchaseItemInit item);

    // When PurchaseItem() completes the transaction id is returned in OnPurchaseSuccess,
    // and failure is reported through OnPurchaseFail.
	void RegisterPurchaseCallback (string realStoreName, Action<string> OnPurchaseSuccess, Action<bool> OnPurchaseFail);

	/// <summary>
	/// Asks the store for its product list; the result is expected to arrive through
	/// OnStoreProductsReceived.
	/// </summary>
	void GetAllItemsFromStore ();

    // Close - shuts down the store.
    void Close ();

    // Fetches the item description for a generated id.
	StoreItem GetItemDescription (int id);

    // Returns the store's representation of an item's id string.
	string GetItemStoreStringId (int id);

    // Processes pending transaction updates.
	void ProcessPendingPayments();

    // Returns false iff the platform does not support making purchases at the current time.
    bool CanMakePayments ();

    // Returns true iff the platform can purchase and is not in a purchase flow
    bool CanCurrentlyPurchase ();

    // Purchases an item and reports success or failure.
    //
    // id is the item you wish to purchase
    // quantity is the amount of those items you wish to purchase
    // success - receives the transaction id
    // failure - called on failure
    void PurchaseItem (
        int id,
        int quantity,
		Action<string> success,
		Action<bool> failure);

    /// <summary>
    /// Store-side event entry points that the purchase flow reports through; the transaction id
    /// identifies which pending purchase finished.
    /// </summary>
    void OnPurchaseFailedEvent (string transactionId);
    void OnPurchaseSuccessfulEvent(string transactionId);

    // Called when the store products have been retrieved.
    void OnStoreProductsReceived (List<IAPItem> products);

    /// <summary>
    /// Setter for the value CanMakePayments reports, so CanCurrentlyPurchase also depends on it.
    /// </summary>
    void SetCanMakePayments (bool canMake);

    // IsInPurchase - returns true iff a purchase is in progress
    bool IsInPurchase();
}
