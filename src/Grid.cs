/*
 * A board cell: its occupant, board coordinates and screen rectangle, whose centre is where a
 * piece is placed.
 */
using UnityEngine;

public class Grid {
	public Chess chess;
	public Vector2 posTopLeft;
	public Vector2 posBottomRight;
	public int x;
	public int y;
	public Vector2 GetChessPosition() {
		return (posTopLeft + posBottomRight) / 2;
	}
}
