/*
 * Hooks this object into the offer-wall plugin: on Android it attaches the current thread to the
 * JVM and initializes the plugin in test mode, registers point and error handlers in Awake and
 * removes them in OnDisable. The handlers only log; LauchOfferBoard opens the wall with the GUID
 * set through SetUserGuid and an empty scenario.
 */
using UnityEngine;

public class MetapsOfferBoard : MonoBehaviour
{
    // アプリ固有のAppIDを指定する
    private string applicationId = "YOUR_METAPS_APP_ID";
    private string endUserId = "testEndUserId";

    private string scenario = string.Empty;

    private string infoLabel = string.Empty;
    //ユーザGUID
    private string userGuid_ = string.Empty;

    void Start()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Plugin calls go through JNI, which needs the calling thread attached to the VM.
            AndroidJNI.AttachCurrentThread();
        }
        Debug.Log("///////////////////////////////////////////Initialization");
        MetapsPluginAndroid.Initialize(applicationId, false, MetapsPluginAndroid.SdkModeTest());
    }

    void Awake()
    {
        // EventHandlerの設定
        MetapsPluginAndroid.retrievePoints += MetapsRetrivePoints;
        MetapsPluginAndroid.finalizeOfferOnError += MetapsFinalizeOfferOnError;
    }

    void OnDisable()
    {
        // EventHandlerの解除
        Debug.Log("OnDisable");
        MetapsPluginAndroid.retrievePoints -= MetapsRetrivePoints;
        MetapsPluginAndroid.finalizeOfferOnError -= MetapsFinalizeOfferOnError;
    }

    public void MetapsRetrivePoints(int points, MetapsPluginAndroid.Offer offer)
    {
        Debug.Log("Points retrieved " + points + " from " + offer.AppName);
    }

    public void MetapsFinalizeOfferOnError(MetapsPluginAndroid.Offer offer)
    {
        Debug.Log("Error with " + offer.AppName);
    }

    public void SetUserGuid(string userGuid)
    {
        this.userGuid_ = userGuid;
    }

    public void LauchOfferBoard()
    {
        // Uses whatever GUID was last set; an empty string if SetUserGuid was never called.
        MetapsPluginAndroid.LaunchOfferWall(userGuid_, scenario);
    }
}
