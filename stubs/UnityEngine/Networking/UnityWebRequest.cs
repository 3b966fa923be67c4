// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest: there is no network here, so every
// request ends as a connection error (response code 0, no response body) when it is sent; no
// address is ever contacted.
namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbPUT = "PUT";
		public const string kHttpVerbPOST = "POST";

		public string url { get; private set; }
		public string method { get; set; }
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; private set; }
		public long responseCode { get; private set; }
		public bool isNetworkError { get; private set; }
		public string error { get; private set; }

		UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
			downloadHandler = new DownloadHandler();
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, kHttpVerbGET);
		}

		public static UnityWebRequest Put(string uri, string bodyData)
		{
			return new UnityWebRequest(uri, kHttpVerbPUT);
		}

		/// <summary>
		/// Accepted; the request never goes out, so headers are not kept.
		/// </summary>
		public void SetRequestHeader(string name, string value)
		{
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			responseCode = 0;
			isNetworkError = true;
			error = "Cannot connect to destination host";
			Debug.Log("[UnityWebRequest] " + method + " " + url + ": " + error);
			return new UnityWebRequestAsyncOperation();
		}
	}

	/// <summary>
	/// Done at once: the request has already failed when it is sent.
	/// </summary>
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public override bool isDone
		{
			get { return true; }
		}
	}

	/// <summary>
	/// Holds the response body; a failed request has none, so text is empty.
	/// </summary>
	public class DownloadHandler
	{
		public string text
		{
			get { return string.Empty; }
		}
	}
}
