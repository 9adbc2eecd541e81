/// <summary>
/// 起動時のデバイス解像度.
/// </summary>
public static class DeviceInfo {
	public static int screenWidth;
	public static int screenHeight;
}
