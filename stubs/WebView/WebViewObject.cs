// Stand-in for unity-webview's WebViewObject: a native web view over the game screen. Here it keeps
// its margins, visibility and the address it was asked to load, and logs them; nothing is drawn and no page
// sends messages to the callback.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	private int left, top, right, bottom;
	private bool visibility;
	private string url;

	public void Init(Action<string> cb, bool transparent)
	{
		Debug.Log("WebViewObject.Init: transparent " + transparent);
	}

	public void SetMargins(int left, int top, int right, int bottom)
	{
		this.left = left;
		this.top = top;
		this.right = right;
		this.bottom = bottom;
	}

	public void SetVisibility(bool v)
	{
		visibility = v;
	}

	public void LoadURL(string url)
	{
		this.url = url;
		Debug.Log("WebViewObject.LoadURL: " + url + " (margins " + left + "," + top + "," + right + "," + bottom + ", visible " + visibility + ")");
	}
}
