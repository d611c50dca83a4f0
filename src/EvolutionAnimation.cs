using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Easing;

/// <summary>
/// Drives the evolution sequence in stages: selection flash, shaking with fade to white, the merge
/// tween, then post and rarity effects. Each coroutine destroys its own effect object;
/// CleanupAssets removes whatever is left if a sequence is cut short.
/// </summary>
public class EvolutionAnimation : MonoBehaviour
{
	#region Public functions

	// Evolution animation
	private float evoStartFxDuration = 2.0f;
	public GameObject DetailedCardPrefab;

	// Card to Evolve
	public GameObject EvoSelectFxPrefab;
	public GameObject EvoStartFxPrefab;
	public RectTransform EvoStartFxPlaceholder;
	GameObject startFxGao = null;
	public TweenForUi EvolveAnimTween;

	// Card to Sacrifice
	public TweenForUi SacrificeAnimTween;

	// Card Evolved
	public GameObject EvoEndFxPrefab;
	public RectTransform EvoEndFxPlaceholder;
	GameObject endFxGao = null;
	public GameObject EvoPostFxPrefab;
	GameObject postFxGao = null;

	// Card Background for evolved card
	public List<GameObject> LCardBgPrefab = new List<GameObject>();

	// Fade To White Animation
	public GameObject EvoAnimMask;
	float fadeToWhiteStartTime = 1.5f;
	float fadeToWhiteDuration = 0.5f;

	// Evolution view
	private EvolutionView evoView;
	#endregion

	#region Public methods

	/// <summary>
	/// Must be called before StartEvoAnim_Coroutine or EndEvoAnim_Coroutine, which both read cards
	/// and data from this view.
	/// </summary>
	public void SetEvolutionView( EvolutionView view )
	{
		evoView = view;
	}

	// Return all objects except Particle System
	public void CleanupAssets()
	{
		// Stops every sound, not just the fusion loop, so an interrupted sequence leaves no
		// looping audio.
		Singleton<AudioManager>.Instance.StopAllSounds();
		UnityEngine.UI.Image fadeToWhiteMask = EvoAnimMask.GetComponent<UnityEngine.UI.Image>();
		fadeToWhiteMask.enabled = false;

		// Each field stays set after its object is destroyed, so the null checks also cover
		// effects that were never created because particle effects were off.
		if ( startFxGao != null )
		{
			DestroyImmediate( startFxGao );
		}
		if ( endFxGao != null )
		{
			DestroyImmediate( endFxGao );
		}
		if ( postFxGao != null )
		{
			DestroyImmediate( postFxGao );
		}
	}

	#endregion


	#region Private functions

	// Animate for card selection
	public IEnumerator PlayCardSelectedFx()
	{
		GameObject selectFxGao = null;
		if ( EvoSelectFxPrefab != null && Singleton<PerformanceManager>.Instance.CanPlayParticleFX() )
		{
			selectFxGao = GameObject.Instantiate( EvoSelectFxPrefab ) as GameObject;
			selectFxGao.transform.parent = EvoStartFxPlaceholder;
			selectFxGao.transform.localPosition = Vector3.zero;
		}

		// The selection effect lives for a fixed 0.8 seconds regardless of its prefab's own
		// length.
		yield return new WaitForSeconds( 0.8f );

		// Card Selection graphics need to end here before started coroutine below
		// destroys it so don't remove destruction of the instantiated card fx!
		if ( selectFxGao != null )
		{
			DestroyImmediate( selectFxGao );
		}

	} // PlayCardSelectedFx()
	

	public IEnumerator StartEvoAnim_Coroutine()
	{
		// Cleared first so a stale reference from an earlier run is never destroyed twice.
		startFxGao = null;

		if ( EvoStartFxPrefab != null && Singleton<PerformanceManager>.Instance.CanPlayParticleFX() )
		{
			startFxGao = GameObject.Instantiate( EvoStartFxPrefab ) as GameObject;
			startFxGao.transform.parent = EvoStartFxPlaceholder;
			startFxGao.transform.localPosition = Vector3.zero;
		}

		// Cards shaking
		evoView.CollectionCardToEvolve.SetShakingState( true );
		evoView.CollectionCardToSacrifice.SetShakingState( true );

		// Sound
		Singleton<AudioManager>.Instance.PlaySound( AudioManager.SoundKey.FuseBGLoop, true );

		// Fade To White Animation..
		yield return new WaitForSeconds( fadeToWhiteStartTime );
		// Started without waiting, so the fade runs over the last 0.5 s while this coroutine keeps
		// counting its own 2 s.
		StartCoroutine( DoFadeToWhiteAnim_Coroutine( 0.0f, 1.0f, fadeToWhiteDuration ) );

		// Total time with the cards shaking is fadeToWhiteStartTime + evoStartFxDuration, 1.5 +
		// 2.0 = 3.5 s; the white mask is fully opaque from 2.0 s onward and hides the stop.
		yield return new WaitForSeconds( this.evoStartFxDuration );

		if ( startFxGao != null )
		{
			DestroyImmediate( startFxGao );
		}

		// Card shaking stop
		evoView.CollectionCardToEvolve.SetShakingState( false );
		evoView.CollectionCardToSacrifice.SetShakingState( false );

	} // StartEvoAnim_Coroutine()


	// Animation that is played when an evolution has taken place at the 
	// cost of another card.
	public IEnumerator EndEvoAnim_Coroutine()
	{
		// Make duplicates
		GameObject cardToEvolve = GameObject.Instantiate( DetailedCardPrefab ) as GameObject;
		// Both copies use the detailed prefab and are parented under the tween objects, so the
		// tweens move the copies rather than the deck cards.
		GameObject cardToSacrifice = GameObject.Instantiate( DetailedCardPrefab ) as GameObject;
		
		RectTransform cardToEvolveTransform = ( cardToEvolve.transform ) as RectTransform;
		cardToEvolveTransform.SetParent( this.EvolveAnimTween.transform, false );

		RectTransform cardToSacrificeTransform = ( cardToSacrifice.transform ) as RectTransform;
		cardToSacrificeTransform.SetParent( this.SacrificeAnimTween.transform, false );

		DetailCollectionCard detailCardToEvolve = cardToEvolve.GetComponent<DetailCollectionCard>();
		DetailCollectionCard detailCardToSacrifice = cardToSacrifice.GetComponent<DetailCollectionCard>();
		
		detailCardToEvolve.CardData = evoView.CardDataToEvolve;
		detailCardToSacrifice.CardData = evoView.CardDataToSacrifice;

		detailCardToEvolve.InfoBox.gameObject.SetActive( false );
		detailCardToSacrifice.InfoBox.gameObject.SetActive( false );
		detailCardToSacrifice.SetSelected( false );

		// Fade To White Animation..
		// From card E and S to card R
		StartCoroutine( DoFadeToWhiteAnim_Coroutine( 1.0f, 0.0f, fadeToWhiteDuration ) );
		// Waits 0.3 s of the 0.5 s fade before the end effect spawns, so it appears while the mask
		// is still partly white.
		yield return new WaitForSeconds( fadeToWhiteDuration - 0.2f );

		// Evo end particle FX
		if ( Singleton<PerformanceManager>.Instance.CanPlayParticleFX() )
		{
			// Unlike the start effect, there is no null check on EvoEndFxPrefab, so it must be
			// assigned whenever particle effects are allowed.
			endFxGao = GameObject.Instantiate( EvoEndFxPrefab ) as GameObject;
			endFxGao.transform.parent = EvoEndFxPlaceholder;
			endFxGao.transform.localPosition = Vector3.zero;
		}

		// Tween

		this.EvolveAnimTween.endTransform = this.EvoEndFxPlaceholder;
		// Both cards fly to the same end point, where the end effect sits.
		this.SacrificeAnimTween.endTransform = this.EvoEndFxPlaceholder;
		
		this.EvolveAnimTween.SetAtStart();
		this.EvolveAnimTween.Animate();
		
		this.SacrificeAnimTween.SetAtStart();
		this.SacrificeAnimTween.Animate();
		
		float evolveAnimDuration = this.EvolveAnimTween.animationDuration;
		yield return new WaitForSeconds( evolveAnimDuration );
		

		// Fade To White Animation..
		// From card R to original card E
		float fadeInDuration = 0.2f; // fast :)
		// A fast flash in and out, 0.2 s each, hides the swap from the temporary copies to the
		// real evolved card destroyed just below.
		StartCoroutine( DoFadeToWhiteAnim_Coroutine( 0.0f, 1.0f, fadeInDuration ) );
		yield return new WaitForSeconds( fadeInDuration );
		StartCoroutine( DoFadeToWhiteAnim_Coroutine( 1.0f, 0.0f, 0.2f ) );

		Singleton<AudioManager>.Instance.StopSound( AudioManager.SoundKey.FuseBGLoop );

		// Remove temporary animation cards
		DestroyImmediate( cardToEvolve );
		DestroyImmediate( cardToSacrifice );

		if ( endFxGao != null )
		{
			DestroyImmediate( endFxGao );
		}

	} // EndEvoAnim_Coroutine()


	// Animation when card has been evolved. Sit back long enough to see the
	// actual rarity change.
	public IEnumerator PostEvoAnim_Coroutine()
	{
		// The 5 s wait lets the rarity change be seen before the post effect plays.
		yield return new WaitForSeconds( 5.0f );

		// Post end particle FX
		if ( Singleton<PerformanceManager>.Instance.CanPlayParticleFX() )
		{
			postFxGao = GameObject.Instantiate( EvoPostFxPrefab ) as GameObject;
			postFxGao.transform.parent = EvoEndFxPlaceholder;
			postFxGao.transform.localPosition = Vector3.zero;
		}

		yield return new WaitForSeconds( 2.0f );

		if ( postFxGao != null )
		{
			DestroyImmediate( postFxGao );
		}
	} // PostEvoAnim_Coroutine()


	// This animation is only played for cards that has been evolved and card
	// has changed rarity
	public IEnumerator CardEvolved_Coroutine( Transform placeholder, CardRarity rarity )
	{
		// Show adequate Card evolve anim
		GameObject fxGao = null;
		if ( Singleton<PerformanceManager>.Instance.CanPlayParticleFX() )
		{
			// Returns null for a rarity not in the switch, and Instantiate would then fail, so
			// every rarity shown here needs a case.
			GameObject cardFxPrefab = GetEvolvedCardFx( rarity );
			fxGao = GameObject.Instantiate( cardFxPrefab ) as GameObject;
			fxGao.transform.parent = placeholder;
			fxGao.transform.localPosition = Vector3.zero;
		}
		// Sound
		Singleton<AudioManager>.Instance.PlaySound( AudioManager.SoundKey.FuseElectric, false );
				
		yield return new WaitForSeconds( 1.0f );

		// Applause!
		Singleton<AudioManager>.Instance.PlaySound( AudioManager.SoundKey.Applause, false );
		yield return new WaitForSeconds( 2.0f );

		if ( fxGao != null )
		{
			DestroyImmediate( fxGao );
		}

	} // CardEvolved_Coroutine()

	/// <summary>
	/// Requires LCardBgPrefab to hold at least four entries in the order Bronze, Silver, Gold,
	/// Legendary.
	/// </summary>
	GameObject GetEvolvedCardFx( CardRarity rarity )
	{
		GameObject cardFxGao = null;
		switch ( rarity )
		{
			case CardRarity.Common:
			case CardRarity.Uncommon:
			case CardRarity.Rare:
				{
					cardFxGao = LCardBgPrefab[0]; // Bronze
				}
				break;
				
			case CardRarity.Super_Rare:
			case CardRarity.Ultra_Rare:
				{
					cardFxGao = LCardBgPrefab[1]; // Silver
				}
				break;
				
			case CardRarity.Epic:
				{
					cardFxGao = LCardBgPrefab[2]; // Gold
				}
				break;
				
			case CardRarity.Legendary:
				{
					cardFxGao = LCardBgPrefab[3]; // Legendary
				}
				break;
		}
		return cardFxGao;
	}


	// Scene transition to white animation
	IEnumerator DoFadeToWhiteAnim_Coroutine( float startAlpha, float endAlpha, float animDuration )
	{
		UnityEngine.UI.Image animMaskImage = EvoAnimMask.GetComponent<UnityEngine.UI.Image>();
		animMaskImage.enabled = true;

		float elapsedTime = 0f;
		float alphaValue = 0;
		// A zero or negative duration skips the loop, leaving the mask enabled at its previous
		// colour.
		while( elapsedTime < animDuration )
		{
			// Clamping makes the last step land exactly on ratio 1, so the final alpha equals
			// endAlpha.
			elapsedTime = Mathf.Clamp( elapsedTime + Time.deltaTime, 0, animDuration);
			float ratio = elapsedTime / animDuration;
			float newLerpValue = Quartic.easeIn(ratio);
			alphaValue = Mathf.Lerp ( startAlpha, endAlpha, newLerpValue);
			animMaskImage.color = new Color( 1, 1, 1, alphaValue );
			yield return null;
		}

		// Only a fade that ends at 0 turns the mask off; fading in leaves it enabled for the next
		// fade out.
		if ( alphaValue == 0.0f )
		{
			animMaskImage.enabled = false;
		}
	}


	#endregion

}
