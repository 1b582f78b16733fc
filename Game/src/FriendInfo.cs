/// <summary>
/// One entry of the friends list; a CustomMessage replaces the name and states in the row.
/// </summary>
public class FriendInfo
{
	public string Id;
	public string Name;
	public string CustomMessage;
	public OnlineStatus OnlineStatus;
	public PartyStatus PartyStatus;
}
