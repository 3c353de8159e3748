using UnityEngine;

/// <summary>
/// A Package subtype carrying a rune type, which must match a RuneWaypoint's type for deposit.
/// </summary>
public class RunePackage : Package
{
	[Header("Rune Package")]

	public RuneType runeType;

	public enum RuneType
	{
        one,
        two,
        three

    }
}
