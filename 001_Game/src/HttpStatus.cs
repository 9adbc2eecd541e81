/// <summary>
/// HTTP status codes that connection results are compared with (responseCode).
/// </summary>
public static class HttpStatus
{
	public const long OK = 200;
	public const long BAD_REQUEST = 400;
}
