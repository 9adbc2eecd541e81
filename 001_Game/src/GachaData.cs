/*
 * Plain holder for a gacha draw's response, loader and display values.
 */
using Game.Core.Net;

public class GachaData
{
    public GachaDrawResponse gachaDrawResponse;
    public AssetLoader pickupCharacterLoader;
    public int id = 0;
    public int emissionsCount;
    public string cannonPath;
    public bool reviewDialogFlag = false;
}
