/// <summary>
/// The three gacha stacks; the value is the row of the gacha tables.
/// </summary>
public enum GachaType
{
	NORMAL_GACHA,
	SUPER_GACHA,
	HYPER_GACHA
}
