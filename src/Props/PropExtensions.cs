/*
 * Extension helpers for props and their modules. They find the prop node nearest a given node,
 * gather the nodes of props into a pooled or caller-supplied list, look up modules by type or
 * interface, and resolve the room tilemap a prop sits on. The node-gathering helpers all end in
 * AddRangeNotNullNoDuplicate on each prop's nodes. The module lookups all end in a linear scan of
 * the prop's modules that returns the first match.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap.Props
{
	public static partial class PropExtensions
	{
		public static Node NearestPropNodeFrom(this Prop prop, Node node)
		{
			if (prop == null || node == null || prop.Nodes.IsNullOrEmpty())
				return null;

			int dist = int.MaxValue;
			Node ret = null;

			foreach (Node n in prop.Nodes)
			{
				int d = node.Distance(n);
				// The strict comparison keeps the earliest node on ties: distances 3, 2, 2 pick
				// the second node.
				if (d < dist)
				{
					dist = d;
					ret = n;
				}
			}

			return ret;
		}

		#region Collections
		public static PoolableList<Node> PoolNodes<T>(this List<T> props, out List<Node> nodes) where T : PropModule
		{
			// The nodes list comes from the pool together with the returned handle, and it is
			// filled before returning.
			PoolableList<Node> ret = PoolableList<Node>.Pool(out nodes);
			props.FillNodes(nodes);
			return ret;
		}

		public static void FillNodes<T>(this List<T> props, List<Node> nodes) where T : PropModule
		{
			foreach (T prop in props)
				prop.FillNodes(nodes);
		}

		public static PoolableList<Node> PoolNodes(this List<Prop> props, out List<Node> nodes)
		{
			PoolableList<Node> ret = PoolableList<Node>.Pool(out nodes);
			FillNodes(props, nodes);
			return ret;
		}

		public static void FillNodes(this List<Prop> props, List<Node> nodes)
		{
			foreach (Prop prop in props)
				FillNodes(prop, nodes);
		}
		#endregion
		/// <summary>
		/// This uses the same scan as TryGetModule and discards the found module.
		/// </summary>
		public static bool HasModule<T>(this Prop prop) where T : PropModule => prop.TryGetModule<T>(out var m);
		public static bool TryGetModule<T>(this Prop prop, out T module) where T : PropModule => TryGetModuleGeneric(prop, out module);
		public static bool TryGetModule<T>(this PropModule prop, out T module) where T : PropModule
		{
			// A module looks through its owning prop, so a module with no prop finds nothing.
			if (prop?.Prop == null)
			{
				module = null;
				return false;
			}

			return prop.Prop.TryGetModule<T>(out module);
		}

		public static bool TryGetIInteractible(this Prop prop, out IInteractible module) => TryGetModuleGeneric(prop, out module);

		/// <summary>
		/// The first module of the prop that is a T: a module type or an interface modules
		/// implement.
		/// </summary>
		public static bool TryGetModuleGeneric<T>(this Prop prop, out T module)
		{
			// The order of Modules decides which module wins when several are a T.
			foreach (PropModule candidate in prop.Modules)
			{
				if (candidate is T found)
				{
					module = found;
					return true;
				}
			}
			module = default;
			return false;
		}

		public static void FillNodes(this Prop prop, List<Node> nodes) => nodes.AddRangeNotNullNoDuplicate(prop?.Nodes);

		public static int TileElevation(this PropModule prop)
		{
			// Elevation is the z component of the tile size, or 0 when there is no module or tile.
			if (prop == null || prop.PropTile.IsNull())
				return 0;

			return prop.PropTile.Size.z;
		}

		public static bool TryGetRoomTilemap(this Prop prop, out RoomTilemap propTilemap)
		{
			Tilemap tilemap = prop?.Tilemap;
			Room room = prop?.Room.Safe<TacticMapRoom>()?.RoomInstance;

			// With no room instance, this looks for a RoomTilemap component on the prop's own
			// tilemap. With a room, only a layer whose Tilemap is the prop's tilemap matches.
			if (room.IsNull())
			{
				if (tilemap.IsNull())
				{
					propTilemap = null;
					return false;
				}

				return tilemap.TryGetComponent(out propTilemap);
			}

			foreach (RoomTilemap tmLayer in room.AllTilemaps)
			{
				if (tilemap == tmLayer.Tilemap)
				{
					propTilemap = tmLayer;
					return true;
				}
			}

			propTilemap = null;
			return false;
		}

		/// <summary>
		/// A prop counts only when it has both a Hole module and a tile.
		/// </summary>
		public static bool IsLevelDesignHole(this Prop prop) => prop != null && prop.HasModule<Hole>() && prop.Tile.IsNotNull();

		public static bool IsLevelDesignHole<T>(this T hole) where T : PropModule => hole != null && hole.Prop.IsLevelDesignHole();
	}
}
