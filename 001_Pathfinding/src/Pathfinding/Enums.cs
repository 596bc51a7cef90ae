/*
 * Shared enums, callback delegates and small structs used by game code and pathfinding code.
 */
#region IMPORTS
using System;
using UnityEngine;
using Pathfinding;
#endregion

public enum Heuristic		{ Manhattan, DiagonalManhattan, Euclidean, None }

/// <summary>
/// Automatic is -1 and None is 0; each other member equals its thread count when cast to int.
/// </summary>
public enum ThreadCount		{ Automatic = -1, None = 0, One = 1, Two = 2, Three = 3, Four = 4, Five = 5, Six = 6, Seven = 7, Eight = 8 }

namespace Pathfinding {
	public enum NumNeighbours	{ Four, Eight }
}

public enum LevelState		{ None, Load, Spawn, Selected, Targeting, Move, SpawnInstant, PreSpawn }

public enum ZoomState		{ None, ZoomIn, ZoomOut }

public enum GraphDebugMode	{ Areas, G, H, F, Penalty, Connections, Tags }

public enum GameSpeeds		{ Slow, Normal, Fast }

public enum TileDir			{ Right, Down, Left, Up, None }

public enum ConnectionType	{ Connection, ModifyNode }

public enum PlacementState	{ Waiting, Good, Bad }

public enum PathLog			{ None, Normal, Heavy, InGame, OnlyErrors }

/// <summary>
/// Callback signatures taking the AstarPath script, nothing, a Path or a NavGraph.
/// </summary>
public delegate void OnScanDelegate ( AstarPath script );

public delegate void OnVoidDelegate();

public delegate void OnPathDelegate ( Path p );

public delegate void OnGraphDelegate ( NavGraph graph );

public delegate Vector3[] GetNextTargetDelegate ( Path p, Vector3 currentPosition );

/// <summary>
/// _PackageManager relies on this order: Random must stay 0 and Health, Destroy, Freeze 1–3,
/// because it indexes packageNames with value minus one and stores these as ints in bonus slots.
/// </summary>
public enum PackageTypes { Random, Health, Destroy, Freeze }

public struct VoxelContour {
	public int		nverts;
	public int[]	verts;
	public int[]	rverts;
	public int		reg;
	public int		area;
}

public struct VoxelMesh {
	public Int3[]	verts;
	public int[]	tris;
}
