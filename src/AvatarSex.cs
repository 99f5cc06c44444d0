/// <summary>
/// Values of PlayerVs.AvatarVs.Sex.
/// </summary>
public static class AvatarSex
{
	public const int Male = (int)Master.Tables.SexList.Male;
	public const int Female = (int)Master.Tables.SexList.Female;
}
