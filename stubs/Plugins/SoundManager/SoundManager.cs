// Stand-in for the sound-manager audio plugin (sound effects): nothing is heard here; the volume is
// kept, playing and stopping do nothing.
using UnityEngine;

public static class SoundManager
{
	public static float Volume { get; private set; } = 1f;

	public static void SetVolume(float volume)
	{
		Volume = volume;
	}

	public static void PlaySFX(AudioClip clip, bool looping = false, float delay = 0f, float volume = 1f) { }

	public static void PlaySFX(GameObject source, AudioClip clip) { }

	public static void StopSFX() { }
}
