using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Animates each sacrificed card into the fusion machine one after another, then pushes the
/// collection UI forward.
/// </summary>
public class TrainingAnimation : MonoBehaviour 
{
	public TweenForUi cardsTween;
	public RectTransform cardStartingPositionAndAngle;
	public RectTransform cardsMaskPlaceHolder;
	public GameObject TrainingFusionFxPlaceholder;
	public GameObject TrainingFusionFxPrefab;
	public GameObject TrainingAnimationUnderlay;
	public GameObject CardPrefab;
	public bool IsPlaying;
	
	public List<CardData> cardsToSacrifice = new List<CardData>();
	/// <summary>
	/// Capacity 2 fixes how many fusion effect instances exist; they are reused in turn so one can
	/// still be running when the next card arrives.
	/// </summary>
	private List<GameObject> trainingFusionFxList = new List<GameObject>(2);

	public float particleSystemActivationTime = 0.4f;

	// Card End position Z values
	private float zPos_3_4 = 2550.0f;
	/// <summary>
	/// Depth per aspect ratio keeps the detailed card drawn behind the info panel.
	/// </summary>
	private float zPos_9_16 = 4750.0f;
	private float zPos_Other = 3500.0f;
		
	void Start()
	{
		// Determine the depth of the card anim end position based on screen ratio
		// This is needed so that the detailed card is displayed properly behind
		// the info panel.
		if ( UIUtil.IsScreenRatio_3_4() )
		{
			Vector3 pos = this.cardsTween.endTransform.position;
			pos.z = this.zPos_3_4;
			this.cardsTween.endTransform.position = pos;
		}
		else if ( UIUtil.IsScreenRatio_9_16() )
		{
			Vector3 pos = this.cardsTween.endTransform.position;
			pos.z = this.zPos_9_16;
			this.cardsTween.endTransform.position = pos;
		}
		else
		{
			Vector3 pos = this.cardsTween.endTransform.position;
			pos.z = this.zPos_Other;
			this.cardsTween.endTransform.position = pos;
		}

		if ( TrainingFusionFxPrefab != null && Singleton<PerformanceManager>.Instance.CanPlayParticleFX() )
		{
			// Loops over Capacity, not Count, because the list starts empty.
			for ( int i = 0; i < trainingFusionFxList.Capacity; i++ )
			{
				// Instantiate the instances
				GameObject fusionFxGao = GameObject.Instantiate( TrainingFusionFxPrefab ) as GameObject;
				fusionFxGao.transform.parent = TrainingFusionFxPlaceholder.transform;
				fusionFxGao.SetActive( false );
				trainingFusionFxList.Add( fusionFxGao );

			} // for-loop trainingFusionFxList.Capacity
		}


	} // Start() method

	void Update()
	{
	}

	public IEnumerator TrainingAnimation_Coroutine()
	{
		// Callers can poll IsPlaying to wait for the whole sequence, including the final frame
		// below.
		this.IsPlaying = true;

		// Play sound for the duration of the fusion animation
		Singleton<AudioManager>.Instance.PlaySound( AudioManager.SoundKey.FuseBGLoop, true );

		// Move the training anim in front of everything else on the collection panel
		transform.SetAsLastSibling();

		// Index used for round-robbin:ing the two fx instances in the trainingFusionFxList
		int fxIndex = 0;

		// Animate each sacrificed card to the fusion instrument
		for ( int i = 0; i < cardsToSacrifice.Count; i++ )
		{
			Debug.Log( "card " + i );

			GameObject gao = GameObject.Instantiate( CardPrefab ) as GameObject;
		
			gao.transform.SetParent( this.cardsMaskPlaceHolder, false );
			gao.transform.SetAsLastSibling();

			gao.transform.position = this.cardStartingPositionAndAngle.transform.position;
			gao.transform.rotation = this.cardStartingPositionAndAngle.transform.rotation;

			CollectionCard collectionCard = gao.GetComponent<CollectionCard>();
			collectionCard.CardData = cardsToSacrifice[i];
			collectionCard.SetSelected(false);

			// Copy all supplied tween params to this new cards' tween component
			var tweenType = this.cardsTween.GetType();
			// Reflection copies every public field from the template tween, so each card gets the
			// same settings without sharing the template's state.
			var copyTween = gao.AddComponent( tweenType );
			System.Reflection.FieldInfo[] tweenFields = tweenType.GetFields();
			
			foreach ( System.Reflection.FieldInfo tweenField in tweenFields )
			{
				tweenField.SetValue( copyTween, tweenField.GetValue( this.cardsTween ) );
			}

			// Animate the card
			TweenForUi cardTween = gao.GetComponent<TweenForUi>();			
			cardTween.SetAtStart();
			cardTween.Animate();


			// Wait until card has reached the instrument
			yield return new WaitForSeconds( this.particleSystemActivationTime );
			
			// Sound - fusion sound effect
			Singleton<AudioManager>.Instance.PlaySound( AudioManager.SoundKey.FuseElectric, false );

			// Particle feedback for the card being sucked into fusion machine
			if ( fxIndex < trainingFusionFxList.Count )
			{
				// Shut down fx instance if it's already running.
				if ( trainingFusionFxList[fxIndex].activeSelf )
				{
					// Deactivating first restarts an instance still playing from two cards
					// earlier.
					trainingFusionFxList[fxIndex].SetActive( false );
				}
				trainingFusionFxList[fxIndex].SetActive( true );
				fxIndex = ( fxIndex + 1 ) % trainingFusionFxList.Capacity;
			}

			// Rest of the card tween
			yield return new WaitForSeconds( cardTween.animationDuration - this.particleSystemActivationTime );

			// Remove the card at the end
			GameObject.Destroy( gao );

		} // <--- for loop

		this.TrainingAnimationUnderlay.SetActive( true );
		Singleton<AudioManager>.Instance.StopSound( AudioManager.SoundKey.FuseBGLoop );

		// Play some tween on this game object to make the collection UI move forward when cards
		// are pulled in.
		GetComponent<TweenForUi>().Animate();

		// Make sure the tween is complete before one hides the animation underlay
		yield return new WaitForSeconds( 0.5f );		
		this.TrainingAnimationUnderlay.SetActive( false );

		// Somehow Unity doesn't play the animation when building, starting
		// Game then stopping immediately. Building and activating it again
		// shows the animation. I know this is hackish but I'm tired of seeing this
		// bug!
		yield return null;

		this.IsPlaying = false;

	} // IEnumerator TrainingAnimation_Coroutine()


	public IEnumerator TrainingAnimationPart2_Coroutine()
	{

		yield return null;
	}

} // TrainingAnimation : MonoBehaviour
