// Stand-in for the store's billing service (Purchaser): every purchase request is answered unpaid; only a test's own call completes one.
using UnityEngine;

public class Purchaser
{
    public delegate void PurchaseEvent(bool purchased, string productId);

    internal static Purchaser instance;
    public static Purchaser Instance { get { return instance ?? (instance = new Purchaser()); } }

    public event PurchaseEvent onPurchaseEvent;
    public string LastRequestedProduct { get; private set; }

    // Asks the store for the product; the store answers that it was not paid.
    public void PurchaseProduct(string productId, PurchaseEvent callback)
    {
        LastRequestedProduct = productId;
        Debug.Log("Purchaser: purchase of " + productId + " was not completed");
        if (callback != null) callback(false, productId);
        if (onPurchaseEvent != null) onPurchaseEvent(false, productId);
    }

    // For tests only (internal, visible to the tests' assembly): the store reports a paid purchase of the product.
    internal void CompletePurchaseForTest(string productId)
    {
        if (onPurchaseEvent != null) onPurchaseEvent(true, productId);
    }
}
