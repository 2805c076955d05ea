/*
 * Browser controller for in-client account registration, which needs no auth token. Each
 * main-frame POST gets an extra "S:" header: the lowercased username from the page's usernameInput
 * field is appended to a constant, hashed with MD5 and written as lowercase hex. Without a
 * username, OnChromeRequest returns false and skips the base. After each HTML load the page's
 * captcha element is hidden, at most once per controller, and the window position is adjusted
 * whenever a control is attached.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Evernote.Common.Logging;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;


namespace Evernote.UI.UIControllers
{
	public class ChromeBrowserRegistrationController : ChromeBrowserController
	{
		private const string HTTPSSecret = "YOUR_HTTPS_SECRET";

		/// <summary>
		/// Set once the captcha element has been found and hidden; later HTML loads skip the
		/// lookup.
		/// </summary>
		private bool _captchaHidden;

		public ChromeBrowserRegistrationController()
		{
			
		}

		public ChromeBrowserRegistrationController(ChromeBrowser control)
			: base(control)
		{
			BaseWindowDecorator.AdjustPositionAtStart(control);
		}

		public override void SetChromeBrowserControl(ChromeBrowser control)
		{
			base.SetChromeBrowserControl(control);
			BaseWindowDecorator.AdjustPositionAtStart(control);
		}

		public override bool AuthRequired
		{
			get { return false; }
		}

		protected override void OnChromeWrapperCreated(ChromeWrapper chromeWrapper)
		{
			base.OnChromeWrapperCreated(chromeWrapper);

			chromeWrapper.HtmlLoaded += chromeWrapper_HtmlLoaded;
		}

		private void chromeWrapper_HtmlLoaded()
		{
			try
			{
				HideCaptcha();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		protected override bool OnChromeRequest(string url, string method, ref string headers, ResourceRequestType type)
		{
			// Only main-frame POSTs get the header; every other request goes straight to the base,
			// which adds no auth here because AuthRequired is false.
			if (method == "POST" && type == ResourceRequestType.MAIN_FRAME)
			{
				string httpsHeader = GetHttpSHeader();
				if (string.IsNullOrEmpty(httpsHeader))
				{
					return false;
				}
				headers = headers + Environment.NewLine + httpsHeader;
			}
			return base.OnChromeRequest(url, method, ref headers, type);
		}


		private string GetHttpSHeader()
		{
			string userName = GetDomUserName();
			if (string.IsNullOrEmpty(userName))
			{
				return null;
			}

			string secure = userName.ToLower() + HTTPSSecret;
			var md5 = new MD5CryptoServiceProvider();
			var data = md5.ComputeHash(Encoding.UTF8.GetBytes(secure));
			if (data == null || data.Length == 0)
			{
				return null;
			}
			// Example: the 16-byte digest becomes "S: " followed by 32 characters, two lowercase
			// hex digits per byte.
			return "S: " + string.Join("", data.Select(b => b.ToString("X2").ToLower()).ToArray());
		}

		public string GetDomPassword()
		{
			return GetDomElementValue("passwordInput");
		}

		public string GetDomUserName()
		{
			return GetDomElementValue("usernameInput");
		}

		public void HideCaptcha()
		{
			if (_captchaHidden)
			{
				return;
			}

			if (ChromeWrapper != null)
			{
				var captchaElement = ChromeWrapper.GetElementById("captcha");
				if (captchaElement != null)
				{
					captchaElement.Hide();
					_captchaHidden = true;
				}
			}
		}

		/// <summary>
		/// Returns null until the inner controller and its wrapper exist, so a POST sent that early
		/// gets no header and returns false.
		/// </summary>
		private string GetDomElementValue(string id)
		{
			if (ChromeController == null || ChromeController.ChromeWrapper == null)
			{
				return null;
			}
			return ChromeController.ChromeWrapper.GetElementValueById(id);
		}
	}
}
