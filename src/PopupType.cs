/// <summary>
/// Names of the popups; each MenuPopupLoader and MenuPopup carries one.
/// </summary>
public enum PopupType
{
	Loading,
	Notification,
	Downloading,
	Transition,
	Options,
	OptionsGameplay,
	ConfirmQuitRace,
	CardDetail,
	SortCards,
	Cup,
	DailyReward,
	RateUs,
	FriendOvertaken,
	TournamentReward,
	CouponReward
}
