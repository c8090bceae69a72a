/*
 * Requests a URL every five minutes from one process-wide timer, with a 30-second timeout. Start
 * sets the URL and starts the timer once; later calls are ignored, even with a different URL.
 * FetchApplicationUrl makes one extra request with a 5-second timeout. Every failure, including an
 * invalid or empty URL, is swallowed.
 */
using System;
using System.Net;
using System.Threading;

namespace NorviNix
{
	public static class KeepAlive
	{
		private static readonly TimeSpan Interval = TimeSpan.FromMinutes(5);
		private const int RequestTimeoutMs = 30000;
		private const int EndRequestTimeoutMs = 5000;

		private static readonly object _lock = new object();
		private static Timer _timer;
		private static string _url;

		public static bool IsKeepingAlive
		{
			get { return _timer != null; }
		}

		public static void Start(string url)
		{
			try
			{
				lock (_lock)
				{
					if (_timer != null)
						return;
					_url = url;
					// The first tick comes after one interval, not at once.
					_timer = new Timer(OnTimer, null, Interval, Interval);
				}
			}
			catch
			{
			}
		}

		public static void FetchApplicationUrl()
		{
			Fetch(EndRequestTimeoutMs);
		}

		private static void OnTimer(object state)
		{
			Fetch(RequestTimeoutMs);
		}

		private static void Fetch(int timeoutMs)
		{
			try
			{
				string url = _url;
				Uri uri;
				if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
					return;

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
				request.Method = "GET";
				request.Timeout = timeoutMs;
				// Only the request is needed: the response is disposed at once and its body is
				// left unread.
				using (WebResponse response = request.GetResponse())
				{
				}
			}
			catch
			{
			}
		}
	}
}
