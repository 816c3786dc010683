// Stand-in for UniWebView: no web page; Load() and a test's SimulateNavigation play the page loads the view would report.
using UnityEngine;

public class UniWebViewEdgeInsets
{
	public int top, left, bottom, right;

	public UniWebViewEdgeInsets(int top, int left, int bottom, int right)
	{
		this.top = top;
		this.left = left;
		this.bottom = bottom;
		this.right = right;
	}
}

public class UniWebView : MonoBehaviour
{
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate void LoadBeginDelegate(UniWebView webView, string loadingUrl);

	public event LoadCompleteDelegate OnLoadComplete;
	public event LoadBeginDelegate OnLoadBegin;

	public UniWebViewEdgeInsets insets { get; set; }
	public string url { get; set; }
	public string currentUrl { get; private set; }

	/// <summary>Loads url: reports its load begun and complete.</summary>
	public void Load() { SimulateNavigation(url); }

	public void Show() { }

	public void Hide() { }

	/// <summary>Stand-in hook: the page goes to url (as a redirect would): OnLoadBegin, then OnLoadComplete.</summary>
	public void SimulateNavigation(string url, bool success = true)
	{
		currentUrl = url;
		OnLoadBegin?.Invoke(this, url);
		OnLoadComplete?.Invoke(this, success, success ? null : "Failed to load " + url);
	}
}
