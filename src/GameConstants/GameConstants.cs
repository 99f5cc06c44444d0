namespace GameConstants
{
	/// <summary>
	/// League classes above the first (class 1), by class id.
	/// </summary>
	public enum ClassType
	{
		wind = 2,
		shovel,
		sword,
		archer,
		magician,
		futurx,
		guardian,
		evolved,
	}

	/// <summary>
	/// Value of the character animator's "AnimState" parameter.
	/// </summary>
	public enum ModelAnimationState
	{
		NORMAL,
		DOWN,
	}
}
