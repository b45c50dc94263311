/*
 * A candidate move for a piece: target coordinates plus a score and a distance.
 */
using UnityEngine;

public class PathData  {
	public Chess chess;
	public int x;
	public int y;
	public int netScore;
	public int distance;
}
