/*
 * Wraps WebClient for a reachability probe, a UTF-8 text download and a blocking file download
 * whose events are forwarded to public handler fields. Each call first sets process-wide
 * ServicePointManager options and uses a fresh client with default credentials.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace AppSupport
{
	internal sealed class WebDownloader
	{
		public static bool IsInternetAvailable()
		{
			bool result;
			try
			{
				// Any exception, from configuration, DNS or the request, turns into false.
				WebDownloader.ConfigureSecurity();
				using (WebClient webClient = new WebClient())
				{
					webClient.UseDefaultCredentials = true;
					// Opening the response stream proves reachability; the stream is closed
					// unread.
					using (webClient.OpenRead("https://www.google.com"))
					{
						result = true;
					}
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}

		private static void ConfigureSecurity()
		{
			ServicePointManager.Expect100Continue = false;
			// This replaces the allowed protocol set, so only TLS 1.2 is offered process-wide
			// afterwards.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
		}

		public string FetchText(string url)
		{
			WebDownloader.ConfigureSecurity();
			string result;
			using (WebClient webClient = new WebClient())
			{
				webClient.UseDefaultCredentials = true;
				webClient.Encoding = Encoding.UTF8;
				// Network and HTTP errors propagate to the caller; nothing here catches them.
				result = webClient.DownloadString(new Uri(url));
			}
			return result;
		}

		public void DownloadFile(string url, string fileName)
		{
			WebDownloader.ConfigureSecurity();
			using (WebClient webClient = new WebClient())
			{
				webClient.DownloadProgressChanged += this.OnDownloadProgressChanged;
				webClient.DownloadFileCompleted += this.OnDownloadFileCompleted;
				webClient.UseDefaultCredentials = true;
				// Only an asynchronous download raises the progress and completed events; it is
				// started on a pool thread, so the events are not posted to a waiting UI thread.
				Task.Run(() => webClient.DownloadFileTaskAsync(new Uri(url), fileName)).GetAwaiter().GetResult();
			}
		}

		private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			if (this.DownloadProgressHandler != null)
			{
				this.DownloadProgressHandler(sender, e);
			}
		}

		private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (this.DownloadCompletedHandler != null)
			{
				this.DownloadCompletedHandler(sender, e);
			}
		}

		public AsyncCompletedEventHandler DownloadCompletedHandler;

		public DownloadProgressChangedEventHandler DownloadProgressHandler;
	}
}
