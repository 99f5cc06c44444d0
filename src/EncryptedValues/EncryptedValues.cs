namespace EncryptedValues
{
	/// <summary>
	/// Battle sound effects; a member's name is the clip name given to GameManager.PlaySFX.
	/// </summary>
	public enum Se_Battle
	{
		Kengo_027,
		Kengo_029,
	}
}
