/*
 * Models a map object that covers one or more pathfinding nodes, is drawn as a tile in one tilemap
 * cell, and gets its behaviour from a list of modules. Building a prop registers it in PropsCache.
 * Deactivate, Reactivate and ReplaceWithFallback keep that cache, the cell's visual and the
 * modules in step, and report changes through an instance update callback. Fallback props form a
 * chain: each replacement adopts the next prop's tile, modules, nodes and barycentre, and
 * FallbacksCount records the steps so RestoreFallbacks can replay them from saved data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Tilemaps;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap
{
    public class Prop : IUpdateable, IUpdateable<Action>
    {
        private List<PropModule> _modules;
        private Action _onUpdatedCallback;
        private bool _active = true;
        private bool _flipped;
        /// <summary>
        /// Next prop in the fallback chain; null ends the chain.
        /// </summary>
        internal Prop Fallback { get; private set; }
        internal List<Node> Nodes { get; private set; }
        internal Vector3 Barycentre { get; private set; }
        internal TacticMapRoom Room { get; private set; }
        public bool Active => _active;
        /// <summary>
        /// Created lazily with room for 10, so modules can be added before anything else touches
        /// the list.
        /// </summary>
        internal List<PropModule> Modules => _modules ??= new List<PropModule>(10);
        internal Vector3Int Cell { get; private set; }
        internal int FallbacksCount { get; private set; }
        public MsTile Tile { get; private set; }
        public Node Origin { get; private set; }
        public Vector3Int Size
        {
            get
            {
                // A prop without a tile counts as one cell wide and one deep.
                if (Tile.IsNull())
                {
                    return new Vector3Int(1, 1, 0);
                }

                return Tile.Size;
            }
        }
        public string UniqueId { get; private set; }
        public Tilemap Tilemap { get; private set; }
        public Color Color
        {
            get
            {
                // Reads the colour back from the tilemap cell; white when there is no tilemap.
                if (Tilemap.IsNotNull())
                {
                    return Tilemap.GetColor(Cell);
                }
                return Color.white;
            }
        }
        /// <summary>
        /// Static and shared by every prop: it fires when a deactivation clears a visible tile, and
        /// when TriggerCallback is called.
        /// </summary>
        private static Action _onDeactivated;



        public Prop(Node node, TacticMapRoom room, Tilemap tilemap = null, bool spawned = false)
            : this(new List<Node> { node }, room, tilemap, spawned) { }

        /// <summary>
        /// The first node becomes Origin, so the list must not be empty. Spawned props get a null
        /// UniqueId. Origin is set before SetTilemap because the cell is derived from it. The cache
        /// entry made here indexes only nodes, because no modules exist yet; AddModule re-adds the
        /// prop so that its modules get indexed.
        /// </summary>
        public Prop(List<Node> nodes, TacticMapRoom room, Tilemap tilemap, bool spawned = false)
        {
            if (spawned)
            {
                UniqueId = null;
            }
            else
            {
                UniqueId = string.Format("{0} {1}", nodes[0].BaseCoordinates, tilemap?.name);
            }
            Room = room;
            Origin = nodes[0];
            Nodes = nodes;
            SetTilemap(tilemap);
            Barycentre = nodes.Barycentre();
            PropsCache.AddToCache(this);
        }

        ~Prop()
        {
            // An inactive prop was already removed from the cache by Deactivate, so only an active
            // one is removed here.
            if (!Active)
            {
                return;
            }
            PropsCache.RemoveFromCache(this);
        }
        
        internal void SetFallback(Prop fallback)
        {
            // A null argument keeps the current fallback instead of clearing it.
            if (fallback != null)
            {
                Fallback = fallback;
            }
        }

        public void SetTile(MsTile tile)
        {
            Tile = tile;
            // The cell is recomputed from the origin's world position only when the tilemap does
            // not already hold this tile there.
            if (Tilemap.IsNull() || Tilemap.GetTile<MsTile>(Cell) == tile)
            {
                return;
            }
            Cell = Tilemap.WorldToCell(Origin.Position);
        }

        internal void SetRoom(TacticMapRoom room)
        {
            Room = room;
        }

        public void AddModule(PropModule propModule)
        {
            Modules.Add(propModule);
            propModule.SetProp(this);
            // An active prop sets the module up at once and re-adds itself to the cache so the
            // module is indexed by type. On an inactive prop, setup waits for Reactivate.
            if (Active)
            {
                propModule.SetupProp();
                PropsCache.AddToCache(this);
                CallUpdateCallback();
            }
        }

        internal void Deactivate()
        {
            // Repeated calls do nothing. The cell is cleared only while it still shows this prop's
            // own tile, so a cell that now holds a different tile is left alone.
            if (!_active)
            {
                return;
            }

            _active = false;
            if (Tilemap.IsNotNull() && Tile.IsNotNull() && Tilemap.GetTile(Cell) == Tile)
            {
                ClearVisual();
                Tilemap.RefreshAllTiles();
                _onDeactivated?.Invoke();
            }

            foreach (PropModule propModule in Modules)
            {
                propModule.Deactivate();
            }
            PropsCache.RemoveFromCache(this);
            CallUpdateCallback();
        }
        
        /// <summary>
        /// Undoes Deactivate for the modules and the cache, but does not redraw the tile and does
        /// not invoke the update callback.
        /// </summary>
        internal void Reactivate()
        {
            if (_active)
            {
                return;
            }
            _active = true;
            foreach (PropModule propModule in Modules)
            {
                propModule.SetupProp();
            }
            PropsCache.AddToCache(this);
        }
        
        internal void ReplaceWithFallback()
        {
            // Example with chain A to B to C: the first call adopts B's data, sets Fallback to C
            // and FallbacksCount to 1. The second call adopts C, sets Fallback to C's fallback
            // (null) and the count to 2. A third call finds no fallback and deactivates the prop.
            if (!CanFallback())
            {
                Deactivate();
                return;
            }
            FallbacksCount++;
            // Removal runs while the old nodes and modules are still in place, so it clears
            // exactly the entries that were added; the prop is re-added with the new ones at the
            // end.
            PropsCache.RemoveFromCache(this);
            foreach (PropModule propModule in Modules)
            {
                propModule.Fallback(Fallback);
            }
            Tile = Fallback.Tile;
            // The module list is shared by reference with the fallback prop; the loop below
            // re-parents each module to this prop.
            _modules = Fallback._modules;
            Nodes = Fallback.Nodes;
            Barycentre = Fallback.Barycentre;
            // A composite fallback spawns its own tiles. Otherwise the single cell gets the
            // fallback tile, its colour (white if it has none), the current flip, and then the
            // tile's own transform, which replaces the flip matrix when it is not identity.
            if (this.TryGetModule(out CompositeTiles compositeTiles))
            {
                compositeTiles.SpawnTiles();
            }
            else
            {
                if (Tilemap.IsNotNull())
                {
                    Tilemap.SetTile(Cell, Fallback.Tile);
                }
                SetColor(Fallback.Tile?.color ?? Color.white);
                SetFlip();
                SetTileMatrix();
            }
            Fallback = Fallback.Fallback;
            foreach (PropModule propModule in Modules)
            {
                propModule.SetProp(this);
                propModule.SetupProp();
            }
            PropsCache.AddToCache(this);
            CallUpdateCallback();
        }
        
        internal void SetColor(Color color)
        {
            if (Tilemap.IsNull())
            {
                return;
            }
            // The colour lock has to be lifted first, or the tilemap keeps the tile's own colour.
            Tilemap.RemoveTileFlags(Cell, TileFlags.LockColor);
            Tilemap.SetColor(Cell, color);
        }

        internal void ReplaceVisual(Tile tile)
        {
            if (Tilemap.IsNull())
            {
                return;
            }
            ClearVisual();
            // Both locks are cleared so the new tile's colour and transform are applied to the
            // cell.
            Tilemap.RemoveTileFlags(Cell, TileFlags.LockColor | TileFlags.LockTransform);
            Tilemap.SetTileFlags(Cell, TileFlags.None);
            Tilemap.SetTile(Cell, tile);
        }

        internal void FlipX()
        {
            if (Tile == null)
            {
                return;
            }
            // Toggles the state, so two calls bring back the unflipped look.
            _flipped = !_flipped;
            SetFlip();
        }
        
        /// <summary>
        /// A module that implements IPropAnimPlayer takes over the whole animation. Otherwise each
        /// sprite overrides the cell's sprite for one frame, so 4 sprites take about 4 frames. The
        /// override is then cleared, and resetVisual refreshes the cell so it shows the base
        /// sprite.
        /// </summary>
        internal IEnumerator PlayAnim(List<Sprite> anim, bool resetVisual)
        {
            if (anim.IsNullOrEmpty())
            {
                yield break;
            }
            if (this.TryGetModuleGeneric(out IPropAnimPlayer propAnimPlayer))
            {
                yield return propAnimPlayer.PlayAnim(anim);
                yield break;
            }
            if (Tilemap.IsNull())
            {
                yield break;
            }
            if (Tile.IsNull())
            {
                yield break;
            }
            Tile.ClearAnimation(Cell);
            foreach (Sprite sprite in anim)
            {
                Tile.SetSprite(Cell, sprite);
                Tilemap.RefreshTile(Cell);
                yield return Tick.WaitForFrames(1);
            }
            Tile.ClearOverride(Cell);
            if (resetVisual)
            {
                Tilemap.RefreshTile(Cell);
            }
        }

        /// <summary>
        /// Assumes Tile and Tilemap are set; PlayLoop starts the looping override that this clears.
        /// </summary>
        internal void ResetDefaultAnimation()
        {
            Tile.ClearAnimation(Cell);
            Tilemap.RefreshTile(Cell);
        }

        internal void PlayLoop(List<Sprite> anim)
        {
            Tile.SetAnimation(Cell, anim.ToArray());
            Tilemap.RefreshTile(Cell);
        }

        internal Sprite GetSprite()
        {
            return Tilemap.GetSprite(Cell);
        }

        internal void ClearVisual()
        {
            Tilemap.SetTile(Cell, null);
        }

        /// <summary>
        /// With full, the label starts with the tile name and the tilemap name plus cell. It always
        /// ends with the modules joined by newlines.
        /// </summary>
        public string Label(bool full = false)
        {
            TileBase tile = Tilemap.SafeGetTile(Cell);
            string label = string.Empty;
            if (tile.IsNotNull() & full)
            {
                label += $"{tile.name}\n";
            }
            if (Tilemap.IsNotNull() & full)
            {
                label += $"{Tilemap.name} {Cell}\n";
            }
            label += Modules.ConcatToString("\n");
            return label;
        }

        /// <summary>
        /// Clears each module but keeps the active state and the cache entries.
        /// </summary>
        internal void Clear()
        {
            foreach (PropModule module in Modules)
            {
                module.ClearModule();
            }
        }

        internal void RestoreFallbacks(PropData data)
        {
            if (!data.active)
            {
                Deactivate();
                return;
            }
            // Replays the saved number of fallback steps, so the prop ends up with the module list
            // of the fallback it reached.
            for (int i = 0; i < data.fallbacksCount; i++)
            {
                ReplaceWithFallback();
            }
        }

        internal void Restore(TacticMapGraph graph, PropData data)
        {
            if (!data.active)
            {
                Deactivate();
                return;
            }
            foreach (PropModule module in Modules)
            {
                // The switch takes the first pattern that matches, so a module that also fits a
                // later case only gets the earlier case's restore. Modules with no matching case
                // are left untouched.
                switch (module)
                {
                    case SnakeBasket snakeBasket:
                        snakeBasket.Restore(data.destructibleData);
                        snakeBasket.Restore(data.snakeBasketData);
                        break;
                    case Sarcophagus sarcophagus:
                        sarcophagus.Restore(data.destructibleData);
                        sarcophagus.CallUpdateCallback();
                        break;
                    case Destructible destructible:
                        destructible.Restore(data.destructibleData);
                        destructible.CallUpdateCallback();
                        break;
                    case Flame flame:
                        flame.Restore(graph, data.flameData);
                        flame.CallUpdateCallback();
                        break;
                    case HolyFire holyFire:
                        holyFire.Restore(data.holyFireData);
                        break;
                    case Quicksand quicksand:
                        quicksand.Restore(data.quicksandData);
                        break;
                    case ExplorerCristal explorerCristal:
                        explorerCristal.Restore(graph, data.explorerCristalData);
                        break;
                    case LandMine landMine:
                        landMine.Restore(data.landMineData);
                        break;
                    case Incubator incubator:
                        incubator.Restore(data.incubatorData);
                        break;
                }
            }
        }

        internal void SetTilemap(Tilemap tilemap)
        {
            Tilemap = tilemap;
            // With a null tilemap, the previous Cell is kept.
            if (Tilemap.IsNotNull())
            {
                Cell = Origin.RoundUpAndGetCell(Tilemap);
            }
        }

        public bool ContainsNode(Node node)
        {
            return Nodes.Contains(node);
        }

        internal void AfterHit()
        {
            foreach (PropModule module in Modules)
            {
                module.AfterHit();
            }
        }
        
        public override string ToString()
        {
            if (Tilemap.IsNull())
            {
                return $"Prop (spawned) {Origin}";
            }
            TileBase tile = Tilemap.GetTile(Cell);
            return $"{tile?.name} {Origin}";
        }
        
        public static void RegisterDeactivatedCallback(Action callback, bool toggle)
        {
            // Removing first prevents a double registration; passing false only unregisters.
            _onDeactivated -= callback;
            if (toggle)
            {
                _onDeactivated += callback;
            }
        }

        public static void TriggerCallback()
        {
            _onDeactivated?.Invoke();
        }
        
        private IEnumerator Loop(List<Sprite> anim)
        {
            if (anim.IsNullOrEmpty())
            {
                yield break;
            }
            if (Tilemap.IsNull())
            {
                yield break;
            }
            if (Tile.IsNull())
            {
                yield break;
            }

            // Cycles through the sprites one frame each and never ends on its own; only stopping
            // the coroutine ends it.
            while (true)
            {
                foreach (Sprite sprite in anim)
                {
                    Tile.SetSprite(Cell, sprite);
                    Tilemap.RefreshTile(Cell);
                    yield return Tick.WaitForFrames(1);
                }
            }
        }

        private void SetTileMatrix()
        {
            Matrix4x4 matrix = Tile.transform;
            // An identity transform is skipped so it does not overwrite the flip matrix that
            // SetFlip just set.
            if (matrix.isIdentity)
            {
                return;
            }
            if (Tilemap.IsNull())
            {
                return;
            }

            Tilemap.SetTransformMatrix(Cell, matrix);
            Tilemap.RefreshTile(Cell);
        }

        private void SetFlip()
        {
            // A 180-degree turn about Y mirrors the sprite horizontally.
            Matrix4x4 matrix = Matrix4x4.Rotate(_flipped ? Quaternion.Euler(0, -180, 0) : Quaternion.identity);
            if (Tilemap.IsNotNull())
            {
                Tilemap.SetTransformMatrix(Cell, matrix);
                Tilemap.RefreshTile(Cell);
            }
        }
        
        private bool CanFallback()
        {
            if (Fallback == null || Fallback.Tile.IsNull())
            {
                return false;
            }
            // A composite fallback is accepted whatever its sprite; any other fallback needs a
            // tile with a sprite.
            if (Fallback.TryGetModule(out CompositeTiles _))
            {
                return true;
            }
            return ((Tile) Fallback.Tile).sprite.IsNotNull();
        }

        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            // There is no duplicate guard here, so a callback registered twice runs twice.
            if (toggle)
            {
                _onUpdatedCallback += callback;
                return;
            }
            _onUpdatedCallback -= callback;
        }

        public void CallUpdateCallback()
        {
            _onUpdatedCallback?.Invoke();
        }
    }
}
