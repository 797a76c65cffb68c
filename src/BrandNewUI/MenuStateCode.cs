/*
 * Menu screen states; None is -1, so StartGame is 0 and a zero-initialized value reads as
 * StartGame.
 */
using System;

namespace BrandNewUI
{
	[Serializable]
	public enum MenuStateCode
	{
		None = -1,
		StartGame,
		FindServer,
		SaveBrowser,
		CreateGame,
		Loading,
		MainScreen,
		Options,
		PopUp,
		JoinFriends,
		Lobby,
		QuickJoin,
		LoadingFail,
		SaveSelector
	}
}
