namespace Pelrania
{
	/// <summary>
	/// サーバ応答の status (HTTP コード)
	/// </summary>
	public enum NetRequestStatus
	{
		OK = 200,
		ACCEPTED = 202,
		UNAUTHORIZED = 401,
		INTERNAL_SERVER_ERROR = 500,
	}
}
