/// <summary>
/// What an equipment skill corrects; EquipSkillType derives it from the skill type ID.
/// </summary>
public enum SkillTarget
{
	None,
	ShortWord, MiddleWord, LongWord,
	Hiragana, Katakana, Kanji, Symbol,
	ShortWordDmg, MiddleWordDmg, LongWordDmg,
	FlashReset, FlashFix,
	MyWordBookEx, EquipWordBookEx, CompanionWordBookEx, CopyCompanion,
	EvenWord, OddWord, EvenWordDmg, OddWordDmg,
	Word4, Word5, Word6, Word7, Word8, Word9, Word10,
	WordDmg4, WordDmg5, WordDmg6, WordDmg7, WordDmg8, WordDmg9, WordDmg10,
	MyWordBook, MyWordBookDmg, EquipWordBook, EquipWordBookDmg,
	CompanionWordBook, CompanionWordBookDmg, HistoryBook,
	Chain, ChainDmg, ShortChain, MiddleChain, LongChain,
	Reset, Speed, Button, ExMax, ExDelta, Time, Reflect, N, Freeze, Over, Under,
}
