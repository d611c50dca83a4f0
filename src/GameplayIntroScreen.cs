using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Intro of a race: the stage, its itinerary of card battles, the player's four deck cards, the
/// friend's card and the other friends' cards to pick from, and a progress bar while the race map
/// loads. The play button tells the gameplay screen, which moves the cards and the itinerary into
/// the race.
/// </summary>
public class GameplayIntroScreen : MonoBehaviour
{
	public delegate void OnPlayButtonClicked();
	public event OnPlayButtonClicked onPlayButtonClicked;

	[Header("Stage")]
	public Text LevelName;
	public Text LevelDistance;
	public Image TopImage;
	public MultipleImageFiller Stars;
	public Image progressBar;
	public Button PlayButton;
	public TweenForUi tween;

	[Header("Itinerary")]
	public RectTransform ItinaryParent;
	public GameObject ItinaryStepPrefab;

	[Header("Cards")]
	public GameObject cardRepresentationForBattlePrefab;
	public RectTransform playerCardPlaceholder1_leader;
	public RectTransform playerCardPlaceholder2;
	public RectTransform playerCardPlaceholder3;
	public RectTransform playerCardPlaceholder4;
	public RectTransform friendCardPlaceholder;
	public GameplayFriendCardPopulator friendCardPopulator;

	[HideInInspector]
	public CardRepresentationForBattle playerCardRepresentation1_leader;
	[HideInInspector]
	public CardRepresentationForBattle playerCardRepresentation2;
	[HideInInspector]
	public CardRepresentationForBattle playerCardRepresentation3;
	[HideInInspector]
	public CardRepresentationForBattle playerCardRepresentation4;
	[HideInInspector]
	public CardRepresentationForBattle friendCardRepresentation;

	void Start()
	{
		StartBase();
	}

	/// <summary>
	/// Lays out the player's deck, the leader first, the selected friend's leader card and the other
	/// friends' cards.
	/// </summary>
	protected void StartBase()
	{
		playerCardRepresentation1_leader = PrepareDeckCard(0, playerCardPlaceholder1_leader);
		playerCardRepresentation2 = PrepareDeckCard(1, playerCardPlaceholder2);
		playerCardRepresentation3 = PrepareDeckCard(2, playerCardPlaceholder3);
		playerCardRepresentation4 = PrepareDeckCard(3, playerCardPlaceholder4);
		SetFriend(Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend);
		// The cards of the friends that may replace the selected one; a friend already used is not offered.
		if (friendCardPopulator != null)
		{
			friendCardPopulator.PopulateWithList(new ArrayList(Singleton<GameDataManager>.Instance.PlayerData.GetAvailableFriends().FindAll(f => !f.alreadyUsedToday)));
		}
	}

	private CardRepresentationForBattle PrepareDeckCard(int indexInDeck, RectTransform placeholder)
	{
		List<CardData> cards = Singleton<GameDataManager>.Instance.PlayerData.Deck.Cards;
		if (indexInDeck >= cards.Count || cards[indexInDeck] == null)
		{
			return null;
		}
		return PrepareCard(cards[indexInDeck], placeholder, indexInDeck == 0);
	}

	private CardRepresentationForBattle PrepareCard(CardData cardData, RectTransform placeholder, bool leader)
	{
		GameObject cardGO = Instantiate(cardRepresentationForBattlePrefab);
		RectTransform cardRT = cardGO.GetComponent<RectTransform>();
		cardRT.SetParent(placeholder);
		cardRT.anchoredPosition3D = Vector3.zero;
		cardRT.localEulerAngles = Vector3.zero;
		cardRT.localScale = Vector3.one;

		CardRepresentationForBattle card = cardGO.GetComponent<CardRepresentationForBattle>();
		CardDataForTrial cardDataForTrial = card.cardDataForTrial;
		if (cardDataForTrial == null)
		{
			cardDataForTrial = cardGO.AddComponent<CardDataForTrial>();
		}
		cardDataForTrial.InitWithCardData(cardData);
		cardDataForTrial.SetLeader(leader);
		card.InitWithCardDataForTrial(cardDataForTrial, true);
		return card;
	}

	private void SetFriend(PlayerData friend)
	{
		if (friend == null || friend.GetLeaderCard() == null)
		{
			return;
		}
		CardData friendCard = friend.GetLeaderCard();
		friendCard.isFriendCard = true;
		if (friendCardRepresentation != null)
		{
			Destroy(friendCardRepresentation.gameObject);
		}
		friendCardRepresentation = PrepareCard(friendCard, friendCardPlaceholder, false);
	}

	/// <summary>
	/// A friend picked from the intro's own friend cards replaces the selected one.
	/// </summary>
	public void FriendClicked(FriendCardParentForSelection fcpfs)
	{
		Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend = fcpfs.GetFriendData();
		SetFriend(fcpfs.GetFriendData());
	}

	/// <summary>
	/// One step per card battle of the race, showing the stat it is fought on.
	/// </summary>
	public void SetItinary()
	{
		CardBattleConfiguration[] configurations = TrialController.Instance.CardBattleConfigurations;
		for (int i = 0; i < configurations.Length; i++)
		{
			GameObject stepGO = Instantiate(ItinaryStepPrefab);
			stepGO.transform.SetParent(ItinaryParent, false);
			ItinaryStep step = stepGO.GetComponent<ItinaryStep>();
			switch (configurations[i].battleStat)
			{
				case CardData.StatType.SPRINTER: step.StepImage.sprite = step.SprintSprite; break;
				case CardData.StatType.CLIMBER: step.StepImage.sprite = step.ClimbSprite; break;
				case CardData.StatType.ROULEUR: step.StepImage.sprite = step.WheelSprite; break;
				case CardData.StatType.BAROUDEUR: step.StepImage.sprite = step.StuntSprite; break;
			}
		}
	}

	public void SetLevelDistance(float km)
	{
		LevelDistance.text = km.ToString("0.") + " km";
	}

	public void SetLevelNameFromGameData()
	{
		LevelName.text = Localization.Get(Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.StageName);
	}

	public void SetTopImageFromGameData()
	{
		TopImage.sprite = Resources.Load<Sprite>("RaceImages/" + Singleton<GameDataManager>.Instance.SelectedRace.RaceStaticData.RaceImage);
	}

	public void SetStars()
	{
		Stars.SetFillAmount(Singleton<GameDataManager>.Instance.PlayerData.StarsForStage_Float(Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.Id));
	}

	/// <summary>
	/// The race can start only once everything is loaded.
	/// </summary>
	public void SetLoadCompletion(float completion)
	{
		progressBar.fillAmount = completion;
		if (PlayButton != null)
		{
			PlayButton.interactable = completion >= 1f;
		}
	}

	/// <summary>
	/// Called by the play button.
	/// </summary>
	public void PlayButtonClicked()
	{
		if (onPlayButtonClicked != null)
		{
			onPlayButtonClicked();
		}
	}

	public void AnimateToDisplay()
	{
		gameObject.SetActive(true);
		if (tween != null)
		{
			tween.Animate();
		}
	}

	public void AnimateFromDisplay()
	{
		if (tween != null)
		{
			tween.AnimateReversed();
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
