/*
 * Shows the network manager's host endpoint on a TextMesh, or a waiting message while it is null,
 * and rewrites the text only when the endpoint changes.
 */
using Mirror;
using DraraNor;
using System.Net;
using UnityEngine;

public class IPText : MonoBehaviour
{
	TextMesh text;
	IPEndPoint prevIP;

	public string Prefix = "Your IP: ";
	public string Pending = "Please wait...";

	void Start()
	{
		text = GetComponent<TextMesh>();
	}

	void Update()
	{
		// This is a reference comparison, so the text is rebuilt only when a different endpoint
		// object is assigned, not every frame.
		if (BELTETRANetworkManager.Inst.HostEndPoint != prevIP)
		{
			text.text = Prefix + (BELTETRANetworkManager.Inst.HostEndPoint != null ? BELTETRANetworkManager.Inst.HostEndPoint.ToString() : Pending);
			prevIP = BELTETRANetworkManager.Inst.HostEndPoint;
		}
	}
}
