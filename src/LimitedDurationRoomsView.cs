/*
 * Shows rooms whose presence lasts a fixed number of turns: a remaining-turn digit at each room's
 * barycentre and, for rooms with one turn or less left, sprite frontiers toward neighbouring rooms
 * in every direction. Redraws happen only when the turn count or the set of revealed rooms
 * changes. This is tracked by _turnOfLastDraw and a pooled copy of the revealed rooms, both reset
 * by OnClear. Frontier sprites use per-elevation copies of one template material. The copies are
 * kept in Materials and handed out again on later draws through GetMaterial.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
	internal class LimitedDurationRoomsView : SubGraphPainter
	{
		#region Statics

		private static EDirection[] AllDirections
		{
			get
			{
				return TilemapGraphComputer.AllDirections;
			}
		}
		
		private static readonly int ElevationPropertyId = Shader.PropertyToID("_areaElevation");

		#endregion

		#region Serialized Fields

		[SerializeField]
		private TacticMapFlowManager _flow;

		[SerializeField]
		private Material _material;

		[SerializeField]
		private SpriteRangeValue _spriteRangeValue;

		[SerializeField]
		private BoolValueRef _drawFromTheSourceRoom;

		[SerializeField]
		private BoolValueRef _ignoreElevation;

		[SerializeField]
		private SpriteFont _font;

		[SerializeField]
		private DropLimitedDurationRoomsFlowPostProcessor _postProcessor;

		[SerializeField]
		private Color _remainingTurnsColor = Color.white;

		#endregion

		#region Private fields

		private List<Material> _materials;
		/// <summary>
		/// Lazily pooled snapshot of the revealed rooms at the last draw; freed in OnDestroy.
		/// </summary>
		private PoolableList<TacticMapRoom> _revealedRoomsCache;
		/// <summary>
		/// -1 never matches a turn count, so it forces the next NeedsRedraw to return true.
		/// </summary>
		private int _turnOfLastDraw = -1;

		#endregion

		#region Properties

		private List<Material> Materials
		{
			get { return _materials ??= new List<Material>(); }
		}

		private PoolableList<TacticMapRoom> RevealedRoomsCache
		{
			get
			{
				return _revealedRoomsCache ??= PoolableList<TacticMapRoom>.Pool();
			}
		}

		#endregion

		#region Unity Methods

		private void OnDestroy()
		{
			_revealedRoomsCache?.Free();
		}

		#endregion

		#region Fetch Methods

		protected override bool NeedsRedraw(Node target)
		{
			// Redraw when the turn changed, no snapshot exists yet, or the revealed rooms differ
			// from the snapshot.
			if (_flow.Turns != _turnOfLastDraw || _revealedRoomsCache == null || !_revealedRoomsCache.List.Identical(_flow.TilemapGraph.RevealedRooms))
			{
				return true;
			}

			return false;
		}

		protected override void OnClear()
		{
			_turnOfLastDraw = -1;
			_revealedRoomsCache?.List?.Clear();
		}

		internal override void FetchAndDraw()
		{
			base.FetchAndDraw();

			var tilemap = _flow?.TilemapGraph;
			var tacticMap = tilemap?.Graph;

			if (tilemap.IsNull() || tacticMap == null)
			{
				return;
			}
			
			// The snapshot and turn are recorded before the fixed-duration check, so a draw that
			// finds no limited rooms still counts as up to date.
			RevealedRoomsCache.List.Synchronize(tilemap.RevealedRooms);
			_turnOfLastDraw = _flow.Turns;

			var tileRange = _spriteRangeValue.SafeGetValue();

			// availableMaterials is drawn from the cached Materials for this draw; GetMaterial
			// removes entries from it as elevations claim them.
			using (PoolableExtensions.Pool(Materials, out List<Material> availableMaterials))
			{
				// Maps each elevation met in this draw to its material, so all nodes at the same
				// elevation share one material.
				using (PoolableDictionary<int, Material>.Pool(out Dictionary<int, Material> materials))
				{
					using (PoolableDictionary<TacticMapRoom, int>.Pool(out Dictionary<TacticMapRoom, int> rooms))
					{
						if (_flow.FillRoomsWithFixedDuration(rooms) == false)
						{
							// Room with infinite duration do not need to be displayed
							return;
						}

						foreach (var pair in rooms)
						{
							DrawRemainingTurns(pair.Key, pair.Value);

							// Frontiers are drawn only for rooms with at most one turn left.
							if (pair.Value <= 1)
							{
								// Draw frontier
								foreach (EDirection direction in AllDirections)
								{
									DrawFrontier(tacticMap, tileRange, availableMaterials, materials, pair.Key, direction);
								}
							}
						}
					}
				}
			}
		}

		private void DrawFrontier(TacticMapGraph tacticMap, SpriteRange tileRange, List<Material> availableMaterials, Dictionary<int, Material> materials, TacticMapRoom room, EDirection direction)
		{
			using (PoolableList<Node>.Pool(out List<Node> nodesToComeFrom))
			{
				using (PoolableList<Node>.Pool(out List<Node> roomNodes))
				{
					room.FillNodes(roomNodes);
					tacticMap.FillNextRoomFrontierNodes(room, direction, nodesToComeFrom);
					// roomNodes keeps only the room's nodes that are not on the frontier toward
					// the next room in this direction.
					roomNodes.RemoveRange(nodesToComeFrom);

					// _drawFromTheSourceRoom swaps the roles: when true, sprites are placed on the
					// frontier nodes and shaped by neighbours inside the room; when false, the
					// reverse.
					List<Node> fromNodes = _drawFromTheSourceRoom.SafeGetOrDefault() ? nodesToComeFrom : roomNodes;
					List<Node> toNodes = _drawFromTheSourceRoom.SafeGetOrDefault() ? roomNodes : nodesToComeFrom;

					foreach (Node fromNode in fromNodes)
					{
						Material material = GetMaterial(fromNode, materials, availableMaterials);

						// The neighbour cache tells the sprite range which adjacent nodes belong
						// to toNodes, optionally ignoring elevation, so the right border sprites
						// are picked.
						using (NeighborsCache cache = NeighborsCache.Pool(fromNode, toNodes, _ignoreElevation.SafeGetOrDefault()))
						{
							DrawSprites(fromNode, cache, tileRange, material);
						}
					}
				}

			}
		}

		private void DrawSprites(Node node, NeighborsCache cache, SpriteRange range, Material material)
		{
			using (PoolableList<SSprite>.Pool(out List<SSprite> sprites))
			{
				range.FillSprites(cache, sprites);

				foreach (var s in sprites)
				{
					Draw(node, s.sprite, s.flipX, s.flipY, s.color, material);
				}
			}
		}

		/// <summary>
		/// Fills <paramref name="materials"/> with different materials per elevation, recycling the available ones 
		/// from <paramref name="available"/>.
		/// </summary>
		private Material GetMaterial(Node node, Dictionary<int, Material> materials, List<Material> available)
		{
			// Example: the first node at elevation 2 with two cached materials takes the last one
			// and sets _areaElevation to 2. A later node at elevation 5 takes the other. A third
			// elevation finds none left and clones _material, adding the clone to Materials for
			// reuse on later draws.
			int elevation = node.Elevation();

			if (materials.TryGetValue(elevation, out var material))
			{
				return material;
			}

			if (available.IsNullOrEmpty())
			{
				materials[elevation] = material = new Material(_material);
				Materials.Add(material);
			}
			else
			{
				materials[elevation] = material = available.RemoveAndGetLast();
			}

			material.SetInt(ElevationPropertyId, elevation);
			
			return material;
		}

		private void DrawRemainingTurns(TacticMapRoom room, int turnsLeft)
		{
			// The post processor maps the room's duration to the value displayed.
			turnsLeft = _postProcessor.GetTurnsLeft(turnsLeft);

			using (room.PoolNodes(out var nodes))
			{
				Node barycentre = _flow.TacticMap.Barycentre(nodes);
				// Only the first character of the number is looked up in the sprite font, e.g. 3
				// gives '3' and 12 gives '1'.
				Sprite sprite = _font.GetSprite(turnsLeft.ToString()[0]);

				// Drawn with a null material, unlike the frontier sprites.
				Draw(barycentre, sprite, false, false, _remainingTurnsColor, null);
			}
		}

		#endregion
	}
}
