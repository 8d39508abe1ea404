// Stand-in for the Facebook SDK, a sign-in service that is not rebuilt: it initialises, but a login
// never succeeds and its result says so, as a failed login does; the Graph API answers the same
// error. Facebook.MiniJSON hands JSON to System.Text.Json (see JsonValues).
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public class AccessToken
	{
		public string TokenString { get; private set; }
		public string UserId { get; private set; }

		/// <summary>
		/// Null: nobody is logged in.
		/// </summary>
		public static AccessToken CurrentAccessToken { get; private set; }
	}

	class RefusedResult : ILoginResult, IGraphResult
	{
		const string ERROR = "Facebook sign-in is not available in this build";

		public string Error
		{
			get { return ERROR; }
		}

		public IDictionary<string, object> ResultDictionary
		{
			get { return new Dictionary<string, object> { { "error", ERROR } }; }
		}

		public string RawResult
		{
			get { return "{\"error\":\"" + ERROR + "\"}"; }
		}

		public bool Cancelled
		{
			get { return false; }
		}

		public AccessToken AccessToken
		{
			get { return null; }
		}
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null)
				callback(new RefusedResult());
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			if (callback != null)
				callback(new RefusedResult());
		}
	}
}

namespace Facebook.MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Objects come back as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;.
		/// </summary>
		public static object Deserialize(string json)
		{
			return StandIns.JsonValues.Read(json);
		}

		public static string Serialize(object obj)
		{
			return StandIns.JsonValues.Write(obj);
		}
	}
}
