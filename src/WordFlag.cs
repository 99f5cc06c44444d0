/// <summary>
/// Bits of WordInfo.flag: the word books that held a said word (as PlayerVs.GetWordFlag sets them).
/// </summary>
public enum WordFlag
{
	EQUIP = 1,
	COMPANION = 2,
	WORD_BOOK = 4,
}
