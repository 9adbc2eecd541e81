/*
 * Keeps the home response's login bonus masters and data in a lazily created shared object and
 * derives three new-bonus flags from them. Set stores both and marks a kind as new only when that
 * kind exists and its first entry's flg_taked is "0". Init clears the flags but keeps the stored
 * data. ExistsNewBonus reads the flags without creating the instance, so it returns false until
 * GetInstance has run.
 */
using System;
using Game.Core.Net;

public class LoginBonusContext
{
    private static LoginBonusContext instance = null;

    public HomeResponse.LoginBonusMasters master;
    public HomeResponse.LoginBonuses data;

    public bool existsNewNormalBonus = false;
    public bool existsNewCampaignBonus = false;
    public bool existsNewVipBonus = false;

    //--------------------------------
    public static LoginBonusContext GetInstance()
    {
        if (instance == null)
        {
            instance = new LoginBonusContext();
        }
        return instance;
    }

    public void Init()
    {
        this.existsNewNormalBonus = false;
        this.existsNewCampaignBonus = false;
        this.existsNewVipBonus = false;
    }

    //--------------------------------
    // データをセットする
    public void Set(HomeResponse.LoginBonusMasters master, HomeResponse.LoginBonuses data)
    {
        this.master = master;
        this.data = data;

        // Only element 0 is checked. The Exists call guards that index, so a null or empty array
        // gives false instead of throwing. The campaign flag reads the days array.
        this.existsNewNormalBonus = ExistsNormalBonus() && (data.normal[0].flg_taked == "0");
        this.existsNewCampaignBonus = ExistsDaysBonus() && (data.days[0].flg_taked == "0");
        this.existsNewVipBonus = ExistsVipBonus() && (data.vips[0].flg_taked == "0");
    }
    public bool ExistsNormalBonus()
    {
        return data.normal != null && data.normal.Length > 0;
    }
    /// <summary>
    /// An expired VIP bonus counts as absent: when ServerDateTime.Now is at or past the expiry,
    /// this returns false. A null expiry is treated as never expiring. Like the other checks, this
    /// reads data, so Set must have supplied it.
    /// </summary>
    public bool ExistsVipBonus()
    {
        bool result = (data.vips != null && data.vips.Length > 0);
        if (result == true)
        {
            HomeResponse.LoginBonusData daysData = data.vips[0];
            DateTime? expiry = ServerDateTime.ToDateTime(daysData.expiry);
            DateTime now = ServerDateTime.Now;
            if(expiry != null && now >= expiry)
            {
                return false;
            }
        }
        return result;
    }
    public bool ExistsEventBonus()
    {
        return data.events != null && data.events.Length > 0;
    }
    public bool ExistsDaysBonus()
    {
        return data.days != null && data.days.Length > 0;
    }

    //--------------------------------
    public static bool ExistsNewBonus()
    {
        if (instance == null)
        {
            return false;
        }
        return (instance.existsNewNormalBonus || instance.existsNewCampaignBonus || instance.existsNewVipBonus);
    }

}
