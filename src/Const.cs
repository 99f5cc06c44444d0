/// <summary>
/// Item codes. A cost may be given as a type code (0 gem, 1 coin, 2 battle-coin recovery) or as
/// an item id.
/// </summary>
public static class Const
{
	public static class ItemType
	{
		public const int STONE = 0;
		public const int COIN = 1;
		public const int AP_RECOVER = 2;
	}

	public static class ItemId
	{
		public const int COIN = 20001;
		public const int STONE = 20002;
		public const int AP_RECOVER = 20003;
		public const int SEAL_DROP_RATE_UP = 20005;
		public const int SEAL_EXP_UP = 20006;
	}
}
