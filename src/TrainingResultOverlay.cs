/*
 * Shows the stat and level gains after training and plays a "level up" label animation.
 * SetTrainingResultOverlay labels each positive gain as "(+n)" and hides the rest.
 * PlayLevelUpAnim_Coroutine swoops the label in, shows particles, then swoops it out and hides it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TrainingResultOverlay : MonoBehaviour
{
	public Text Sprint;
	public Text Climb;
	public Text Ride;
	public Text Stunt;
	public Text Lvl;
	
	public TweenForUi LevelUpAnimTween;
	public ParticleSystem LevelUpParticleSystem;
	private CardData animCardData;
	private float xpGain;
	
	// Level up anim durations
	private float labelAnimInDuration = 0.5f;
	private float labelAnimOutDuration = 0.25f;
	
	void Start()
	{
		Text lvlUpText = LevelUpAnimTween.gameObject.GetComponent<Text>();
		lvlUpText.text = Localization.Get ( "LEVEL_UP" );
	}
	
	public void SetAnimCardData( CardData data )
	{
		// Builds a separate CardData from just the static data rather than keeping the caller's
		// object.
		animCardData = new CardData( data.StaticData );
	}
	
	public void SetXpGain( float xp )
	{
		xpGain = xp;
	}
	
	public IEnumerator PlayLevelUpAnim_Coroutine()
	{
		// Level up text swoop in
		LevelUpAnimTween.animationDuration = labelAnimInDuration;
		LevelUpAnimTween.Animate();
		
		
		Text levelUpText = ( LevelUpAnimTween.GetComponent<Text>() );
		// The particle box is scaled to 1.2 times the label's preferred width by 50 high; a width
		// of 200 becomes 240.
		float width = levelUpText.preferredWidth * 1.2f;
		LevelUpParticleSystem.transform.localScale = new Vector3( width, 50.0f, 0 );
		
		// Particles start only once the in-tween has run its full 0.5 seconds; the label then
		// stays for 1 second before reversing over 0.25 seconds.
		yield return new WaitForSeconds( labelAnimInDuration );
		LevelUpParticleSystem.gameObject.SetActive( true );

		yield return new WaitForSeconds( 1.0f );
		
		
		// Level up text swoop out
		LevelUpAnimTween.animationDuration = labelAnimOutDuration;
		LevelUpAnimTween.AnimateReversed();
		
		yield return new WaitForSeconds( labelAnimOutDuration );
		
		HideLevelUp();
	}
	
	public void HideLevelUp()
	{
		LevelUpAnimTween.gameObject.SetActive( false );
	}
	
	/// <summary>
	/// lvlGained defaults to 0, so a call with four values hides Lvl; for example, sprintGained 3
	/// shows "(+3)", while 0 or a negative gain hides Sprint.
	/// </summary>
	public void SetTrainingResultOverlay (int sprintGained, int climbGained, int rideGained, int stuntGained, int lvlGained = 0)
	{
		if(sprintGained > 0)
		{
			Sprint.text = string.Format ("(+{0})", sprintGained);
			Sprint.gameObject.SetActive(true);
		}
		else
		{
			Sprint.gameObject.SetActive(false);
		}

		if(climbGained > 0)
		{
			Climb.text = string.Format ("(+{0})", climbGained);
			Climb.gameObject.SetActive(true);
		}
		else
		{
			Climb.gameObject.SetActive(false);
		}
		
		if(rideGained > 0)
		{
			Ride.text = string.Format ("(+{0})", rideGained);
			Ride.gameObject.SetActive(true);
		}
		else
		{
			Ride.gameObject.SetActive(false);
		}

		if(stuntGained > 0)
		{
			Stunt.text = string.Format ("(+{0})", stuntGained);
			Stunt.gameObject.SetActive(true);
		}
		else
		{
			Stunt.gameObject.SetActive(false);
		}
		
		if(lvlGained > 0)
		{
			Lvl.text = string.Format ("(+{0})", lvlGained);
			Lvl.gameObject.SetActive(true);
		}
		else
		{
			Lvl.gameObject.SetActive(false);
		}
	}
}
