/*
 * Places UI over things on the tactic map by returning a world position: the thing's base position
 * plus an offset from per-sheet or per-tile tables, or the default offset when a table has no
 * entry. The Target and entity overloads switch on the target type and pass the object to the
 * typed overloads. A destructible that belongs to a character is placed as that character. Bosses
 * sit over the centre of their nodes plus the default offset, and miners get no offset.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.Vehicles;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [CreateAssetMenu(fileName = "ViewOffsetTable", menuName = "ValleLia/TacticMap/UI/ViewOffsetTable")]
    public class ViewOffsetTable : RentetorScriptableObject
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CharacterSheetOffsetTable _characterOffsetTable;
        [SerializeField] private VehicleSheetOffsetTable _vehicleOffsetTable;
        [SerializeField] private TileOffsetTable _tileOffsetTable;
        [SerializeField] private Vector3 _default;
        
        public Vector3 GetWorldPosition(Target target) {
            switch (target.TargetType) {
                case ETargetType.Character:
                    return GetWorldPosition(target.GetCharacterTarget());

                case ETargetType.Destructible:
                    var destructible = target.Destructible;
                    // A destructible tied to a character follows that character's view and sheet
                    // offset instead of the prop tile's offset.
                    if (destructible.CharacterInstance != null)
                    {
                        return GetWorldPosition(destructible.CharacterInstance);
                    }
                    else
                    {
                        return GetWorldPosition(target.Destructible);
                    }
                case ETargetType.Vehicle:
                    return GetWorldPosition(target.GetVehicleTarget());

                case ETargetType.Miner:
                    if (target.TryGetMinerTarget(out var minerInstance) )
                        return GetWorldPosition(minerInstance);

                    // When the miner can't be resolved, this returns Vector3.zero, not the default
                    // offset.
                    return default;

                case ETargetType.BossModule:
                // Any other target type is treated as a boss module.
                default:
                    return GetWorldPosition(target.BossModule);
            }
        }

        public Vector3 GetWorldPosition(SEntity entity)
        {
            // The object is cast with as, so an object of another kind reaches the typed overload
            // as null.
            switch (entity.entityType)
            {
                case ETargetType.Character:
                    return GetWorldPosition((entity.entity as CharacterInstance));

                case ETargetType.Destructible:
                    var destructible = entity.destructible;
                    if (destructible.CharacterInstance != null)
                    {
                        return GetWorldPosition(destructible.CharacterInstance);
                    }
                    else
                    {
                        return GetWorldPosition(destructible);
                    }
                case ETargetType.Vehicle:
                    return GetWorldPosition(entity.entity as VehicleInstance);
                
                case ETargetType.Miner:
                    return GetWorldPosition(entity.entity as MinerInstance);

                default:
                    // Unlisted types are cast to a boss here, while the Target overload sends them
                    // to the boss module instead.
                    return GetWorldPosition(entity.entity as BossInstance);
            }
        }

        public Vector3 GetWorldPosition(CharacterInstance character)
        {
            // Uses the view's live transform, so the result follows the character while it moves.
            return character.View.transform.position + GetOffset(character.Sheet);
        }

        /// <summary>
        /// For previews: the caller's simulated position replaces the view position, and the same
        /// sheet offset is added.
        /// </summary>
        public Vector3 GetWorldPosition(CharacterInstance character, Vector3 simulatedPosition)
        {
            return simulatedPosition + GetOffset(character.Sheet);
        }

        public Vector3 GetWorldPosition(PropModule module)
        {
            return module.Barycentre + GetOffset(module.PropTile);
        }

        /// <summary>
        /// The cast picks the PropModule overload; without it, the call would resolve to this same
        /// method and recurse.
        /// </summary>
        public Vector3 GetWorldPosition(Destructible destructible) => GetWorldPosition((PropModule)destructible);

        /// <summary>
        /// A boss module, as its boss, is placed over the centre of all nodes the boss occupies, with
        /// the boss's current node used when there is no map.
        /// </summary>
        public Vector3 GetWorldPosition(BossModuleInstance bossModule) => GetWorldPosition(bossModule.Owner);

        /// <summary>
        /// Starts from the boss's current node. With a map, the nodes the boss covers are gathered
        /// in a pooled list and their barycentre is used instead; for example, nodes at (0,0,0) and
        /// (2,0,0) give (1,0,0). The default offset is then added.
        /// </summary>
        public Vector3 GetWorldPosition(BossInstance boss)
        {
            var map = _flow.TacticMap;
            var barycentre = boss.CurrentNode.ElevatedPosition;
            if (map != null)
            {
                using (PoolableList<Node>.Pool(out var nodes))
                {
                    boss.FillNodes(map, nodes);
                    barycentre = nodes.Barycentre();
                }
            }

            return barycentre + _default;
        }
        
        public Vector3 GetWorldPosition(Prop prop)
        {
            return prop.Barycentre + GetOffset(prop.Tile);
        }

        public Vector3 GetWorldPosition(VehicleInstance vehicle)
        {
            return vehicle.View.transform.position + GetOffset(vehicle.Sheet);
        }

        /// <summary>
        /// Places a vehicle on a given node, such as one it hasn't reached yet.
        /// </summary>
        public Vector3 GetWorldPosition(VehicleInstance vehicle, Node node)
        {
            return node.ElevatedPosition + GetOffset(vehicle.Sheet);
        }

        /// <summary>
        /// Returns the offset only. A miner target has no case here, so it takes the boss module
        /// branch and gets the default offset.
        /// </summary>
        public Vector3 GetOffset(Target target) {
            switch (target.TargetType) {
                case ETargetType.Character:
                    return GetOffset(target.GetCharacterTarget().Sheet);

                case ETargetType.Destructible:
                    var destructible = target.Destructible;
                    if (destructible.CharacterInstance != null)
                    {
                        return GetOffset(destructible.CharacterInstance.Sheet);
                    }
                    else
                    {
                        return GetOffset(target.Destructible.PropTile);
                    }

                case ETargetType.Vehicle:
                    return GetOffset(target.GetVehicleTarget().Sheet);

                case ETargetType.BossModule:
                default:
                    return GetOffset(target.BossModule);
            }
        }
        
        /// <summary>
        /// The module is ignored, and every boss module gets the default offset.
        /// </summary>
        private Vector3 GetOffset(BossModuleInstance bossModule)
        {
            return _default;
        }

        public Vector3 GetOffset(Rentetor.ValleLia.Characters.CharacterSheet character) {
            // Looks the sheet up in the character table and falls back to the default offset when
            // it has no entry.
            return _characterOffsetTable.TryGetOffset(character, out var o) ? o : _default;
        }

        public Vector3 GetOffset(VehicleSheet vehicle) {
            return _vehicleOffsetTable.TryGetOffset(vehicle, out var o) ? o : _default;
        }

        public Vector3 GetOffset(MsTile tile) {
            return _tileOffsetTable.TryGetOffset(tile, out var o) ? o : _default;
        }
        
        public Vector3 GetWorldPosition(MinerInstance character)
        {
            // Miners get their view position with no offset added.
            return character.View.transform.position;
        }
    }
}
