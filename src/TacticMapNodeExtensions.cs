/*
 * Extension helpers for pathfinding Nodes on a layered tactic map. Elevation is the raw z
 * coordinate, and altitude groups elevations in pairs. The rounded-position helpers lower odd
 * elevations by half a cell height, 0.25 when there is no grid, before converting positions to
 * grid cells. Other helpers test range at equal altitude, look up nodes by ground position, and
 * collect the nodes nearest a point.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

public static class TacticMapNodeExtensions
{
    public static int GetAltitude(this Node node)
    {
        // Any negative z maps to -1. Otherwise z 4 and z 5 both give altitude 2.
        if(node.Coordinates.z < 0)
        {
            return -1;
        }
        return node.Coordinates.z / 2;
    }
        
    public static bool HasSameAltitude(this Node node , Node other)
    {
        return node.GetAltitude() == other.GetAltitude();
    }

    /// <summary>
    /// Compares raw z, so z 4 and z 5 differ here even though HasSameAltitude treats them as equal.
    /// </summary>
    public static bool HasSameElevation(this Node node, Node other)
    {
        return node.Coordinates.z == other.Coordinates.z;
    }
    
    public static int Elevation(this Node node)
    {
        return node.Coordinates.z;
    }
    
    public static Vector3 RoundedElevatedPosition(this Node node, GridLayout grid)
    {
        Vector3 elevatedPos = node.ElevatedPosition;
        // An odd z shifts the elevated position down by half a cell, for example 0.25 without a
        // grid or with cells 0.5 high.
        if (node.Coordinates.z % 2 == 1)
        {
            float offset = (grid != null ? grid.cellSize.y / 2 : 0.25f);
            elevatedPos -= offset * Vector3.up;
        }
        return elevatedPos;
    }

    /**
     * Get elevated position as if its elevation were the one in parameter
     */
    public static Vector3 RoundedElevatedPosition(this Node node, GridLayout grid, int elevation)
    {
        // Steps up 0.25 per level from the base position. For elevation 3 with no grid, that is
        // +0.75, then -0.25 for odd, giving +0.5. In C#, -1 % 2 is -1, so only positive odd
        // elevations take the lowering branch.
        Vector3 elevatedPos = node.Position.AddY(0.25f * elevation);
        if (elevation % 2 == 1)
        {
            float offset = grid != null ? grid.cellSize.y / 2 : 0.25f;
            elevatedPos -= offset * Vector3.up;
        }

        return elevatedPos;
    }
    
    public static Vector3 RoundedBasePosition(this Node node, GridLayout grid)
    {
        Vector3 basePos = node.Position;
        // Uses the base z (BaseCoordinates), not the elevated one, to decide on the half-cell
        // shift.
        if (node.BaseCoordinates.z % 2 == 1)
        {
            float offset = (grid != null ? grid.cellSize.y / 2 : 0.25f);
            basePos -= offset * Vector3.up;
        }
        return basePos;
    }
    
    public static Vector3 RoundedElevatedPosition(this Node node)
    {
        return node.RoundedElevatedPosition(null);
    }
    
    public static Vector3 RoundedBasePosition(this Node node)
    {
        return node.RoundedBasePosition(null);
    }

    public static bool RoundsUpOrDownToSnappedPos(this Node node, Vector3 snappedPos, bool isOdd)
    {
        if (isOdd == false)
        {
            return false;
        }
        // Uses exact float equality, so the y values must differ by exactly 0.25 up or down. It is
        // true only for an odd node z with a matching x.
        bool snappedUp = (node.ElevatedPosition.y == ((snappedPos.y + 0.25f)));
        bool snappedDown = (node.ElevatedPosition.y == ((snappedPos.y - 0.25f)));
        if (node.Coordinates.z % 2 == 1)
        {
            if (node.ElevatedPosition.x == snappedPos.x && (snappedUp || snappedDown))
            {
                return true;
            }
        }

        return false;
    }

    public static Vector3Int RoundUpAndGetCell(this Node node, GridLayout grid)
    {
        Vector3 elevatedPos = node.RoundedElevatedPosition(grid);
        // Snaps the rounded elevated position to a cell, so odd elevations resolve to the cell
        // half a height below.
        return grid.WorldToCell(elevatedPos);
    }
    
    public static Vector3Int RoundUpAndGetBaseCell(this Node node, GridLayout grid)
    {
        Vector3 elevatedPos = node.RoundedBasePosition(grid);
        return grid.WorldToCell(elevatedPos);
    }

    /**
     * Gets cell at specified node's elevation
     */
    public static Vector3Int RoundUpAndGetCellWithElevation(this Node node, GridLayout grid, int elevation)
    {
        Vector3 elevatedPos = node.RoundedElevatedPosition(grid, elevation);
        return grid.WorldToCell(elevatedPos);
    }

    public static Vector3Int RoundUpAndGetCellWithElevation(this Node node, GridLayout grid)
    {
        // Passes the node's own z, giving the same cell as RoundUpAndGetCell apart from the
        // position source, which is Position plus 0.25 per level instead of ElevatedPosition.
        return node.RoundUpAndGetCellWithElevation(grid, node.Elevation());
    }
	
    public static bool TryFindNodeAtGroundPosition(this List<Node> nodes, Vector3 groundPosition, out Node node)
    {
        foreach(Node currentNode in nodes)
        {
            // Compares only x and y with Mathf.Approximately and ignores z, then returns the first
            // match in list order.
            if(Mathf.Approximately(currentNode.Position.x, groundPosition.x) && Mathf.Approximately(currentNode.Position.y, groundPosition.y))
            {
                node = currentNode;
                return true;
            }
        }

        node = null;
        return false;
    }
    
    /// <summary>
    /// Are nodes in range using the same vertical distance for range extremes<br/>
    /// Also need to be at the same altitude
    /// </summary>
    /// <param name="node"></param>
    /// <param name="other"></param>
    /// <param name="range"></param>
    /// <returns></returns>
    public static bool IsInRange(this Node node, Node other, int range)
    {
        if(node == null || other == null)
        {
            return false;
        }
        // Both nodes must share an altitude as well as being within the distance, so a node one
        // altitude up fails even at distance 0.
        return node.Distance(other) <= range && node.GetAltitude() == other.GetAltitude();
    }
    
    /// <summary>
    /// Are nodes in range using different vertical distance for range min and max<br/>
    /// Also need to be at the same altitude
    /// </summary>
    /// <param name="node"></param>
    /// <param name="other"></param>
    /// <param name="range"></param>
    /// <returns></returns>
    public static bool IsInRange(this Node node, Node other, Vector2Int range)
    {
        if(node == null || other == null)
        {
            return false;
        }
        return range.IsInRange(node.Distance(other)) && node.GetAltitude() == other.GetAltitude();
    }	

    public static void FillNodesAtPosition(this List<Node> graph, Vector3 targetPosition, List<Node> toFill, float maxDist)
    {
        using var _ = Rentetor.Tools.PoolableList<Node>.Pool(out List<Node> nodes);
        float minDist = maxDist;
        foreach(Node node in graph)
        {
            // Vector2.Distance drops z and measures against the elevated position. The first
            // minDist equals maxDist, so nodes exactly at maxDist still count.
            float dist = Vector2.Distance(targetPosition, node.ElevatedPosition);
            if(dist < minDist)
            {
                // A strictly closer node discards the earlier candidates. Nodes tied at the
                // current minimum are kept together, so with distances 2, 1 and 1 both nodes at
                // distance 1 remain.
                nodes.Clear();
                nodes.Add(node);
                minDist = dist;
            }
            else if(dist == minDist)
            {
                nodes.Add(node);
            }
        }
        // Appends to toFill without clearing it, skipping nulls and nodes already present.
        toFill.AddRangeNotNullNoDuplicate(nodes);
    }
}
