/*
 * Shows a card's name, four stat values and artwork on a UI card, and loads that artwork in one of
 * three sizes. Assigning CardData drives the flow: it refreshes the stat texts, loads the image,
 * and then calls three virtual hooks that subclasses fill in for rarity art, the family icon and
 * the selection overlay. The two LoadImage overloads start coroutines that read from a local PNG
 * or an asset bundle. The coroutine, request, bundleRequest and www fields hold the load in
 * progress, so a new request can stop and release the previous one before starting its own.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Collections.Generic;

public abstract class BaseCollectionCard : MonoBehaviour
{
	public enum CardSize
	{
		S,
		M,
		XL
	}
	/// <summary>
	/// Upper bound for the numeric fallback in the static LoadImageFromResources: once the stepped
	/// id passes this value, the search stops and falls back to "001".
	/// </summary>
	private const int maxCardId = 96;
	
	public Text CardName;
	public Image CardImage;
	public Text SprinterStat;
    public Text ClimberStat;
    public Text RouleurStat;
    public Text BaroudeurStat;
	public Image FamilyIcon;

	public ImageDownloadable CardImageDownloadable;
	
	[Header("Animation")]
	public Shaking ShakingFX;

	/// <summary>
	/// Picks the Resources subfolder to load from. For XL it also decides that the image goes
	/// through CardImageDownloadable instead of CardImage.
	/// </summary>
	public CardSize Size = CardSize.XL;

	/// <summary>
	/// Hold the load currently in progress, so LoadImage can stop the coroutine, lower request
	/// priorities and dispose the WWW before starting another load.
	/// </summary>
	protected Coroutine loadingCoroutine;
	protected ResourceRequest request;
	protected AssetBundleRequest bundleRequest;
	protected WWW www;

	/// <summary>
	/// The last image and bundle requested. LoadImage compares against them to skip repeat
	/// requests, and the bundle download callback uses them to drop results that are no longer
	/// wanted.
	/// </summary>
	protected string imageName;
	protected string bundleName;

	protected CardData cardData;
	/// <summary>
	/// Assigning null stores null but leaves every UI element showing the previous card. Stats and
	/// image are set before the hooks run, and the hooks then read cardData.
	/// </summary>
	public virtual CardData CardData
	{
		get
		{
			return cardData;
		}

		set
		{
			cardData = value;

			if (cardData != null)
			{
				UpdateStatsValue();

				// An XL card loads through the instance overload, which writes into
				// CardImageDownloadable's target and leaves CardImage alone. Other sizes write
				// into CardImage directly from Resources.
				if (Size == CardSize.XL)
				{
					LoadImageFromResources(cardData.ImageName, Size);
				}
				else
				{
					LoadImageFromResources(ref CardImage, cardData.ImageName, Size);
				}

				SetCardSpecificAssets();

				CardName.text = cardData.CardName;
				SetFamilyIcon();
				SetSelected();
			}
		}
	}

    /// <summary>
    /// Shows GetTrueStat for each type and needs cardData to be set. Call it again to undo any
    /// preview made by SetStatValue or AddStatValue.
    /// </summary>
    public void UpdateStatsValue()
    {
        SprinterStat.text = cardData.GetTrueStat(CardData.StatType.SPRINTER).ToString();
        ClimberStat.text = cardData.GetTrueStat(CardData.StatType.CLIMBER).ToString();
        RouleurStat.text = cardData.GetTrueStat(CardData.StatType.ROULEUR).ToString();
        BaroudeurStat.text = cardData.GetTrueStat(CardData.StatType.BAROUDEUR).ToString();
    }

    /// <summary>
    /// Writes a display value without changing cardData. A StatType outside the four cases leaves
    /// every text unchanged.
    /// </summary>
    public void SetStatValue(CardData.StatType type, float value)
    {
		switch (type) {

		case CardData.StatType.SPRINTER:
			SprinterStat.text = value.ToString();
			break;
		case CardData.StatType.CLIMBER:
			ClimberStat.text = value.ToString();
			break;
		case CardData.StatType.BAROUDEUR:
			BaroudeurStat.text = value.ToString();
			break;
		case CardData.StatType.ROULEUR:
			RouleurStat.text = value.ToString();
			break;
		}
    }

	/// <summary>
	/// Previews a bonus on top of the true stat without storing it. For example, a true stat of 40
	/// with addedValue 5 shows "45".
	/// </summary>
	public void AddStatValue(CardData.StatType type, float addedValue)
	{
		float statValue = cardData.GetTrueStat(type);
		
		switch(type)
		{
			
			case CardData.StatType.SPRINTER:
				SprinterStat.text = (statValue + addedValue).ToString();
				break;
			case CardData.StatType.CLIMBER:
				ClimberStat.text = (statValue + addedValue).ToString();
				break;
			case CardData.StatType.BAROUDEUR:
				BaroudeurStat.text = (statValue + addedValue).ToString();
				break;
			case CardData.StatType.ROULEUR:
				RouleurStat.text = (statValue + addedValue).ToString();
				break;
		}
	}

	protected IEnumerator LoadTexture(string name)
	{
		// The load runs at high priority. LoadImage drops the priority to 0 if this load is
		// cancelled.
		request = Resources.LoadAsync("test/" + name, typeof(Sprite));
		request.priority = 100;
		yield return request;
		Sprite myImage = request.asset as Sprite;
		CardImage.sprite = myImage;
		CardImage.color = Color.white;
	}
	
	protected IEnumerator LoadTextureFromBundle(string name, string bundleName)
	{
		// Builds a file URL to the bundle in streaming assets. Version 1 is passed both here and
		// to the download below.
		string path = "file://" + Application.streamingAssetsPath + "/" + bundleName + ".unity3d";
		AssetBundle bundle = AssetBundleManager.GetAssetBundle(path, 1);
		
		if(bundle != null)
		{
			bundleRequest = bundle.LoadAssetAsync(name);
			bundleRequest.priority = 100;
			yield return bundleRequest;
			Texture2D myImage = bundleRequest.asset as Texture2D;
			// The sprite covers the whole texture with a centred pivot. Setting the colour to
			// white makes visible the image that LoadImage had cleared to transparent.
			CardImage.sprite = Sprite.Create(myImage, new Rect(0, 0, myImage.width, myImage.height), new Vector2(0.5f, 0.5f));
			CardImage.color = Color.white;
		}
		else
		{
			// Downloads a missing bundle, then reruns this coroutine to load the asset from it, unless
			// another image was asked for meanwhile.
			StartCoroutine(AssetBundleManager.DownloadAssetBundle(path, 1, delegate(AssetBundle thisBundle)
			{
				if (name == imageName && bundleName == this.bundleName)
				{
					loadingCoroutine = StartCoroutine(LoadTextureFromBundle(name, bundleName));
				}
				return;
			}));
		}
	}
	
	/// <summary>
	/// Prefers a PNG named after the image in persistentDataPath. Otherwise it reads from the Test
	/// folder under streaming assets.
	/// </summary>
	protected IEnumerator LoadTextureFromFile(string name)
	{
        string dataPath = Application.persistentDataPath + "/" + name + ".png";
        if (File.Exists(dataPath))
        {
            string texturePath = "file://" + dataPath;
            www = new WWW(texturePath);
			www.threadPriority = ThreadPriority.Normal;
            yield return www;
            Texture2D myImage = www.texture;
            CardImage.sprite =  Sprite.Create(myImage, new Rect(0, 0, myImage.width, myImage.height), new Vector2(0.5f, 0.5f));
            CardImage.color = Color.white;
        }
        else
        {
            string texturePath = Application.streamingAssetsPath + "/Test/" + name + ".png";
            
            // Adds the file scheme only when the streaming assets path is not already a URL.
            // Otherwise WWW would receive a plain path.
            if(!texturePath.Contains("://"))
            { 
                texturePath = "file://" + texturePath; 
            }
            
            www = new WWW(texturePath);
            yield return www;
			Texture2D myImage = www.texture;
			CardImage.sprite = Sprite.Create(myImage, new Rect(0, 0, myImage.width, myImage.height), new Vector2(0.5f, 0.5f));
			CardImage.color = Color.white;
        }
	}
	
	/// <summary>
	/// Does nothing when the same name is asked for again. Otherwise it blanks the card at once, so
	/// the old art never shows under the new name.
	/// </summary>
	public void LoadImage(string name)
	{
		if (name != imageName)
		{
			imageName = name;
			CardImage.sprite = null;
			CardImage.color = Color.clear;
			
			// Cancels any earlier load: the coroutine is stopped, pending requests are
			// de-prioritised, the WWW is disposed, and unused assets are unloaded before the new
			// coroutine starts.
			if (loadingCoroutine != null)
			{
				StopCoroutine(loadingCoroutine);
				
				if (request != null)
				{
					request.priority = 0;
					request = null;
				}
				else if (bundleRequest != null)
				{
					bundleRequest.priority = 0;
					loadingCoroutine = null;
				}
				
				if (www != null)
				{
					www.threadPriority = ThreadPriority.Low;
					www.Dispose();
					www = null;
				}
				
				Resources.UnloadUnusedAssets();
			}

			loadingCoroutine = StartCoroutine(LoadTextureFromFile(name));
		}
	}
		
	/// <summary>
	/// Same as the single-argument overload, but it reloads when either the name or the bundle
	/// changes, and it loads from the bundle.
	/// </summary>
	public void LoadImage(string name, string bundle)
	{
		if (name != imageName || bundleName != bundle)
		{
			imageName = name;
			bundleName = bundle;
			CardImage.sprite = null;
			CardImage.color = Color.clear;
			
			if (loadingCoroutine != null)
			{
				StopCoroutine(loadingCoroutine);
				
				if (request != null)
				{
					request.priority = 0;
					request = null;
				}
				else if (bundleRequest != null)
				{
					bundleRequest.priority = 0;
					loadingCoroutine = null;
				}
				
				if (www != null)
				{
					www.Dispose();
					www = null;
				}
				
				Resources.UnloadUnusedAssets();
			}

            loadingCoroutine = StartCoroutine(LoadTextureFromBundle(imageName, bundleName));
        }
	}
    
    /// <summary>
    /// Looks for CardImages/&lt;size&gt;/&lt;name&gt;. If that sprite is absent and the name is
    /// numeric, it retries with the number plus 3 formatted to three digits. For example, "7" is
    /// tried as "010", then "013", and so on, while the number stays at or below maxCardId. A
    /// non-numeric name, or one that runs past the limit, ends on "001". If "001" is absent too,
    /// the image keeps its current sprite.
    /// </summary>
    public static void LoadImageFromResources(ref Image img, string name, CardSize size)
	{
        Sprite sprite = Resources.Load<Sprite>("CardImages/" + size.ToString() + "/" + name);
        if (sprite != null)
        {
            img.sprite = sprite;
            
        }
        else
        {
            int card_number = 0;
            if (int.TryParse(name, out card_number))
            {
                card_number += 3;
                if (card_number <= maxCardId)
                {
                    name = string.Format("{0:000}", card_number);
                    LoadImageFromResources(ref img, name, size);
                    return;
                }
                
            }
            
            sprite = Resources.Load<Sprite>("CardImages/" + size.ToString() + "/" + "001");
            if (sprite != null)
            {
                img.sprite = sprite;
            }
        }
        
        Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Shows the M-size local art straight away and stores it as the default sprite. It then asks
	/// the downloadable to fetch the sized image under the id name_size, for example "012_XL".
	/// Without a downloadable it only unloads unused assets.
	/// </summary>
	public void LoadImageFromResources(string name, CardSize size)
	{
		if (CardImageDownloadable != null)
		{
			LoadImageFromResources(ref CardImageDownloadable.TargetImage, name, CardSize.M);
			CardImageDownloadable.DefaultSprite = CardImageDownloadable.TargetImage.sprite;
			string imageUrl = "http://cards-static.example/images/cards/" + size.ToString().ToLowerInvariant() + "/" + name + ".png";
			CardImageDownloadable.SetDownload(imageUrl, name + "_" +  size.ToString());
		}

		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// With no ShakingFX, this does nothing.
	/// </summary>
	public void SetShakingState(bool enableShaking)
	{
		if(ShakingFX != null)
		{
			if(enableShaking)
			{
				// Medians are captured only when shaking goes from off to on. Enabling again while
				// already shaking keeps the earlier rest pose, which disabling then restores.
				if(!ShakingFX.enabled)
				{
					ShakingFX.SetMediansFromAnimatedTransform();
				}
				
				ShakingFX.enabled = true;
			}
			else
			{
				ShakingFX.enabled = false;
				ShakingFX.SetAnimatedTransformFromMedians();
			}
		}
	}

	/// <summary>
	/// Hooks called by the CardData setter after the image load; empty here.
	/// </summary>
	protected virtual void SetCardSpecificAssets()
	{
	}

	protected virtual void SetFamilyIcon()
	{
	}

	protected virtual void SetSelected()
	{
	}

	public abstract void OnClick();
}
