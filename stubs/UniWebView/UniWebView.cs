// Stand-in for the UniWebView plugin (UniWebView, UniWebViewEdgeInsets, UniWebViewMessage), as
// WebViewManager calls it. There is no web view here: the component keeps its url, insets and flags, Load
// raises OnLoadBegin with the url on the engine loop (EngineLoop.Post), and nothing is loaded or shown, so
// no page sends a message or asks to close.
using System.Collections.Generic;
using UnityEngine;

public class UniWebViewEdgeInsets
{
	/// <summary>Nothing is shown, so the sizes are not kept.</summary>
	public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
	{
	}
}

public class UniWebViewMessage
{
	public string rawMessage { get; private set; }

	public string path { get; private set; }

	public Dictionary<string, string> args { get; private set; }
}

public class UniWebView : MonoBehaviour
{
	public delegate void LoadBeginDelegate(UniWebView webView, string loadingUrl);
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
	public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

	public event LoadBeginDelegate OnLoadBegin;
	public event ReceivedMessageDelegate OnReceivedMessage;
	public event WebViewShouldCloseDelegate OnWebViewShouldClose;

	public string url;
	public UniWebViewEdgeInsets insets;
	public bool bouncesEnable;
	public bool zoomEnable;

	public void Load()
	{
		string loadingUrl = url;
		EngineLoop.Post(() =>
		{
			if (this != null && OnLoadBegin != null)
				OnLoadBegin(this, loadingUrl);
		});
	}

	public void Show()
	{
	}

	public void Stop()
	{
	}

	public void CleanCache()
	{
	}
}
