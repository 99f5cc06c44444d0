/*
 * Waits for the main Google Play expansion (OBB) file and then loads the "common" scene from it.
 * Start does nothing if no expansion path is available. If the main file is already present, Start
 * starts loadLevel directly; if not, it requests the download first. loadLevel polls for the file
 * every half second, opens it once, and loads the scene only if there is no error.
 */
using System.Collections;
using UnityEngine;

public class GooglePlaySplitDownloader : MonoBehaviour {
	private string expPath;

	private string logtxt;
	private bool alreadyLogged = false;
	private bool downloadStarted = false;

	public GooglePlaySplitDownloader() {
	}

	private void log(string t) {
		logtxt += (t + "\n");
		print("MYLOG " + t);
	}

	void Start() {
		// get the path, will return null if not initialized
		expPath = GooglePlayDownloader.GetExpansionFilePath();
		if(expPath == null) {
			return;
		}

		// get the objects
		string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		string patchPath = GooglePlayDownloader.GetPatchOBBPath(expPath);

		// if already downloaded, will set to build scene
		if(!alreadyLogged) {
			alreadyLogged = true;

			log("expPath = " + expPath);
			log("Main = " + mainPath);
			if(mainPath != null) {
				// Logs only the part of the main path that comes after expPath.
				log("Main = " + mainPath.Substring(expPath.Length));
			}
			
			if(mainPath != null) {
				StartCoroutine(loadLevel());
			}
		}

		// or if not working, initialize the downloader
		if(mainPath == null) {
			GooglePlayDownloader.FetchOBB();
			StartCoroutine(loadLevel());
			log("Start download");
		}
	}

	protected IEnumerator loadLevel() {
		string mainPath;
		// Checks every 0.5 s until the main file appears. A file that is already present is still
		// seen only after the first wait.
		do {
			yield return new WaitForSeconds(0.5f);
			mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			log("waiting mainPath " + mainPath);

		}
		while(mainPath == null);


		// Guards against a second coroutine opening the file again.
		if(!downloadStarted) {
		downloadStarted = true;

		    string uri = "file://" + mainPath;
		    log("downloading " + uri);

		    WWW www = WWW.LoadFromCacheOrDownload(uri, 0);

		    yield return(www);

		    if(www.error != null) {
		        log("wwww error " + www.error);
		    }
		    else {
		        Application.LoadLevel("common");
		    }
		}

	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
}
