/*
 * Lazily created shared holder for the latest profile response, built on the first GetInstance
 * call.
 */
using Game.Core.Net;

public class ProfileContext
{
    private static ProfileContext instance = null;

    public ProfileResponse response;

    //--------------------------------
    public static ProfileContext GetInstance()
    {
        if (instance == null)
        {
            instance = new ProfileContext();
        }
        return instance;
    }
}
