// Stand-in for Steamworks.NET, so that the game's scripts run here. Steam is a sign-in and ownership
// service and is not rebuilt: no Steam client runs here, so the check always refuses and every call
// answers as Steam does when no user is signed in. Only the members the game calls exist.
namespace Steamworks
{
	public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8 }
	public enum ENotificationPosition { k_EPositionBottomRight = 3 }

	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress, m_nMaxProgress;
	}

	public static class SteamAPI
	{
		public static bool RestartAppIfNecessary(AppId_t appId) { return false; }
		public static bool InitSafe() { return false; }
		public static void Shutdown() { }
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID() { return new AppId_t(0); }
		public static void SetOverlayNotificationPosition(ENotificationPosition position) { }
	}

	public static class SteamFriends
	{
		public static void ActivateGameOverlayToWebPage(string url) { }
	}

	public static class SteamUserStats
	{
		public static bool RequestCurrentStats() { return false; }
		public static bool StoreStats() { return false; }
		public static bool SetStat(string name, int value) { return false; }
		public static bool GetStat(string name, out int value) { value = 0; return false; }
		public static bool ResetAllStats(bool achievementsToo) { return false; }
	}

	// No Steam client runs, so no callback ever arrives.
	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		public Callback(DispatchDelegate func) { }
	}

	public static class CallbackDispatcher
	{
		public static void RunCallbacks() { }
	}
}
