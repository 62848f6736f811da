/*
 * Assigns height data to the areas of a generated map by constraint propagation. GenerateHeights
 * collects each area's candidate height data, then runs one Calculate round per area. Each round
 * settles one area's height and prunes the candidates of its pending neighbours so that shared
 * edges agree. Areas that already carry height data are settled first; after that, the pending
 * area with the fewest original candidates goes next. Any area still without data at the end gets
 * a random pick from its remaining candidates.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeightGeneration : MonoBehaviour
{
    public void GenerateHeights(GeneratedMap map)
    {
        Dictionary<TilemapArea, List<TilemapHeightData.HeightData>> availableHeightPrefabs =
            new Dictionary<TilemapArea, List<TilemapHeightData.HeightData>>();
        Dictionary<TilemapArea, int> availableHeightPrefabsCount = new Dictionary<TilemapArea, int>();
        foreach (TilemapArea area in map.AllAreas)
        {
            // Areas that come with height data keep that single entry as their only candidate.
            // They are left out of the count map, so SelectStartArea never chooses them.
            if (area.IsPremadeArea || area.HeightData != null)
            {
                availableHeightPrefabs.Add(area, new List<TilemapHeightData.HeightData> { area.HeightData });
            }
            else
            {
                availableHeightPrefabs.Add(area,
                    area.AreaPrefab.GetComponentInChildren<TilemapHeightData>(true).GetAllAvailableHeightData());
                // The count is taken before any pruning and is never refreshed, so SelectStartArea
                // compares the original candidate totals, not the pruned list lengths.
                availableHeightPrefabsCount.Add(area, availableHeightPrefabs[area].Count);
            }
        }


        // Each Calculate call removes exactly one area from availableHeightPrefabs, so one round
        // per entry works through all of them.
        int maxRound = availableHeightPrefabs.Count;
        for (int round = 0; round < maxRound; round++)
        {
            Calculate(ref availableHeightPrefabs, ref availableHeightPrefabsCount, round);
        }

        // This is a fallback for any area still lacking height data: it picks uniformly from that
        // area's pruned candidate list.
        foreach (TilemapArea area in map.AllAreas)
        {
            if (area.HeightData == null)
            {
                List<TilemapHeightData.HeightData> possibleData = availableHeightPrefabs[area];
                area.HeightData = possibleData[Random.Range(0, possibleData.Count)];
            }
        }
    }

    // ReSharper disable Unity.PerformanceAnalysis
    private void Calculate(ref Dictionary<TilemapArea, List<TilemapHeightData.HeightData>> availableHeightPrefabs,
        ref Dictionary<TilemapArea, int> availableHeightPrefabsCount, int round)
    {
        // seek premade areas (which already have a height prefab set)
        List<TilemapArea> areasWithAlreadyDefinedHeight =
            (from x in availableHeightPrefabs.Keys.ToList()
                where x.IsPremadeArea || x.HeightData != null
                select x).ToList();

        TilemapArea area = null;
        // Areas with preset height are settled first so their edges constrain the others. Pending
        // areas only receive data when they are processed, and they then leave the map, so this
        // branch only finds preset areas.
        if (areasWithAlreadyDefinedHeight.Count > 0)
        {
            area = areasWithAlreadyDefinedHeight[Random.Range(0, areasWithAlreadyDefinedHeight.Count)];
        }
        else
        {
            area = SelectStartArea(availableHeightPrefabsCount);
        }

        List<TilemapHeightData.HeightData> possibleHeightData = availableHeightPrefabs[area];

        int wantedHeightConnectors = 0;

        // Each side not already fixed by a neighbour gets one roll against HeightChance. For
        // example, with two fixed sides and a chance of 0.5, the wanted count ends up as 0, 1 or
        // 2.
        int toCheck = 4 - (area.FixedHeights.Count);
        for (int i = 0; i < toCheck; i++)
        {
            if (Random.value < LevelGenerator.Instance.Map.MapBubble.HeightChance)
            {
                wantedHeightConnectors++;
            }
        }

        TilemapHeightData.HeightData heightData =
            SelectHeightData(area, possibleHeightData, wantedHeightConnectors);

        area.HeightData = heightData;

        // Removing the area here is what makes UpdateNeighbours skip it later and keeps the round
        // count in GenerateHeights correct.
        availableHeightPrefabs.Remove(area);
        availableHeightPrefabsCount.Remove(area);

        // The list is seeded with the area itself, so it is never treated as its own neighbour
        // during this update.
        List<TilemapArea> updatedAreas = new List<TilemapArea> { area };

        UpdateNeighbours(ref updatedAreas, ref availableHeightPrefabs, ref availableHeightPrefabsCount, area);
    }

    private TilemapHeightData.HeightData SelectHeightData(TilemapArea area,
        List<TilemapHeightData.HeightData> possibleHeightData, int wantedHeightConnectors)
    {
        // ReSharper disable once RedundantAssignment ; why should ReSharper suggest to remove the assignment that is important...
        TilemapHeightData.HeightData heightData = null;

        List<TilemapHeightData.HeightData> evaluatedHeightData = new List<TilemapHeightData.HeightData>();

        List<float> evaluations = new List<float>();

        List<TilemapHeightData.HeightData> perfectFitHeightDatas = new List<TilemapHeightData.HeightData>();
        for (int i = 0; i < possibleHeightData.Count; i++)
        {
            TilemapHeightData.HeightData data = possibleHeightData[i];
            evaluatedHeightData.Add(data);
            evaluations.Add(GetEvaluation(area, data, wantedHeightConnectors, out bool perfectFit));
            if (perfectFit)
            {
                perfectFitHeightDatas.Add(data);
            }
        }

        // Candidates whose connector count exactly equals the wanted count win outright; the
        // weighted draw below is only used when none matches.
        if (perfectFitHeightDatas.Count > 0)
        {
            // if there are datas with perfect fit, select a random one
            return perfectFitHeightDatas[
                Mathf.RoundToInt(Random.value * (perfectFitHeightDatas.Count - 1))];
        }

        // The index refers to both evaluations and evaluatedHeightData, which were filled in the
        // same order.
        int index = Utils.DetermineRandomWeighted(evaluations.ToArray());

        // the higher the eval value is, the better is the fit; select weighted by it
        heightData = evaluatedHeightData[index];

        return heightData;
    }

    private float GetEvaluation(TilemapArea area, TilemapHeightData.HeightData data,
        int wantedHeightConnectors, out bool perfectFit)
    {
        float eval = 4; // 4 is max

        // Worked example: with 2 connectors wanted, data with 2 scores 4 and is a perfect fit;
        // data with 3 scores 4-1+1=4; data with 0 scores 2. Having too many connectors is
        // penalised less than having too few.
        int difference = Mathf.Abs(wantedHeightConnectors - data.HeightCount());

        perfectFit = difference == 0;

        eval -= difference;

        if (difference != 0)
        {
            if (data.HeightCount() > wantedHeightConnectors)
            {
                eval++;
            }
        }


        return eval;
    }

    private void UpdateNeighbours(ref List<TilemapArea> updatedAreas,
        ref Dictionary<TilemapArea, List<TilemapHeightData.HeightData>> availableHeightPrefabs,
        ref Dictionary<TilemapArea, int> availableHeightPrefabsCount, TilemapArea area)
    {
        // neighbors and connectingDirections are read with the same index, so the two lists must
        // stay parallel.
        for (int i = 0; i < area.neighbors.Count; i++)
        {
            TilemapArea neighbor = area.neighbors[i];
            // Neighbours that are already settled have left availableHeightPrefabs and are not
            // constrained again.
            if (updatedAreas.Contains(neighbor) || !availableHeightPrefabs.Keys.Contains(neighbor))
            {
                continue;
            }

            updatedAreas.Add(neighbor);

            string direction = area.connectingDirections[i];
            string localDirection = area.DetermineLocalDirection(direction);

            // A neighbour lying to the N touches this area on its own S side; that side is then
            // rotated back by the neighbour's PrefabRotation into the prefab's own frame.
            string fixedDirection = area.RotateDirection(ReverseDirection(direction), -neighbor.PrefabRotation);

            neighbor.FixedHeights.Add(fixedDirection);

            List<TilemapHeightData.HeightData> dataToRemove =
                neighbor.AreaPrefab.GetComponentInChildren<TilemapHeightData>(true)
                    .GetNonMatchingHeightData(fixedDirection, area.HeightData.IsHeight(localDirection));

            // Only candidates whose height on the shared edge matches this area's height on its
            // side survive.
            availableHeightPrefabs[neighbor].RemoveAll(x => dataToRemove.Contains(x));
        }
    }

    private TilemapArea SelectStartArea(Dictionary<TilemapArea, int> availableHeightPrefabsCount)
    {
        TilemapArea area = null;
        int heighestHeightCount = -1;

        foreach (TilemapArea key in availableHeightPrefabsCount.Keys)
        {
            // This keeps the area with the smallest candidate count; on a tie, the first one found
            // stays.
            if (area == null || availableHeightPrefabsCount[key] < heighestHeightCount)
            {
                area = key;
                heighestHeightCount = availableHeightPrefabsCount[key];
            }
        }

        return area;
    }

    private string ReverseDirection(string direction)
    {
        switch (direction)
        {
            case "N":
                return "S";
            case "E":
                return "W";
            case "S":
                return "N";
            case "W":
                return "E";
        }

        return "";
    }
}
