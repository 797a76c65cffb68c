/*
 * Called from Start, Init copies the Steam persona name into Profile.netNick and sends the Steam
 * ID to analytics. The static isInit blocks repeats after success; runs in the editor or with
 * Steam uninitialized leave it false.
 */
using Steamworks;
using UnityEngine;

public class SteamScript : MonoBehaviour
{
	public static bool isInit;

	private void Start()
	{
		Init();
	}

	public void Init()
	{
		if (isInit)
		{
			return;
		}
		if (Application.isEditor)
		{
			return;
		}
		if (SteamManager.Initialized)
		{
			CSteamID steamID = SteamUser.GetSteamID();
			Profile.netNick = SteamFriends.GetPersonaName();
			isInit = true;
			Debug.Log("Steamworks initialized, account " + Profile.netNick + " id " + steamID);
			MainAnalytic.SetUserID(steamID.m_SteamID.ToString());
		}
		else
		{
			Debug.Log("Steamworks not initialized");
		}
	}
}
