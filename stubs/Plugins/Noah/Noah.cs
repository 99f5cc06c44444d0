// Stand-in for the Noah ad/offer SDK (namespace NoahUnity): each call logs a line; connect and GUID
// succeed, there is never an offer, the offer dialog and the banner report "closed". Answers reach
// every live NoahHandlerInterface component on the main thread in the next frame, as JSON text.
using UnityEngine;

namespace NoahUnity
{
	public interface NoahHandlerInterface
	{
		void OnConnect(string arg);
		void OnGUID(string arg);
		void OnOffer(string arg);
		void OnBannerView(string arg);
	}

	public class Noah
	{
		public enum Orientation { Portrait, Landscape }
		public enum BannerSize { PHONE_320_50, TABLET_728_90 }
		public enum BannerEffect { NONE, IN_OUT_ANIMATION }
		public enum ResultState { UNCONNECTED, ERROR, SUCCESS, COMMIT_OVER, OK, CLOSE, CHANGE, NOT_ENOUGH_POINT, CANCEL }

		static readonly Noah instance = new Noah();
		public static Noah Instance { get { return instance; } }

		public static ResultState ConvertResultState(int result)
		{
			return (ResultState)result;
		}

		static void Log(string s)
		{
			Debug.Log("Noah (stand-in): " + s);
		}

		static void Answer(System.Action<NoahHandlerInterface, string> call, ResultState state)
		{
			string json = "{\"result\":\"" + (int)state + "\"}";
			EngineLoop.Post(() => {
				foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>()) {
					var h = mb as NoahHandlerInterface;
					if (h != null) { call(h, json); }
				}
			});
		}

		public void SetDebugMode(bool on) { }

		public void Connect(string consumerKey, string secretKey, string actionId)
		{
			Log("Connect");
			Answer((h, a) => h.OnConnect(a), ResultState.SUCCESS);
		}

		public void SetGUID(string guid)
		{
			Log("SetGUID " + guid);
			Answer((h, a) => h.OnGUID(a), ResultState.SUCCESS);
		}

		public bool GetOfferFlag()
		{
			return false;
		}

		public void Offer(string guid, Orientation orientation)
		{
			Log("Offer: nothing offered");
			Answer((h, a) => h.OnOffer(a), ResultState.CLOSE);
		}

		public Vector2 GetBannerSize(BannerSize size)
		{
			return size == BannerSize.TABLET_728_90 ? new Vector2(728, 90) : new Vector2(320, 50);
		}

		public void ShowBannerView(BannerSize size, float x, float y)
		{
			Log("ShowBannerView: no banner");
			Answer((h, a) => h.OnBannerView(a), ResultState.CLOSE);
		}

		public void SetBannerEffect(BannerEffect effect) { }

		public void CloseBanner() { Log("CloseBanner"); }

		public void Commit(string actionId) { Log("Commit " + actionId); }

		public void Suspend() { }

		public void Resume() { }

		public void Close() { }
	}
}
