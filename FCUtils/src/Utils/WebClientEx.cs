using System;
using System.Net;

namespace Utils
{
	/// <summary>A WebClient with a request timeout that saves a URL into a folder.</summary>
	public class WebClientEx : WebClient
	{
		/// <summary>Milliseconds.</summary>
		public int timeout = 100000;
		public string errorMsg;

		protected override WebRequest GetWebRequest(Uri address)
		{
			var request = base.GetWebRequest(address);
			request.Timeout = timeout;
			return request;
		}

		/// <summary>Saves the URL under the last part of its path (or "index.html") in the folder.</summary>
		public bool SaveFileToFolder(string folder, string url, string userAgent)
		{
			try
			{
				if (!userAgent.IsNullOrEmpty())
					Headers[HttpRequestHeader.UserAgent] = userAgent;
				var name = LongPath.GetFileName(new Uri(url).AbsolutePath.Replace('/', '\\'));
				Func.CreateFolder(folder);
				DownloadFile(url, LongPath.Combine(folder, name.IsNullOrEmpty() ? "index.html" : name));
				return true;
			}
			catch (Exception ex)
			{
				errorMsg = ex.Message;
				return false;
			}
		}
	}
}
