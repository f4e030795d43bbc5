// Stand-in for the Facebook SDK for Unity's result types (Facebook.Unity): IResult, ILoginResult,
// IAppRequestResult and AccessToken, as the callers read them.
namespace Facebook.Unity
{
	public interface IResult
	{
		bool Cancelled { get; }
		string Error { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IAppRequestResult : IResult
	{
	}

	public class AccessToken
	{
		public string UserId { get; private set; }
		public string TokenString { get; private set; }
	}
}
