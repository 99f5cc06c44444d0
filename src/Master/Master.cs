namespace Master
{
	/// <summary>
	/// Values the master-data tables hold as numbers.
	/// </summary>
	public static class Tables
	{
		/// <summary>
		/// The sex column of equipment: 0 male, 1 female, 2 for both.
		/// </summary>
		public enum SexList
		{
			Male,
			Female,
			None,
		}
	}
}
