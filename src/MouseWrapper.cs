/*
 * Moves the cursor by warping the system pointer and also writing the position into the Input
 * System device state, so reads of the position match right away.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

public struct MouseWrapper
{
	public static Mouse current => Mouse.current;

	public static void SetMouse(int x, int y)
	{
		SetMouse(new Vector2(x, y));
	}

	public static void SetMouse(Vector2 warpPosition)
	{
		current.WarpCursorPosition(warpPosition);
		InputState.Change<Vector2>((InputControl)current.position, warpPosition);
	}
}
