using UnityEngine;

/// <summary>
/// Holds the grappling hook special's veto over turbo: Player activates turbo only while
/// CanActivateSpecial is set.
/// </summary>
public class SMGrapplingHook : MonoBehaviour {
	public bool CanActivateSpecial = true;
}
