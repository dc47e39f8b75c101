/*
 * Bootstraps the Silverlight application. On startup it builds the main page, copies the host's
 * init parameters onto it after normalizing and clamping them, and installs the page as the root
 * visual. When no debugger is attached, unhandled exceptions are marked handled and then rethrown
 * into the hosting page's script so the browser reports them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using SLPhotos.Controls.UI;

namespace SLPhotos.Recent {
	public partial class App : Application {
		public App ()
		{
			this.Startup += this.Application_Startup;
			this.Exit += this.Application_Exit;
			this.UnhandledException += this.Application_UnhandledException;

			InitializeComponent ();
		}

		private void Application_Startup (object sender, StartupEventArgs e)
		{
			MainPage rootVisual = new MainPage ();

			if (e.InitParams.ContainsKey ("uid")) {
				rootVisual.UserID = e.InitParams ["uid"];
			}
			if (e.InitParams.ContainsKey ("mode")) {
				rootVisual.Mode = e.InitParams ["mode"].ToLower ();
			}
			if (e.InitParams.ContainsKey ("sid")) {
				rootVisual.SetID = e.InitParams ["sid"];
			}
			// Any eff value other than flip or fade turns transitions off; when the key is absent,
			// the page keeps its own default.
			if (e.InitParams.ContainsKey ("eff")) {
				var eff = e.InitParams ["eff"].ToLower ();
				if (eff == "flip") {
					rootVisual.TransitionEffect = TransitionImageEffect.Flip;
				} else if (eff == "fade") {
					rootVisual.TransitionEffect = TransitionImageEffect.Fade;
				} else {
					rootVisual.TransitionEffect = TransitionImageEffect.None;
				}
			}

			int border = 2;
			if (e.InitParams.ContainsKey ("border")) {
				// TryParse writes 0 when parsing fails, so a non-numeric border becomes 0 (no
				// border), and negatives are also raised to 0.
				int.TryParse (e.InitParams ["border"] ?? "", out border);
				if (border <= 0) {
					border = 0;
				}
			}
			rootVisual.Border = border;

			int fadeSec = 7;
			if (e.InitParams.ContainsKey ("sec")) {
				// A bad or too-small value ends at the 2-second floor: "abc" parses to 0, which
				// then rises to 2.
				int.TryParse (e.InitParams ["sec"] ?? "", out fadeSec);
				if (fadeSec < 2) {
					fadeSec = 2;
				}
			}
			rootVisual.Second = fadeSec;

			int photoCount = 100;
			if (e.InitParams.ContainsKey ("count")) {
				// The count is clamped to 1..500: "abc" or "-3" gives 1, and "900" gives 500.
				int.TryParse (e.InitParams ["count"] ?? "", out photoCount);
				if (photoCount <= 0) {
					photoCount = 1;
				}
				if (photoCount >= 500) {
					photoCount = 500;
				}
			}
			rootVisual.PhotoCount = photoCount;

			this.RootVisual = rootVisual;
		}

		private void Application_Exit (object sender, EventArgs e)
		{

		}
        
		private void Application_UnhandledException (object sender, ApplicationUnhandledExceptionEventArgs e)
		{
			// If the app is running outside of the debugger then report the exception using
			// the browser's exception mechanism.
			if (!System.Diagnostics.Debugger.IsAttached) {

				// NOTE: This will allow the application to continue running after an exception has been thrown
				// but not handled. 
				e.Handled = true;
				// Reporting is queued on the dispatcher so it runs after the current handler
				// returns.
				Deployment.Current.Dispatcher.BeginInvoke (delegate { ReportErrorToDOM (e); });
			}
		}

		private void ReportErrorToDOM (ApplicationUnhandledExceptionEventArgs e)
		{
			// Any failure while reporting is swallowed so the error path cannot raise another
			// unhandled exception.
			try {
				string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
				// Double quotes become single quotes and CRLF becomes a literal backslash-n, so
				// the text stays inside the JavaScript string literal built below.
				errorMsg = errorMsg.Replace ('"', '\'').Replace ("\r\n", @"\n");

				System.Windows.Browser.HtmlPage.Window.Eval ("throw new Error(\"Unhandled Error in Silverlight 2 Application " + errorMsg + "\");");
			} catch (Exception) {
			}
		}
	}
}
