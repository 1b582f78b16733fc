/*
 * Looks up a player by Id through a Find helper that takes the id and a match predicate.
 */
using InControl;
using System.Collections.Generic;
using UnityEngine;

public static class PlayerExtensions
{
	public static Player Find(this IList<Player> list, int id)
	{
		return list.Find(id, (player, i) => player.Id == i);
	}
}
