using Game.Core.Net;

/// <summary>
/// 接続先APIの種別. Every server other than production is a test server.
/// </summary>
public static class WebApi
{
	public static bool IsTest { get { return ServerSettings.type != ServerSettings.Type.PRD; } }
}
