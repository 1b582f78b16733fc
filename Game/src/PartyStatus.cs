/// <summary>
/// Where a friend stands on a party invitation, as held in FriendInfo.PartyStatus.
/// </summary>
public enum PartyStatus
{
	None,
	Invited,
	Joined,
	Declined
}
