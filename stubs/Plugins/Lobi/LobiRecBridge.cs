// Stand-in for the Lobi screen-recording SDK bridge: recording is not supported here; calls only log.
using UnityEngine;

namespace Kayac.Lobi.SDK
{
	public static class LobiRecBridge
	{
		public enum LiveWipeStatus { None }

		public static bool IsSupported() { return false; }
		public static void SetMicEnable(bool on) { }
		public static void SetLiveWipeStatus(LiveWipeStatus status) { }
		public static void SetPreventSpoiler(bool on) { }
		public static void SetCapturePerFrame(int frames) { }
		public static void StartCapturing() { Debug.Log("Lobi (stand-in): StartCapturing, not supported"); }
		public static void StopCapturing() { Debug.Log("Lobi (stand-in): StopCapturing"); }
		public static void PresentLobiPost(string title, string description, long score, string metaJson) { Debug.Log("Lobi (stand-in): post '" + title + "', no video"); }
		public static void PresentLobiPlay() { Debug.Log("Lobi (stand-in): play, no videos"); }
	}
}
