/// <summary>
/// Card rarities from the most common up; the value indexes the progression and gacha tables.
/// </summary>
public enum CardRarity
{
	Common,
	Uncommon,
	Rare,
	Super_Rare,
	Ultra_Rare,
	Epic,
	Legendary
}
