/*
 * Links an area to its biome data and rest-site scene; Validate labels it from the biome's Name.
 */
using System;
using UnityEngine;

[Serializable]
public class AreaReference
{
	[HideInInspector]
	public string name;
	public EArea Area;
	public TilemapLevelBiome AreaTilemapData;
	public SceneReference RestSite;

	public void Validate()
	{
		name = AreaTilemapData ? AreaTilemapData.Name : "No Area Assigned";
	}
}
