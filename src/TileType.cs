/*
 * Lists three tile kinds; Empty comes first, so a default tile is Empty.
 */
using UnityEngine;

public enum TileType {
	Empty,
	Block,
	OneWay
}
