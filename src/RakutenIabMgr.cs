/*
 * Runs a timed in-app billing demo. Start takes the billing helper from the same GameObject and
 * picks a purchase payload. Update then adds up frame time and, as the total passes fixed
 * thresholds, calls setup, inventory query, purchase and consume on that helper in that order.
 * Results come back through the callback methods, which only log them, and Awake exposes this
 * component through the static Instance property.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// 楽天のアプリ内課金のデモ
// 時間経過に応じて初期化、在庫照会、購入、消費を順に実行する
public class RakutenIabMgr : MonoBehaviour, IabHelperCallback {
  // IabHelper を SetUp するまでの時間
  private const float WAIT_FOR_SET_UP = 3f;

  // 在庫照会までの時間
  private const float WAIT_FOR_QUERY_INVENTORY = 8f;

  // 購入までの時間
  private const float WAIT_FOR_PURCHASE = 13f;

  // 消費までの時間
  private const float WAIT_FOR_CONSUME = 18f;

  private const string KEY_PAYLOAD = "payload";

  // 経過時間
  private float mElapsed;
  public DemoItemType ItemType;
  private IabHelper mIabHelper; // RakutenIabHelper
  private string mPayload; // 購入時の開発者ペイロード
  public string Base64PubKey = "YOUR_BASE64_PUBLIC_KEY"; // base64 encode
  public string ItemId = "nc2";

  // Singleton
  public static RakutenIabMgr Instance { get; private set; }

  public IabHelper Iab {
    get {
      return mIabHelper;
    }
  }

  private void Awake() {
    Instance = this;
  }

  // Use this for initialization
  void Start() {
    // 同じ GameObject の IabHelper を使う
    mIabHelper = gameObject.GetComponent<IabHelper>(); // RakutenIabHelper

    // 保存済みのペイロードがあれば使い、なければ新規に生成
    if (PlayerPrefs.HasKey(KEY_PAYLOAD)) {
      mPayload = PlayerPrefs.GetString(KEY_PAYLOAD);
    }
    else {
      mPayload = Guid.NewGuid().ToString();
    }
  }

  // Update is called once per frame
  void Update() {
    // 3秒 => SetUp, 8秒 => QueryInventory, 13秒 => 購入, 18秒 => 消費
    float prevElapsed = mElapsed;
    // Keeping the previous total lets each step fire only in the one frame where the total moves
    // from below its threshold to at or above it; for example, 2.98 + 0.05 = 3.03 crosses 3 and
    // triggers SetUp once.
    mElapsed += Time.deltaTime;

    // The branches are chained with else-if, so a single long frame that crosses two thresholds,
    // say from 2.5 to 9, runs only the earlier step, and the later step never fires after that.
    if (prevElapsed < WAIT_FOR_SET_UP && WAIT_FOR_SET_UP <= mElapsed) {
      // IabHelper SetUp(WAIT_FOR_SET_UP)
      Iab.SetUp(this, Base64PubKey);
    }
    else if (prevElapsed < WAIT_FOR_QUERY_INVENTORY && WAIT_FOR_QUERY_INVENTORY <= mElapsed) {
      // QueryInventory(WAIT_FOR_QUERY_INVENTORY)
      Iab.QueryInventory();
    }
    else if (prevElapsed < WAIT_FOR_PURCHASE && WAIT_FOR_PURCHASE <= mElapsed) {
      // Purchase(WAIT_FOR_PURCHASE)
      if (ItemType == DemoItemType.SUBSCRIPTION) {
        // Subscription items use the separate subscription flow, and every other item type goes
        // through the regular purchase flow, with the same payload in both cases.
        Iab.LaunchSubscriptionPurchaseFlow(ItemId, mPayload);
      }
      else {
        Iab.LaunchPurchaseFlow(ItemId, mPayload);
      }
    }
    else if (prevElapsed < WAIT_FOR_CONSUME && WAIT_FOR_CONSUME <= mElapsed) {
      // 消費
      if (ItemType == DemoItemType.PRODUCT) {
        // Only PRODUCT items are consumed, so for the other item types the 18-second step does
        // nothing.
        Iab.Consume(ItemId);
      }
    }
  }

  // IabHelperCallback の実装
  public void OnIabSetupFinished(IabResult result) {
    Debug.Log("OnIabSetupFinished " + result);
  }

  public void OnIabQueryInventoryFinished(IabResult result, IabInventory inventory) {
    Debug.Log("OnIabQueryInventoryFinished " + result + ", " + inventory);
  }

  public void OnIabQuerySkuDetailsFinished(IabResult result, Dictionary<string, IabSkuDetails> skuDetailsDictionary) {
    Debug.Log("OnIabQuerySkuDetailsFinished " + result);
    foreach (var skuDetailsKey in skuDetailsDictionary.Keys) {
      Debug.Log(skuDetailsKey + " : " + skuDetailsDictionary[skuDetailsKey]);
    }
  }

  public void OnIabPurchaseFinished(IabResult result, IabPurchase purchase) {
    Debug.Log("OnIabPurchaseFinished " + result + ", " + purchase);
  }

  public void OnIabSubscriptionPurchaseFinished(IabResult result, IabPurchase purchase) {
    Debug.Log("OnIabSubscriptionPurchaseFinished " + result + ", " + purchase);
  }

  public void OnIabConsumeFinished(IabResult result, IabPurchase purchase) {
    Debug.Log("OnIabConsumeFinished " + result + ", " + purchase);
  }

  public void OnIabError(string action, string message) {
    Debug.Log("OnIabError " + action + ", " + message);
  }
}
