/*
 * Holds the drag component for a player unit, for other code to use.
 */
using UnityEngine;

public class PlayerUnitController : MonoBehaviour
{
	public UIDragObject DragUnit;
}
