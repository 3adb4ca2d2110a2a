/*
 * Persistent singleton that starts the Steam API, owns the stats component, pumps Steam callbacks
 * and shuts Steam down on quit. Awake drops duplicates, then quits the application when Steam
 * wants to relaunch the game, when a steam_appid.txt file is present, when the check throws, or
 * when initialization fails. Otherwise it sets the overlay position and keeps the object across
 * scenes. Start runs after Awake, so StatsAndAchievements.Init sees the result of initialization.
 * Callbacks are dispatched in FixedUpdate, so the stats handlers run there on the main thread.
 */
using UnityEngine;
using System;
using System.IO;
using Steamworks;

/*==============
  SteamManager
================*/
// This is a Singleton

// This Class auto initializes Steam in Unity.

#pragma warning disable 618

public class SteamManager : MonoBehaviour
{
    /// <summary>
    /// When Instance finds no manager, it falls back to a scene search and then creates a STEAM
    /// object. Adding the component runs its Awake, which initializes Steam.
    /// </summary>
    private static SteamManager m_instance; // Our instance
    #region SteamCallBacks Manager Instance
    private StatsAndAchievements m_StatsAndAchievements;
    #endregion

    /// <summary>
    /// Becomes true only when InitSafe succeeds. The stats component reads it before requesting or
    /// applying stats.
    /// </summary>
    private bool m_bInitialized;

    // Singleton that insures that there can only be one.
    public static SteamManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType(typeof(SteamManager)) as SteamManager;

                // If we still couldn't find one, create it...
                if (m_instance == null)
                {
                    var go = new GameObject("STEAM");
                    m_instance = go.AddComponent<SteamManager>();
                }
            }
            return m_instance;
        }
    }

    #region
    /// <summary>
    /// Looks up the component on the singleton's object rather than on this one. If none exists, it
    /// adds one and wires its m_SteamManager back to the singleton.
    /// </summary>
    public StatsAndAchievements StatsAndAchievements
    {
        get
        {
            // Retrieve our stats and achievement manager, and if we don't have one.....
            if (!(m_StatsAndAchievements = m_instance.GetComponent<StatsAndAchievements>()))
            {
                // we create one and use that.
                m_instance.m_StatsAndAchievements = m_instance.gameObject.AddComponent<StatsAndAchievements>();
                m_instance.m_StatsAndAchievements.m_SteamManager = m_instance;
            }

            //...then returns it
            return m_StatsAndAchievements;
        }
    }
    #endregion

    // Did this get initialized correctly?
    public bool Initialized
    {
        get
        {
            return m_bInitialized;
        }
    }

    /// <summary>
    /// A duplicate destroys its object before touching the Steam API, so initialization runs once.
    /// </summary>
    void Awake()
    {
        // Singleton that forces users to adhere to the DontDestroy Setting
        if (m_instance != null && m_instance != this)
        {
            // If this is a second instance, destroy it immediately.
            Destroy(gameObject);
            return;
        }

        m_instance = this;

        try
        {
            // Quit when Steam has to relaunch the game, or when a steam_appid.txt file is present.
            if (Steamworks.SteamAPI.RestartAppIfNecessary(new Steamworks.AppId_t(268240u)) || File.Exists("steam_appid.txt"))
            {
                if (File.Exists("steam_appid.txt"))
                {
                    // When the file is present, a fixed message is logged thirteen times, followed
                    // by a large text block, before the error is logged.
                    for (int i = 0; i < 13; i++)
                    {
                        Debug.Log("YOU DIDN'T SAY THE MAGIC WORD!");
                    }
                    Debug.Log(".......................................................................................... .........\r\n.......................................................................................... .........\r\n.................................mmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmm............. .........\r\n.........................mmmmmmmmmmmmmmmm..................................mmmmm.......... .........\r\n...................mmmmmmmmmmm..........mmmmm...............mm................mmm......... .........\r\n.................mmmm............................................mm.............mmm....... .........\r\n..............mmmm....m..mmmmmm............mmm..............mm......m............mmm...... .........\r\n............mmmm.................................................mm....m..........mmm..... .........\r\n...........mmm............mmmmm....................m..........mmm...m....m.........mmm.... .........\r\n..........mm...........m.........................m................mm...m....m.......mmm... .........\r\n..........mm.........m............m..................................m..m....m.......mm... .........\r\n..........mm........m..................................................m..m...........mm.. .........\r\n.........mm..........................................mmmmmmmmmmmmmm...................mmm. .........\r\n........mmm............mmmmmmmm...................mmmmm...mmmmmmmmmmmm.................mmm .........\r\n....mmmm...........mmmmmmmmmmmmmm.............mmmm......mmmmmmmm..mmm..................mmm .......\r\n...mmm...mmmmm.mmm.mmmmmmmmmmmmmmm...........mmm.....mmmmmmmmmmmmmmmmm....m....mmmmmmmm.mm mm.....\r\n..mm...m..................mmmmmmmmmmmmm.......mmmmmmmmm...........mm...m.................. mmm....\r\n.mm..m...mm.....................mmmm...........mmmmm......mmm..............mmmmmmmmmm..... ..mm...\r\n.mm.m..m...mmmmmm................mm.........................mmmm.......mmmmmm......mmmm... .m.mm..\r\n.mmm.....mmmmmmmmmm....m.........mm...........................mmmmmmmmmmm.....mm.....mmm.. .m..mmm\r\n.mmm.....m.......mmmmmmmm........mm...........................................mm......mm.. .m..mmm\r\n.mmm..m.......mm..mmmm........mmmm.........................................mmmmm.......mm. .m...mm\r\n.mm....m......mm...........mmmm................mmmmmmmm................mmmmm...mmmmmm..mm. .m...mm\r\n.mmmm...mm..mmmm..........mmmmm....................mm..............mmmmmm.....mmm.mmm.mmm. .m..mmm\r\n..mm.mm.....mmmm.......mm..mmmmm.........mmmmmmm...mm..........mmmmmmm........mm......mm.. ....mmm\r\n..mmm....m..mm.mmm...m........mmm..............m.mmm......mmmmmmmm.mm.......mmmm.....mm... m..mmm.\r\n...mmm.....mmmmmmmmm............mmmmmm...............mmmmmmmm......mm....mmmmmm.........mm ..mm...\r\n....mmm....mm.mm.mmmmmm...........mmm...........mmmmmmmm..........mmm.mmmmmmmm.......m.... .mmm...\r\n.....mm....mmmm..mm..mmmmmmmm........mmmmmmmmmmmmmm..mm..........mmmmmmm..mmm..........mmm mm.....\r\n.....mm....mmmm..mm....mmmmmmmmmmmmmmmmmmmm..........mm......mmmmmmmm....mmm............mm m......\r\n.....mm....mmmm..mm...mmm.......mm.......mm..........mmm.mmmmmmmmm.mm...mmm...........mmm. .......\r\n.....mm....mmmmmmmm...mm........mm.......mm.........mmmmmmmmmmm....mm..mmm...........mmm.. .......\r\n.....mm....mmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmm.......mmmmmm............mm... .......\r\n.....mm....mmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmm.mm...........mmm.............mmm... .......\r\n.....mm.....mmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmm.......mm.........mmm..............mmm.... .......\r\n.....mm.....mm.mmmmmmmmmmmmmmmmmmmmmmmmmmm.mm..........mmm.....mmmm...............mmm..... .......\r\n.....mm......mm.mm..mm...mm.....mmm........mm...........mm...mmmm...............mmm....... .......\r\n.....mm......mmmmmm.mmm...mm.....mm........mm............mmmmmm................mmm........ .......\r\n.....mm.......mmmm...mmm..mmm....mm........mm.........mmmmmm.......m.....m...mmm.......... .......\r\n.....mm.........mmmmmmmmm..mm....mmm.......mm..mmmmmmmmm........m.....mm...mmmm........... .......\r\n.....mm..............mmmmmmmmmmmmmmmmmmmmmmmmmmmmmmm.........mm....mm....mmmm ...............\r\n....mmm........m..........................................m.....mm....mmmmm.. ..............\r\n....mm..........m....................................mm......m.....mmmmm..... ..............\r\n....mm............m..............................mm......mm.....mmmmm........ ..............\r\n..mm.....mm........mmm...........mmmmmmmmmm......mm.......mmmmmm....... ............\r\n.mm.........m.........................mmm............mmmmm...... ........\r\n.mmm..........mmmmmmmmmmmmmmm.....................mmmmm...... ....\r\n.mmm..........................................mmmmm...... ..\r\n..mmm...................................mm.mmmmm....... \r\n...mmmm............................mmmmmmmmmm........ \r\n....mmmmm...................mmmmmmmmm.............. \r\n.......mmmmmmmmmmmmmmmmmmmmmmmm....................");
                }

                Debug.LogError("STEAM NOT FOUND");
                Application.Quit();
                // Application.Quit does not end the current frame, so the return is needed to skip
                // the rest of Awake.
                return;
            }
        }
        
        catch (Exception e)
        {
            // Catching an exception...
            Debug.LogError("STEAM NOT FOUND");
            Application.Quit();
            return;
        }

        // A failed initialization quits the application, and Initialized stays false for anything
        // that runs before the quit takes effect.
        m_bInitialized = Steamworks.SteamAPI.InitSafe();

        if (!m_bInitialized)
        {
            Debug.LogError("SteamAPI Init failed");
            Application.Quit();
            return;
        }

        // Set the overlay notifications to appear at the bottom right of the game screen.
        SteamUtils.SetOverlayNotificationPosition(Steamworks.ENotificationPosition.k_EPositionBottomRight);

        // Don't automatically destroy this class please <3
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// The same duplicate rule is applied after each scene load, keeping the manager that
    /// persisted.
    /// </summary>
    void OnLevelWasLoaded()
    {
        if (m_instance != null && m_instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            m_instance = this;
        }

        DontDestroyOnLoad(this.gameObject);
    }

    void Start()
    {
        // Wires the back-reference before Init, because Init and the stats callbacks depend on
        // this manager's Initialized flag.
        this.StatsAndAchievements.m_SteamManager = this;
        this.StatsAndAchievements.Init();
    }

    /// <summary>
    /// Steam results queued since the last tick are delivered here, which is when the stats
    /// handlers run.
    /// </summary>
    void FixedUpdate()
    {
        // Run Steam client callbacks
        Steamworks.CallbackDispatcher.RunCallbacks();
    }

    /// <summary>
    /// Shuts the Steam API down once, when the application exits.
    /// </summary>
    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit: STEAM SHUTDOWN");
        Steamworks.SteamAPI.Shutdown();

    }

}

// Define the Steam Stat Attribute to identify public fields
public class SteamStatAttribute : Attribute
{
    /// <summary>
    /// The Steam API stat name that the tagged field is read from and written to by the reflection
    /// loops in StatsAndAchievements.
    /// </summary>
    public readonly string APIStatName = string.Empty;

    public SteamStatAttribute(string name)
    {
        APIStatName = name;
    }
}
