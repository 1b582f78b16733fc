using Mirror;

/// <summary>
/// The readers and writers Mirror's code generator makes for the project's synced structs.
/// </summary>
public static class GeneratedNetworkCode
{
	public static void _WriteNetPlayerPack_None(NetworkWriter writer, NetPlayerPack value)
	{
		writer.WriteString(value.Character);
		writer.WriteInt32((int)value.Status);
		writer.WriteInt32((int)value.GoalSlot);
	}

	public static NetPlayerPack _ReadNetPlayerPack_None(NetworkReader reader)
	{
		return new NetPlayerPack
		{
			Character = reader.ReadString(),
			Status = (PlayerStatus)reader.ReadInt32(),
			GoalSlot = (GoalSlot)reader.ReadInt32()
		};
	}
}
