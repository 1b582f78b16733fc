/*
 * Collects every AIZone in the scene once on wake-up and sorts each into three lists by the flag
 * bits of its Type, so a zone with several flags sits in several lists. Each physics step the
 * three lists are passed to RemoveInactive, and AIManager copies them into its WorldData.
 */
using AI;
using System.Collections.Generic;
using UnityEngine;

public class AIHelper : Manager<AIHelper>
{
	public AIZone[] AllZones;

	public List<AIZone> GoalDefensePositions { get; private set; }
	public List<AIZone> PuckDefenseZones { get; private set; }
	public List<AIZone> AttackTargets { get; private set; }

	private void Awake()
	{
		AllZones = FindObjectsOfType<AIZone>();

		GoalDefensePositions = new List<AIZone>(AllZones.Length);
		foreach (var zone in AllZones) {
			if ((zone.Type & ZoneType.DefensePosition) > 0) {
				GoalDefensePositions.Add(zone);
			}
		}

		PuckDefenseZones = new List<AIZone>(AllZones.Length);
		foreach (var zone in AllZones) {
			if ((zone.Type & ZoneType.PuckDefenseZone) > 0) {
				PuckDefenseZones.Add(zone);
			}
		}

		AttackTargets = new List<AIZone>(AllZones.Length);
		foreach (var zone in AllZones) {
			if ((zone.Type & ZoneType.AttackTarget) > 0) {
				AttackTargets.Add(zone);
			}
		}
	}

	private void Start()
	{

	}

	private void FixedUpdate()
	{
		GoalDefensePositions.RemoveInactive();
		PuckDefenseZones.RemoveInactive();
		AttackTargets.RemoveInactive();
	}
}
