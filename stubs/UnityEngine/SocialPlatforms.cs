// Part of the stand-in for the Unity engine: the UnityEngine.SocialPlatforms namespace the game imports (nothing from it is called; a type keeps the namespace).
namespace UnityEngine.SocialPlatforms
{
	public enum UserScope { }
}
