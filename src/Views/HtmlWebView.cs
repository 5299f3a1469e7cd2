/*
 * Shows a web page for a display object. It lazily creates an Android WebView, places it as a
 * panel overlay at the object's x, y, width and height, and loads the Url member into it.
 * Creation, loading and clickability changes are posted to the UI thread through the global
 * activity. The TouchEnabled member toggles whether the WebView is clickable, JavaScript alerts
 * are confirmed at once, and links are loaded in the same view.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables.Shapes;
using HMI.Core;
using HMI.Utils;
using Android.Widget;
using Android.Content;
using Android.Webkit;
using Android.Util;
using Android.Runtime;

namespace HMI.Views
{
	public class HtmlWebView : DisplayObjectView
	{
		private WebView webView;
		private string url;

		public HtmlWebView (CoreStruct coreStruct, DisplayObjectView theParentView = null) : base(coreStruct, theParentView)
		{
		}

		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember (member);

			try
			{
				switch (member.Name)
				{
				case "Url":
					url = ((CoreValue)member).ValueAsString(false);
					LoadNewUrl ();
					break;
				case "TouchEnabled":
					UpdateTouchability();
						break;
				}
			}
			catch (Exception)
			{
				Trace.Debug("Error in UpdateMember() for ArcView");
			}
		}

		void UpdateTouchability ()
		{
			// Does nothing before the WebView exists. When LoadNewUrl is called off the UI thread,
			// its posted creation may not have run yet at this point.
			if (webView != null) 
			{
				Utils.Global.Activity.RunOnUiThread (() => {
					instantiateWebView ();
					webView.Clickable = isTouchEnabled;
				});
			}
		}

		public WebView GetWebView()
		{
			return webView;
		}

		void instantiateWebView ()
		{
			// Creation runs once and later calls reuse the view, so x, y and size are read only at
			// creation.
			if (webView == null) 
			{
				webView = new WebView (Utils.Global.Activity);
				webView.Settings.JavaScriptEnabled = true;
				webView.Settings.PluginsEnabled = true;
				webView.Settings.SetPluginState (WebSettings.PluginState.On);
				webView.Settings.LoadWithOverviewMode = true;
				webView.Settings.UseWideViewPort = true;
				webView.SetX (x);
				webView.SetY (y);

				webView.SetWebChromeClient (new MyWebChromeClient ());
				webView.SetWebViewClient (new HelloWebViewClient ());
				webView.LayoutParameters = new AbsoluteLayout.LayoutParams ((int)width, (int)height, 0, 0);
				GetPanelView ().AddOverlayView (webView);
			}
		}

		void LoadNewUrl()
		{
			Utils.Global.Activity.RunOnUiThread (() => {
				instantiateWebView ();
				webView.LoadUrl (url);
			});
			UpdateTouchability ();
		}

		public override bool OnTouchEvent (Android.Views.MotionEvent e)
		{
			return webView.OnTouchEvent (e);
		}

		public override void InitializeNativeView ()
		{
			LoadNewUrl ();
		}

		class MyWebChromeClient : WebChromeClient
		{
			public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
			{
				// Confirming dismisses the alert without showing a dialog, so the page script
				// continues.
				result.Confirm();
				return true;
			}
		}

		class HelloWebViewClient : WebViewClient
		{
			public override bool ShouldOverrideUrlLoading (WebView view, string url)
			{
				// Loading the link here and returning true keeps navigation inside this WebView
				// instead of handing it to another app.
				view.LoadUrl(url);
				return true;
			}
		}
	}
}
