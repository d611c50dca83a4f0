/*
 * Shows a URL in an embedded UniWebView over the menus, or hands it to the system browser when it
 * matches none of the listed substrings. LoadUrl replaces any existing view, hides the ad banner
 * and plays the menu transition that deactivates the screens layer. DismissWebView reverses those
 * steps and destroys the view. The view's load, close and message events lead back into the same
 * external-URL check and dismissal. The web cache is cleared when the stored day differs from
 * today.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Linq;

public class WebViewManager : Singleton<WebViewManager> {

	private GameObject webViewGo;

	public GameObject ScreensLayer;
	public CanvasGroup ScreensCanvasGroup;
	public GenericMenuTransition MenuTransition;

	#region public properties
	public GameObject WebViewGo{
		get{
			return this.webViewGo;
		}
	}
	#endregion

	#region things that unity calls
	public void Start(){

		// Inspector references are looked up by tag only when left empty; LoadUrl repeats these
		// lookups in case the objects did not exist yet at Start.
		if(this.ScreensLayer == null)
		{
			this.ScreensLayer = GameObject.FindGameObjectWithTag("ScreensLayer");
		}

		if(this.MenuTransition == null)
		{
			this.MenuTransition = GameObject.FindGameObjectWithTag("MenuTransition").GetComponent<GenericMenuTransition>();
		}

		if(this.ScreensLayer != null)
		{
			this.ScreensCanvasGroup = this.ScreensLayer.gameObject.GetComponent<CanvasGroup>();
		}
	}
	#endregion

	#region public method
	public void LoadUrl(string url){

		if(this.ShouldOpenExternalUrl(url))
		{
			this.DismissWebView();
			Application.OpenURL(url);
			return;
		}

		if(this.ScreensLayer == null)
		{
			this.ScreensLayer = GameObject.FindGameObjectWithTag("ScreensLayer");
		}

		if(this.MenuTransition == null)
		{
			this.MenuTransition = GameObject.FindGameObjectWithTag("MenuTransition").GetComponent<GenericMenuTransition>();
		}

		if(this.ScreensLayer != null)
		{
			this.ScreensCanvasGroup = this.ScreensLayer.gameObject.GetComponent<CanvasGroup>();
		}

		// Only one view exists at a time; any previous one is destroyed before the new one is
		// built.
		if(this.webViewGo != null){
			GameObject.Destroy(this.webViewGo);
		}

		// Hide the banner
		Singleton<AdsManager>.Instance.HideBanner();

		this.webViewGo = new GameObject();
		UniWebView webview = this.webViewGo.AddComponent<UniWebView>();

		// Only the localized news link gets the profile ID appended, and only when the current
		// profile has one.
		if(url == Localization.Get("HTTP_LINK_NEWS") && !string.IsNullOrEmpty(Singleton<BelviniaManager>.Instance.CurrentProfile.ID))
		{
			url += "?pid=" + Singleton<BelviniaManager>.Instance.CurrentProfile.ID;
		}

		webview.url = url;

		if(CleanCacheNeeded())
		{
			webview.CleanCache();
		}

		webview.Show();
		webview.bouncesEnable = true;
		webview.insets = new UniWebViewEdgeInsets(10, 10, 10, 10);
		webview.zoomEnable = true;
		webview.Load();

		webview.OnLoadBegin += this.OnLoadBegin;
		webview.OnWebViewShouldClose += this.OnWebViewShouldClose;
		webview.OnReceivedMessage += this.OnReceivedMessage;

		if(this.MenuTransition != null){

			// disable blocksRaycast when play start animation
			if(this.ScreensCanvasGroup != null){
				// Raycasts on the screens are turned off while the animation plays; the layer
				// itself is deactivated in the completion callback.
				this.ScreensCanvasGroup.blocksRaycasts = false;
			}

			this.MenuTransition.StartAnimation(delegate(){

				if(this.ScreensLayer != null){
					this.ScreensLayer.SetActive(false);
				}
			});

		}
	}
	/// <summary>
	/// Determines if the cache need to be cleaned.
	/// Get the last day the cache was logged.
	/// If the day of the year is different
	/// then the cache need to be cleaned. return true;
	/// </summary>
	private bool CleanCacheNeeded()
	{
		// The stamp is stored in round-trip "O" format and parsed back with the same format and
		// the invariant culture. The first call only stores today's date and returns false.
		string webviewCacheDate	= SaveLoadManager.Instance.GetString(SaveLoadManager.SaveDataKey.WebviewCacheDate, string.Empty);
		if (string.IsNullOrEmpty (webviewCacheDate)) {
			// SAVE
			string s = DateTime.Now.ToString("O");
			SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.WebviewCacheDate, s);
		} 
		else {
			DateTime lastSave		= DateTime.ParseExact(webviewCacheDate, "O", CultureInfo.InvariantCulture);
			if (DateTime.Now.DayOfYear != lastSave.DayOfYear) {
				Debug.Log("clean cache");
				// The day is different : clean the cache and save the date.
				string s = DateTime.Now.ToString("O");
				SaveLoadManager.Instance.SetString(SaveLoadManager.SaveDataKey.WebviewCacheDate, s);
				return true;
			}
		}
		return false;
	}
	#endregion

	#region private methods
	private void HandleOnLoadComplete(UniWebView webView, bool success, string errorMessage) {
		if (!success) {
			Debug.LogError("WebView error : " + errorMessage);
		}
	}

	private void OnLoadBegin(UniWebView webView, string url){
		Debug.Log("Load begin " + url);
		if(this.ShouldOpenExternalUrl(url))
		{
			// Navigation to an external page is stopped inside the view and the page is reopened
			// in the system browser.
			webView.Stop();
			this.DismissWebView();
			Application.OpenURL(url);
		}
	}

	private bool ShouldOpenExternalUrl(string url){

		// Contains is case-sensitive, hence the three spellings. A URL containing none of the
		// listed substrings opens externally.
		if(!url.Contains("selrolor") && !url.Contains("Selrolor") && !url.Contains("SELROLOR") && !url.Contains("CyclingStarsTourDeFrance")){
			return true;
		}

		return false;
	}

	private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) {
		Debug.Log(message.rawMessage);
		
		if (string.Equals(message.path, "close")) {
			this.DismissWebView();
		} else if (string.Equals(message.path, "open")) {
			Application.OpenURL("http://" + message.args["url"]);
		}
	}
	
	private bool OnWebViewShouldClose(UniWebView webview) {
		this.DismissWebView();
		// Returning true lets the close go ahead after DismissWebView has run.
		return true;
	}
	#endregion

	public void DismissWebView(){

		if(this.webViewGo != null){

			if(this.ScreensLayer != null){

				// activate the blocksRaycast if not popup open
				if(this.ScreensCanvasGroup != null){
					// Input goes back to the screens only when no popup is on the stack, so an
					// open popup stays the only target.
					if(MenusPopupsManager.Instance.CurrentMenuPopup() == null)
					{
						this.ScreensCanvasGroup.blocksRaycasts = true;
					}
				}

				this.ScreensLayer.SetActive(true);
			}

			if(this.MenuTransition != null){
				StartCoroutine(this.MenuTransition.StartReverseAnimation());
			}

			// Destroying the GameObject also removes the UniWebView component added to it.
			UnityEngine.GameObject.Destroy(this.webViewGo);
		}
	}
}
