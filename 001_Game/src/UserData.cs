/*
 * Lazily created single holder for the player, web view, gacha and race data; each static getter
 * goes through GetInstance, so the first call creates all four objects and later calls return the
 * same ones.
 */
using UnityEngine;

public class UserData
{
	private static UserData instance = null;

	private PlayerData playerData = new PlayerData();
	private WebViewData webViewData = new WebViewData();
	private GachaData gachaData = new GachaData();
    private RaceData raceData = new RaceData();

	public UserData()
	{
	}

	public static UserData GetInstance()
	{
		if(instance == null)
		{
			instance = new UserData();
		}

		return instance;
	}

	public static PlayerData GetPlayerData()
	{
		return GetInstance().playerData;
	}

	public static WebViewData GetWebViewData()
	{
		return GetInstance().webViewData;
	}

	public static GachaData GetGachaData()
	{
		return GetInstance().gachaData;
	}

    public static RaceData GetRaceData()
    {
        return GetInstance().raceData;
    }
}
