/// <summary>
/// A friend's presence, as held in FriendInfo.OnlineStatus for the friends list.
/// </summary>
public enum OnlineStatus
{
	Offline,
	Online,
	InGame
}
