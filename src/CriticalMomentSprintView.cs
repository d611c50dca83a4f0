/*
 * Drives the critical-moment UI: it moves the player and foe cards into its own holders and labels
 * the stat being contested. It also shows a speed gauge whose arrow and highlighted segment follow
 * a 0–1 fraction, and a tutorial layer with an animated hand. Call SetCards before
 * SetCriticalMomentType and the bonus calls, which use the stored cards. HideAccelerateUI puts the
 * cards back under their saved parents and positions. Start measures the arrow's circle from the
 * scene layout, so SetGaugePosition depends on Start having run.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CriticalMomentSprintView : MonoBehaviour
{
	public enum GaugePart
	{
		White1,
		Yellow1,
		Green,
		Yellow2,
		White2
	}

	public GameObject ResultTitle;
	
	public RectTransform playerCardHolder;
	public RectTransform foeCardHolder;
	
	public Text ResultTitleText;
	public Text ResultSubtitleText;
	private Transform oldPlayerTransfrom;
	private Transform oldFoeTransfrom;

	private Vector3 oldPlayerPosition;
	private Vector3 oldFoePosition;

	private CardRepresentationForBattle foeCard;
	private CardRepresentationForBattle playerCard;

	private CardData.StatType statType;

	public Color sprintColor;
	public Color climbColor;
	public Color wheelColor;
	public Color rollColor;
	
	public RectTransform SpeedGaugeArrow;
	public RectTransform SpeedGaugeCenter;

	public ImageSwitcher WhiteGauge1;
	public ImageSwitcher YellowGauge1;
	public ImageSwitcher GreenGauge;
	public ImageSwitcher YellowGauge2;
	public ImageSwitcher WhiteGauge2;
	public GameObject GaugeContainer;

	private Vector2 speedArrowCircleCenter;
	private float speedArrowCircleRadius;

	/// <summary>
	/// Gauge sections as fractions of the sweep. GetGaugePart reads the x values as lower bounds
	/// and Yellow2's y as the last upper bound.
	/// </summary>
	public Vector2 SpeedGagueYellowSection1 = new Vector2(0.575f, 0.675f);
	public Vector2 SpeedGagueGreenSection = new Vector2(0.675f, 0.76f);
	public Vector2 SpeedGagueYellowSection2 = new Vector2(0.76f, 0.855f);

	public GameObject TutoLayerContainer;
	public GameObject TutoHand;

	private Coroutine TutoHandCoroutine;

	public void SetCards(CardRepresentationForBattle _playerCard, CardRepresentationForBattle _foeCard)
	{
		this.foeCard = _foeCard;
		this.playerCard = _playerCard;
		this.playerCard.cardDataForTrial.SetUsable(true);
		this.playerCard.AdaptDisplayToUsability(0);
		// The original parent and local position are saved so HideAccelerateUI can restore the
		// cards after they move into the holders.
		this.oldPlayerTransfrom = _playerCard.transform.parent;
		this.oldFoeTransfrom = _foeCard.transform.parent;
		this.oldPlayerPosition = _playerCard.transform.localPosition;
		this.oldFoePosition = _foeCard.transform.localPosition;
		_playerCard.gameObject.SetActive(true);
		_foeCard.gameObject.SetActive(true);
		_playerCard.transform.SetParent(this.playerCardHolder);
		_foeCard.transform.SetParent(this.foeCardHolder);

		_foeCard.transform.localPosition = _playerCard.transform.localPosition = Vector3.zero;

	}

	public void SetCriticalMomentType(CardData.StatType statType)
	{
		this.statType = statType;
		this.ResultTitleText.text = Localization.Get("CM_CRITICAL");
		// Stat types without a case keep the previous subtitle text and colour.
		switch (this.statType)
		{
			case CardData.StatType.SPRINTER:
				this.ResultSubtitleText.text = Localization.Get("CM_SPRINT");
				ResultSubtitleText.color = sprintColor;
				break;
			
			case CardData.StatType.CLIMBER:
				this.ResultSubtitleText.text = Localization.Get("CM_CLIMBING");
				ResultSubtitleText.color = climbColor;
				break;
			
			case CardData.StatType.ROULEUR:
				this.ResultSubtitleText.text = Localization.Get("CM_ROULEUR");
				ResultSubtitleText.color = rollColor;
				break;
			
			case CardData.StatType.BAROUDEUR:
				this.ResultSubtitleText.text = Localization.Get("CM_BAROUDEUR");
				ResultSubtitleText.color = wheelColor;
				break;
		}

		this.playerCard.HighlightOneStat(statType);
		this.foeCard.HighlightOneStat(statType);
	}

	public void ApplyPlayerBonus(int bonus)
	{
		this.playerCard.ApplyCriticalMomentOffset(this.statType, bonus);
	}

	public void ApplyFoeBonus(int bonus)
	{
		this.foeCard.ApplyCriticalMomentOffset(this.statType, bonus);
	}

	public void HideAccelerateUI()
	{
		this.foeCard.transform.SetParent(this.oldFoeTransfrom);
		this.playerCard.transform.SetParent(this.oldPlayerTransfrom);

		this.foeCard.transform.localPosition = this.oldFoePosition;
		this.playerCard.transform.localPosition = this.oldPlayerPosition;

		// Only the foe card is hidden; the player card stays active under its original parent.
		this.foeCard.gameObject.SetActive(false);
		this.ResultTitle.SetActive(false);
	}


	// New UI

	private void Start()
	{
		speedArrowCircleCenter = SpeedGaugeCenter.localPosition;
		// The radius is the arrow's distance from the gauge centre as laid out in the scene.
		speedArrowCircleRadius = Vector2.Distance(speedArrowCircleCenter, SpeedGaugeArrow.localPosition);
	}

	private void Internal_SetActive(ImageSwitcher image, bool active)
	{
		// Index 0 shows the part's sprite; -1 is passed for every part that is not the selected
		// one.
		image.SetSprite(active ? 0 : -1);
	}

	private void SetActive(ImageSwitcher gaguePart)
	{
		// Only the part equal to gaguePart gets index 0; all the others get -1.
		Internal_SetActive(WhiteGauge1, WhiteGauge1 == gaguePart ? true : false);
		Internal_SetActive(YellowGauge1, YellowGauge1 == gaguePart ? true : false);
		Internal_SetActive(GreenGauge, GreenGauge == gaguePart ? true : false);
		Internal_SetActive(YellowGauge2, YellowGauge2 == gaguePart ? true : false);
		Internal_SetActive(WhiteGauge2, WhiteGauge2 == gaguePart ? true : false);
	}

	IEnumerator SpeedGagueTest(float time)
	{
		float t = 0;
		while (true)
		{
			// Wraps time so the arrow sweeps from 0 to 1 every time seconds, endlessly, until the
			// coroutine is stopped.
			t = (t + Time.deltaTime) % time;
			SetGaugePosition(t / time);
			yield return null;
		}
	}

	public void SetGaugeVisible(bool visible)
	{
		GaugeContainer.SetActive(visible);
	}

	public GaugePart GetGaugePart(float fraction)
	{
		// At the boundaries, 0.675 counts as Yellow1 and 0.76 as Yellow2. For example, 0.7 falls
		// through to Green and 0.9 to White2.
		if (fraction < SpeedGagueYellowSection1.x)
		{
			return GaugePart.White1;
		}
		else if (fraction <= SpeedGagueGreenSection.x)
		{
			return GaugePart.Yellow1;
		}
		else if (fraction < SpeedGagueYellowSection2.x)
		{
			return GaugePart.Green;
		}
		else if (fraction <= SpeedGagueYellowSection2.y)
		{
			return GaugePart.Yellow2;
		}
		else
		{
			return GaugePart.White2;
		}
	}

	public void SetGaugePosition(float fraction, bool updateGaugeColors = true)
	{
		// Rotation of the arrow
		float angle = Mathf.LerpAngle(190, 60, fraction);

		// The angle goes from 190 down to 60 degrees. With x = -r·cos and y = r·sin, fraction 0
		// puts the arrow about (0.98r, -0.17r) from the centre and fraction 1 at about (-0.5r,
		// 0.87r).
		float angleRad = angle * Mathf.Deg2Rad;

		float offsetX = -speedArrowCircleRadius * Mathf.Cos(angleRad);
		float offsetY = speedArrowCircleRadius * Mathf.Sin(angleRad);

		SpeedGaugeArrow.localPosition = speedArrowCircleCenter + new Vector2(offsetX, offsetY);


		// The arrow sprite turns from 70 to 210 degrees in step with its position along the arc.
		float rot = Mathf.LerpAngle(70, 210, fraction);
		SpeedGaugeArrow.localRotation = Quaternion.Euler(0, 0, rot);

		// Color handling
		if(updateGaugeColors)
		{
			// Each part lights the image on the mirrored side: White1 lights WhiteGauge2, Yellow1
			// lights YellowGauge2, and Green lights GreenGauge.
			switch (this.GetGaugePart(fraction))
			{
				case GaugePart.White1:
					SetActive(WhiteGauge2);
					break;
				case GaugePart.Yellow1:
					SetActive(YellowGauge2);
					break;
				case GaugePart.Green:
					SetActive(GreenGauge);
					break;
				case GaugePart.Yellow2:
					SetActive(YellowGauge1);
					break;
				case GaugePart.White2:
					SetActive(WhiteGauge1);
					break;
			}
		}
	}

	public void ShowTutorial()
	{
		TutoLayerContainer.SetActive(true);
	}

	public void ShowTutorialHand()
	{
		TutoHand.SetActive(true);
		TutoHandCoroutine = StartCoroutine(HandAnimationCoroutine());
	}


	private IEnumerator HandAnimationCoroutine()
	{
		var offset = new Vector3(-30, 20);

		// The hand moves 30 right and 20 down from its starting spot over one second, then jumps
		// back and repeats.
		var to = TutoHand.transform.localPosition - offset;
		var from = TutoHand.transform.localPosition;

		while (true)
		{
			float t = 0.0f;

			while (t < 1.0f)
			{
				t += Time.deltaTime;
				TutoHand.transform.localPosition = Vector3.Lerp(from, to, t);
				yield return null;
			}
		}
	}

	public void HideTutorial()
	{
		TutoLayerContainer.SetActive(false);
		if (TutoHandCoroutine != null)
		{ 
			// The hand loop is stopped before hiding; otherwise the coroutine would keep moving
			// the hidden hand.
			StopCoroutine(TutoHandCoroutine); 
		}
		TutoHand.SetActive(false);
	}
}
