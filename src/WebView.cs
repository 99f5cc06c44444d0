/*
 * A static front end for the WebViewObject component on the "common" GameObject. Each call looks
 * the component up again, then loads a URL or a locally written HTML file, sets margins and shows
 * the view, or forwards mail and sound-touch requests.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Collections.Generic;

public class WebView : MonoBehaviour
{
	private static WebViewObject webViewObject = null;
	/// <summary>
	/// Browse and BrowseTemporary push to it and ClearHistory empties it; BrowseBack never pops it.
	/// </summary>
	private static Stack<string> browseHistory_ = new Stack<string>();

	public static void Validate()
	{
		webViewObject = GameObject.Find("common").GetComponent<WebViewObject>();
	}

	public static WebViewObject GetInstance()
	{
		return webViewObject;
	}

	public static void BrowseTemporary(string htmlString, string fileName, bool overwrite, int left, int top, int right, int bottom)
	{
		Validate();

		// The file lives under persistentDataPath. Without overwrite, an existing file is shown as
		// it is.
		string pathStr = Application.persistentDataPath + "/" + fileName;
		if (overwrite || !File.Exists(pathStr))
		{
			StreamWriter sw = new StreamWriter(pathStr, false, Encoding.UTF8);
			sw.WriteLine(htmlString);
			sw.Close();
		}

		GetInstance().LoadURL("file://" + pathStr);
		// Files ending in "_blank.html" are shown but not pushed to the history.
		if (!pathStr.EndsWith("_blank.html"))
		{
			browseHistory_.Push("file://" + pathStr);
		}
		GetInstance().SetMargins(left, top, right, bottom);
		GetInstance().SetVisibility(true);
	}

	public static void Browse(string url, int left = 100, int top = 100, int right = 100, int bottom = 100)
	{
		Validate();

		GetInstance().LoadURL(url);
		browseHistory_.Push(url);
		GetInstance().SetMargins(left, top, right, bottom);
		GetInstance().SetVisibility(true);
	}

	public static int BrowseBack(int left = 100, int top = 100, int right = 100, int bottom = 100)
	{
		Validate();

		GetInstance().GoBack();
		// Always returns 1, and its margin parameters are unused.
		return 1;
	}

	public static void ClearHistory()
	{
		browseHistory_.Clear();
	}

	public static void SendMail(string mailTo, string subject, string mailBody)
	{
		Validate();
		GetInstance().SendMail(mailTo, subject, mailBody);
	}

	public static void SendSST(string data)
	{
		Validate();
		GetInstance().PlaySSTouch(data);
	}

	public static void RecvSST(int timeout)
	{
		Validate();

		System.Action<string> oneButton = (data) =>
		{
			MessageDialog.OneButton("SSTouch", data, "OK");
			MusicPlayer.SetVolume(100);
		};

		// The timeout argument is ignored; 60 is always passed.
		GetInstance().StartSSTouch(60, oneButton);	// timeoutは未対応
	}


	// Use this for initialization
	void Start()
	{
	}
	// Update is called once per frame
	void Update()
	{
	}
}
