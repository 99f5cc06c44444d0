/*
 * Wraps GoogleIAB in static, callback-style calls for billing setup, inventory query, purchase and
 * consumption. Each public operation stores closures in the eight static delegate slots,
 * subscribes them all to GoogleIABManager events, then starts the GoogleIAB call. The closure that
 * handles the outcome unsubscribes them again. A successful purchase flows into a consume of the
 * same product. An already-owned failure flows into a consume followed by a fresh purchase.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;



public class InAppBilling : MonoBehaviour
{
    public static string originalSkuSignature = "vsdia";

    /// <summary>
    /// Product IDs passed to queryInventory in GetInventory and consumed one by one in
    /// ConsumeProducts.
    /// </summary>
    private static readonly string[] OriginalSkus = {
        "vsdia10",
        "vsdia27",
        "vsdia333",
        "vsdia55",
        "vsdia175"
    };

    /// <summary>
    /// Every operation shares these delegate slots: each public call overwrites the ones it needs,
    /// then RegisterHandlers subscribes all eight, so only one operation should be outstanding at a
    /// time.
    /// </summary>
    private static Action onSupported;
    private static Action<string> onNotSupported;
    private static Action<List<GooglePurchase>, List<GoogleSkuInfo>> onQuerySucceeded;
    private static Action<string> onQueryFailed;
    private static Action<GooglePurchase> onPurchaseSucceeded;
    private static Action<string, int> onPurchaseFailed;
    private static Action<GooglePurchase> onConsumeSucceeded;
    private static Action<string> onConsumeFailed;

    /// <summary>
    /// Unsubscribing removes the same delegate instances added here, so a slot must only be
    /// replaced after UnregisterHandlers has run for its old value; in C#, adding or removing a
    /// null delegate changes nothing.
    /// </summary>
    private static void RegisterHandlers()
    {
        GoogleIABManager.billingSupportedEvent += onSupported;
        GoogleIABManager.billingNotSupportedEvent += onNotSupported;
        GoogleIABManager.queryInventorySucceededEvent += onQuerySucceeded;
        GoogleIABManager.queryInventoryFailedEvent += onQueryFailed;
        GoogleIABManager.purchaseSucceededEvent += onPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent += onPurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent += onConsumeSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent += onConsumeFailed;
    }

    // オブジェクトを更新リスト解除
    private static void UnregisterHandlers()
    {
        GoogleIABManager.billingSupportedEvent -= onSupported;
        GoogleIABManager.billingNotSupportedEvent -= onNotSupported;
        GoogleIABManager.queryInventorySucceededEvent -= onQuerySucceeded;
        GoogleIABManager.queryInventoryFailedEvent -= onQueryFailed;
        GoogleIABManager.purchaseSucceededEvent -= onPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent -= onPurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent -= onConsumeSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent -= onConsumeFailed;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name='onSupported'>
    /// OnSupported.
    /// </param>
    /// <param name='onNotSupported'>
    /// OnNotSupported.
    /// </param>
    public static void Init(Action onSupported, Action<string> onNotSupported)
    {
        // Signature auto-verification is switched on only once billing is confirmed, and the
        // handlers are dropped before the caller's callback runs, so that callback may start
        // another operation.
        InAppBilling.onSupported = () => {
            GoogleIAB.setAutoVerifySignatures(true);
            UnregisterHandlers();
            
            onSupported();
        };
        InAppBilling.onNotSupported = (err) => {
            
            onNotSupported(err);
            UnregisterHandlers();
        };
        // Handlers are subscribed before init is issued, so the supported or not-supported event
        // is already being listened for.
        RegisterHandlers();
        
        var keyBase64 = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
                
        GoogleIAB.init(keyBase64);
        GoogleIAB.enableLogging(true);
    }

    /// <summary>
    /// 端末内InApp課金情報を取得する
    /// </summary>
    /// <param name='onSucceeded'>
    /// アイテムと課金情報を返す.
    /// </param>
    /// <param name='onFailed'>
    /// エラー情報を返す.
    /// </param>
    public static void GetInventory(Action<List<GemStoreDialog.Sku>> onSucceeded, Action<string> onFailed)
    {
        InAppBilling.onQueryFailed = (err) => {

            onFailed(err);
            UnregisterHandlers();
        };

        InAppBilling.onQuerySucceeded = (purchases, skus) => {

            // Each returned SkuInfo becomes one GemStoreDialog.Sku in the same order; the
            // purchases list is not used, and an empty skus list gives an empty result.
            List<GemStoreDialog.Sku> items = skus.Select((sku) => {
                return (new GemStoreDialog.Sku(sku));
            }).ToList();

            onSucceeded(items);
            UnregisterHandlers();
        };

        RegisterHandlers();
        GoogleIAB.queryInventory(OriginalSkus);
    }

    /// <summary>
    /// 対象アイテムの購入処理
    /// </summary>
    /// <param name='productId'>
    /// メニューから選んだ商品ID
    /// </param>
    /// <param name='onSucceeded'>
    /// key1:orderId / key2:signature
    /// </param>
    /// <param name='onFailed'>
    /// エラーメッセージ
    /// </param>
    public static void Purchase(string productId, Action<string, string> onSucceeded, Action<string> onFailed, Action<string> onCancelled = null)
    {
        // The numeric code is ignored; only the message text chooses the path.
        onPurchaseFailed = (err, code) => {

            UnregisterHandlers();

            // An already-owned item is consumed first with no purchase record and five retries;
            // when that consume succeeds, Consume calls Purchase again for the same productId.
            if (err.Contains("Item Already Owned"))
            {
                Consume(null, 5, productId, onSucceeded, onFailed, onCancelled);
            }
            else
            {
                onFailed(err);
            }
        };

        onPurchaseSucceeded = (purchase) => {

            Debug.Log("Buy Gem(s). (ProductID : " + purchase.productId + " / OrderID :" + purchase.orderId);

            UnregisterHandlers();
            // A fresh purchase is consumed with one retry, so consumption is attempted at most
            // twice before the result is reported.
            Consume(purchase, 1, productId, onSucceeded, onFailed, onCancelled);
        };

        RegisterHandlers();
        GoogleIAB.purchaseProduct(productId);
    }
    
    /// <summary>
    /// purchaseInfo selects the mode: null clears an owned item before a repeat purchase, non-null
    /// finishes a purchase just made.
    /// </summary>
    private static void Consume(GooglePurchase purchaseInfo, int retryCount, string productId, Action<string, string> onSucceeded, Action<string> onFailed, Action<string> onCancelled = null)
    {
        onConsumeFailed = (err) => {
            // retryCount is captured by the closure and counts down across failures while the
            // handlers stay subscribed; with retryCount 1, the first failure retries and the
            // second reports, so retryCount + 1 attempts are made in all.
            if( 0 < retryCount ){
                retryCount--;

                Debug.Log("Try Consume Gem(s). (ProductID : " + productId);
                GoogleIAB.consumeProduct(productId);
            }else{
                UnregisterHandlers();
                
                // When retries run out, a clearing consume reports failure, but a consume after a
                // real purchase still reports success with the order ID and signature.
                if( null == purchaseInfo ){
                    onFailed(err);
                }else{
                    onSucceeded(purchaseInfo.orderId, purchaseInfo.signature);
                }
            }
        };
        
        onConsumeSucceeded = (purchase) => {

            Debug.Log("Consume Gem(s). (ProductID : " + purchase.productId + " / OrderID :" + purchase.orderId);
        
            UnregisterHandlers();
            if( null == purchaseInfo ){
                Purchase(productId, onSucceeded, onFailed, onCancelled);
            }else{
                // On success, the second value passed is the consumed item's purchase token.
                onSucceeded(purchase.orderId, purchase.purchaseToken);
            }
        };

        RegisterHandlers();
        Debug.Log("Try Consume Gem(s). (ProductID : " + productId);
        GoogleIAB.consumeProduct(productId);
    }

    /// <summary>
    /// 成功した場合に終わる
    /// </summary>
    /// <param name='onSucceeded'>
    /// On succeeded.
    /// </param>
    /// <param name='onFailed'>
    /// On failed.
    /// </param>
    public static void Finish(Action<string> onSucceeded, Action<string> onFailed)
    {
        // onFailed is never called; success is reported at once with a null argument.
        onSucceeded(null);
    }

    public static void ConsumeProducts()
    {
        for (var i=0; i < OriginalSkus.Length; ++i)
        {
            // No handlers are registered here, so outcome events reach only whatever delegates are
            // already subscribed.
            GoogleIAB.consumeProduct(OriginalSkus[i]);
        }
    }

    /// <summary>
    /// 終了
    /// </summary>
    public static void Term() {
            
        GoogleIAB.unbindService();
    }
}
