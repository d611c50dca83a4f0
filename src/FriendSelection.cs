using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Before a race, lists the friends whose leader card can join the team. Picking one makes it the
/// selected friend and opens the race intro of the gameplay screen in place of this list.
/// </summary>
public class FriendSelection : MonoBehaviour
{
	private static FriendSelection instance;
	public static FriendSelection Instance { get { return instance; } private set { instance = value; } }

	[HideInInspector]
	public MenuScreen_TrialGameplay MenuScreenTrialGameplay;
	public FriendsViewPopulator friendsViewPopulator;
	public TweenForUi tween;

	/// <summary>
	/// Help highlights for the first tutorial race, and for the second one.
	/// </summary>
	public List<MenuHelp.GameObjects> ObjectToDisplayInHelp = new List<MenuHelp.GameObjects>();
	public List<MenuHelp.GameObjects> ObjectToDisplayInHelp2 = new List<MenuHelp.GameObjects>();

	protected void Awake()
	{
		Instance = this;
	}

	protected void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public virtual void Start()
	{
		UpdateFriendScrollView();
	}

	public void AnimateToDisplay()
	{
		if (tween != null)
		{
			tween.Animate();
		}
	}

	public void UpdateFriendScrollView()
	{
		friendsViewPopulator.PopulateWithList(new ArrayList(Singleton<GameDataManager>.Instance.PlayerData.GetAvailableFriends()));
	}

	/// <summary>
	/// In the tutorial races, picking the friend is the step the help waits for.
	/// </summary>
	public void FriendSelected(PlayerData friend)
	{
		Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend = friend;
		if (Singleton<GameDataManager>.Instance.TournamentPlayed == null
			&& (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1 || Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2))
		{
			HelpManager.Instance.TutoClicked();
		}
		MenuScreenTrialGameplay.LoadIntroScreen();
		Destroy(gameObject);
	}
}
