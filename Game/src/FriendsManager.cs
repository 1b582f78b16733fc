using System.Collections.Generic;

/// <summary>
/// Holds the friends shown by FriendsList. No friends service is connected, so the list stays
/// empty.
/// </summary>
public class FriendsManager : Manager<FriendsManager>
{
	public readonly List<FriendInfo> Friends = new List<FriendInfo>();
}
