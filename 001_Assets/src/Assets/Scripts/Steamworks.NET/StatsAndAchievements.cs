/*
 * Mirrors Steam user stats in public int fields tagged with SteamStat. Init registers the Steam
 * callbacks. FixedUpdate then asks for the current stats once and, once they have arrived, uploads
 * every tagged field whenever a store has been requested. OnUserStatsReceived copies the server
 * values into the fields by reflection. A store rejected for invalid values re-runs that copy so
 * the fields match Steam again.
 */
using UnityEngine;
using Steamworks;
using System.Reflection;
using System.Linq;

public class StatsAndAchievements : MonoBehaviour
{
	/// <summary>
	/// Assigned by SteamManager when the component is added. FixedUpdate and OnUserStatsReceived
	/// read Initialized through it, so it must be set before the first FixedUpdate.
	/// </summary>
	public SteamManager m_SteamManager;

	private Callback<UserStatsReceived_t> m_CallbackUserStatsReceived;
	private Callback<UserStatsStored_t> m_CallbackUserStatsStored;
	private Callback<UserAchievementStored_t> m_CallbackAchievementStored;

    /// <summary>
    /// Filled in by Init. Each callback compares the game id in its result with this value.
    /// </summary>
    public uint m_GameID;
    /// <summary>
    /// Once true, no more requests are made. It is also set when Steam is not initialized, which
    /// stops the component from retrying each tick. A failed request leaves it false, so the
    /// request is retried on the next FixedUpdate.
    /// </summary>
    public bool m_bRequestedStats;
    /// <summary>
    /// True only after a successful receipt; storing waits on it so that default zeros are never
    /// uploaded over the server's values.
    /// </summary>
    public bool m_bStatsValid;
    /// <summary>
    /// Cleared only when StoreStats returns true, so a failed store is attempted again on the next
    /// tick.
    /// </summary>
    public bool m_bStoreStats;

    /// <summary>
    /// Each public int field carrying this attribute is one stat under the given API name; the
    /// reflection loops cast field values to int.
    /// </summary>
    [SteamStat("MINI_TV_COUNT")]
    public int mini_tv_count;

    [SteamStat("BIG_TV_COUNT")]
    public int big_tv_count;

    [SteamStat("JUMP_COUNT")]
    public int jump_count;

    [SteamStat("SLIDE_COUNT")]
    public int slide_count;

    [SteamStat("DODGED_BOSS_ATK_COUNT")]
    public int dodged_boss_atk_count;

    [SteamStat("LIANE_GRAB_COUNT")]
    public int liane_grab_count;

    [SteamStat("CANON_USED_COUNT")]
    public int canon_used_count;

    [SteamStat("CIRCUIT_DONE_COUNT")]
    public int circuit_done_count;

    [SteamStat("DEATH_COUNT")]
    public int death_count;

    [SteamStat("RETRY_COUNT")]
    public int retry_count;

    [SteamStat("PLAY_TIME")]
    public int play_time;

    /// <summary>
    /// If Steam is not initialized it logs and returns without registering callbacks, so stats are
    /// never received and m_bStatsValid stays false.
    /// </summary>
    public void Init()
    {
        if (!SteamManager.Instance.Initialized)
        {
            Debug.Log("Error");
            return;
        }

        m_GameID = SteamUtils.GetAppID().m_AppId;

        m_CallbackUserStatsReceived = new Callback<UserStatsReceived_t>(OnUserStatsReceived);
        m_CallbackUserStatsStored = new Callback<UserStatsStored_t>(OnUserStatsStored);
        m_CallbackAchievementStored = new Callback<UserAchievementStored_t>(OnAchievementStored);
    }

    private void FixedUpdate()
    {
        if (!m_bRequestedStats)
        {
            // Is Steam loaded? If not, we can't get stats.
            if (!m_SteamManager.Initialized)
            {
                m_bRequestedStats = true;
                return;
            }

            // Request user stats.
            bool bSuccess = SteamUserStats.RequestCurrentStats();
            m_bRequestedStats = bSuccess;
        }

        if (!m_bStatsValid)
            return;

        StoreStatsIfNecessary();
    }

    private void StoreStatsIfNecessary()
    {
        if (m_bStoreStats)
        {
            // Sets every public instance field tagged with exactly SteamStatAttribute (subclasses
            // are skipped by the type check) before a single StoreStats call uploads them all.
            FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (FieldInfo field in fields)
            {
                var array = field.GetCustomAttributes(typeof(SteamStatAttribute), true);
                SteamStatAttribute statAttribute = array.FirstOrDefault(o => o.GetType() == typeof(SteamStatAttribute)) as SteamStatAttribute;
                if (statAttribute != null)
                {
                    SteamUserStats.SetStat(statAttribute.APIStatName, (int)field.GetValue(this));
                }
            }

            bool bSuccess = SteamUserStats.StoreStats();
            m_bStoreStats = !bSuccess;
        }
    }

    // Called when the Steam user's stats are requested.
    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!m_SteamManager.Initialized)
            return;

        // If the GameID matches this game.
        if (m_GameID == pCallback.m_nGameID)
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                Debug.Log("Received stats and achievements from Steam\n");

                m_bStatsValid = true;
                FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                foreach (FieldInfo field in fields)
                {
                    var array = field.GetCustomAttributes(typeof(SteamStatAttribute), true);
                    SteamStatAttribute statAttribute = array.FirstOrDefault(o => o.GetType() == typeof(SteamStatAttribute)) as SteamStatAttribute;
                    if (statAttribute != null)
                    {
                        int val = (int)field.GetValue(this);
                        // The out parameter replaces the value read from the field, and the result
                        // is written back to the field.
                        SteamUserStats.GetStat(statAttribute.APIStatName, out val);
                        field.SetValue(this, val);
                    }
                }
            }
            else
            {
                Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: Callback for StoreStats
    //-----------------------------------------------------------------------------
    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if (m_GameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
            }
            else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
            {
                // One or more stats we set broke a constraint. They've been reverted,
                // and we should re-iterate the values now to keep in sync.
                Debug.Log("StoreStats - some failed to validate");
                // Fake up a callback here so that we re-load the values.
                UserStatsReceived_t callback = new UserStatsReceived_t();
                // The synthetic result carries this game's id and an OK code, so it passes the
                // checks in OnUserStatsReceived and reloads every field.
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = m_GameID;
                OnUserStatsReceived(callback);
            }
            else
            {
                Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: Callback for achievement stored
    //-----------------------------------------------------------------------------
    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if (m_GameID == pCallback.m_nGameID)
        {
            // A zero maximum progress means the achievement was unlocked; otherwise this is a
            // progress notification.
            if (0 == pCallback.m_nMaxProgress)
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }

	/// <summary>
	/// Uses GUILayout, so it has to be called during OnGUI. It draws a 300-pixel-wide area at the
	/// right edge of the screen. Send only sets the store flag and FixedUpdate does the upload.
	/// Reset clears stats and achievements and then asks for the current values again, so the
	/// fields are refreshed through OnUserStatsReceived.
	/// </summary>
	public void Render()
	{
		GUILayout.BeginArea(new Rect(Screen.width - 300, 0, 300, 800));

        if (GUILayout.Button("Send Stats"))
        {
            m_bStoreStats = true;
        }

        if (GUILayout.Button("RESET STATS AND ACHIEVEMENTS"))
        {
            SteamUserStats.ResetAllStats(true);
            SteamUserStats.RequestCurrentStats();
        }

        GUILayout.EndArea();
	}
}
