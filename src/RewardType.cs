/// <summary>
/// What a reward gives; None, the default, gives nothing.
/// </summary>
public enum RewardType
{
	None,
	SoftCurrency,
	HardCurrency,
	Energy,
	Card,
	NormalGacha,
	SuperGacha,
	HyperGacha
}
