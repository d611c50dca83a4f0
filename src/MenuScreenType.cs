/// <summary>
/// Names of the menu screens; each MenuScreenLoader and MenuScreen carries one.
/// </summary>
public enum MenuScreenType
{
	None,
	Login,
	ErrorOBB,
	HubMain,
	SoloMode,
	SoloModeStageSelection,
	LevelSelection,
	TrialGameplay,
	SoloResult,
	CollectionMain,
	Gacha,
	Shop,
	MessageMain,
	RedeemCoupon,
	MultiMode,
	MultiModeFirstTime,
	MultiplayerOpponentSelection,
	MultiplayerGameplay,
	MultiplayerResult,
	MultiLeaderboard,
	MultiRewards
}
