// Stand-in for Steamworks.NET SteamUserStats: no Steam client runs here, so nothing is stored and both calls fail.
namespace Steamworks
{
	public static class SteamUserStats
	{
		public static bool SetAchievement(string pchName) { return false; }
		public static bool StoreStats() { return false; }
	}
}
