/*
 * Fills one friend-list row from a FriendInfo. The row shows either a single custom message, or a
 * name with online and party status, each coloured from lookup tables. Child labels are found by
 * name once in Awake. Apply then switches which labels are visible, so it can be called again to
 * refresh the same row in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FriendItem : MonoBehaviour
{
	/// <summary>
	/// These tables are keyed by enum value. A status with no entry in a table makes the indexer in
	/// Apply throw KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<OnlineStatus, string> OnlineStatuses = new Dictionary<OnlineStatus, string>
	{
		{ OnlineStatus.Online, "(Online)" },
		{ OnlineStatus.Offline, "(Offline)" },
		{ OnlineStatus.InGame, "(In-Game)" }
	};

	private static readonly Dictionary<OnlineStatus, Color> OnlineStatusColors = new Dictionary<OnlineStatus, Color>
	{
		{ OnlineStatus.Online, Color.white },
		{ OnlineStatus.Offline, Color.gray },
		{ OnlineStatus.InGame, new Color(0.1843137f, 0.7764706f, 1f) }
	};

	private static readonly Dictionary<PartyStatus, string> PartyStatuses = new Dictionary<PartyStatus, string>
	{
		{ PartyStatus.None, "" },
		{ PartyStatus.Invited, "Invited" },
		{ PartyStatus.Joined, "Joined" },
		{ PartyStatus.Declined, "Declined" }
	};

	private static readonly Dictionary<PartyStatus, Color> PartyStatusColors = new Dictionary<PartyStatus, Color>
	{
		{ PartyStatus.None, Color.white },
		{ PartyStatus.Invited, new Color(0.1843137f, 0.7764706f, 1f) },
		{ PartyStatus.Joined, new Color(0.2804002f, 1f, 0.1843137f) },
		{ PartyStatus.Declined, new Color(1f, 0.2664337f, 0.1843137f) }
	};


	/// <summary>
	/// These are bound to children with fixed names in Awake, so renaming a child in the prefab
	/// breaks that lookup.
	/// </summary>
	private TextMesh name, status, invite, customMessage;
	private SpriteRenderer highlight;

	void Awake()
	{
		name = transform.Find("Name").GetComponent<TextMesh>();
		status = transform.Find("Status").GetComponent<TextMesh>();
		invite = transform.Find("Invite").GetComponent<TextMesh>();
		customMessage = transform.Find("CustomMessage").GetComponent<TextMesh>();
		highlight = transform.Find("Highlight").GetComponent<SpriteRenderer>();

		// The highlight stays hidden until Apply decides whether this row is highlighted.
		highlight.gameObject.SetActive(false);
	}

	public void Apply(FriendInfo info, bool highlighted)
	{
		highlight.gameObject.SetActive(highlighted);

		// A non-empty custom message takes over the whole row. The other labels are hidden, and
		// the status tables are never consulted.
		if(!String.IsNullOrEmpty(info.CustomMessage))
		{
			name.gameObject.SetActive(false);
			status.gameObject.SetActive(false);
			invite.gameObject.SetActive(false);
			customMessage.gameObject.SetActive(true);

			customMessage.text = info.CustomMessage;

			return;
		}

		// An earlier call may have hidden these labels for a message row, so they are switched
		// back on before being filled.
		name.gameObject.SetActive(true);
		status.gameObject.SetActive(true);
		invite.gameObject.SetActive(true);
		customMessage.gameObject.SetActive(false);

		name.text = info.Name;
		status.text = OnlineStatuses[info.OnlineStatus];
		status.color = OnlineStatusColors[info.OnlineStatus];
		invite.text = PartyStatuses[info.PartyStatus];
		invite.color = PartyStatusColors[info.PartyStatus];
	}
}
