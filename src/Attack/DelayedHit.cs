/*
 * Tracks attacks that are announced now and resolved later on the tactic map. Each DelayedHit
 * records an attacker, origin node, pivot, direction, affected nodes, weapon sheet and an optional
 * target and owner, and is taken from and returned to a static pool. DelayedHitData flattens a hit
 * into ids and grid coordinates so it can be serialized and compared, and the graph-based Pool
 * overload rebuilds a live hit from that data. DelayedHitsListValue is a scriptable object that
 * holds the shared list of pending hits, and each method that changes the list raises onUpdate.
 * The extension classes query that list by node, attacker or target, and they merge areas of
 * effect into pooled lists that the caller must dispose.
 */
namespace Rentetor.ValleLia.TacticMap.Attack
{
    using Rentetor.ValleLia.Pathfinding;
    using Rentetor.ValleLia.TacticMap.Weapons;
    using Rentetor.ValleLia.Weapons;
    using Rentetor.Tools;
    using Rentetor.Tools.GUI;
    using Rentetor.Helpers.Coroutines;
    using Sirenix.OdinInspector;
    using Sirenix.Utilities;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Helpers that read character targets out of attack and target contexts by using temporary
    /// pooled lists.
    /// </summary>
    public static class TargetsContextExtensions
    {
        /// <summary>
        /// Forwards to the TargetsContext overload below, using the attack's own targets context.
        /// </summary>
        public static void FillTargets(this AttackContext attack, List<CharacterInstance> toFill, TargetsContext.ETargetFilter targetFilter)
        {
            attack.TargetsContext.FillTargets(toFill, targetFilter);
        }

        /// <summary>
        /// Gathers character-type targets that pass the filter into a pooled Target list, then
        /// copies each one that resolves to a CharacterInstance into toFill. Nulls and duplicates
        /// are skipped. toFill is not cleared first, so the results are appended to whatever it
        /// already holds.
        /// </summary>
        public static void FillTargets(this TargetsContext targetsContext, List<CharacterInstance> toFill, TargetsContext.ETargetFilter targetFilter)
        {
            // The pooled list goes back to its pool when this block ends, so no reference to it
            // may outlive the block.
            using (PoolableList<Target>.Pool(out var targets))
            {
                targetsContext.FillTargets(targets, targetFilter, ETargetType.Character);

                foreach (var target in targets)
                {
                    if (target.TryGetCharacterTarget(out var instance))
                    {
                        toFill.AddNotNullNoDuplicate(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true on the first target in the filtered list that matches the destructible.
        /// Returning from inside the using block still disposes the pooled list.
        /// </summary>
        public static bool HasTarget(this TargetsContext context, Rentetor.ValleLia.TacticMap.Props.Destructible destructible, TargetsContext.ETargetFilter targetType)
        {
            using (var list = context.GetPoolableTargetList(targetType))
            {
                foreach (var target in list)
                {
                    if (target.Matches(destructible))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same scan as above, but it matches on the target's type instead of on a specific
        /// destructible.
        /// </summary>
        public static bool HasTarget(this TargetsContext context, ETargetType type, TargetsContext.ETargetFilter targetType)
        {
            using (var list = context.GetPoolableTargetList(targetType))
            {
                foreach (var target in list)
                {
                    if (target.TargetType == type)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Serializable snapshot of a DelayedHit that keeps ids and base grid coordinates instead of
    /// live object references.
    /// </summary>
    [Serializable]
    public struct DelayedHitData : IEquatable<DelayedHitData>
    {
        public string attackerId;
        public string weaponId;
        public Vector3Int origin;
        public Vector3Int pivot;
        public EDirection direction;
        public Vector3Int[] nodes;
        public string targetId;
        public string ownerId;

        /// <summary>
        /// Reads hit.attacker and hit.weaponSheet without null checks, so both must be set. The
        /// pivot is read through the property, so for a hit whose Target stands on a node, the
        /// target's current node is stored rather than the original pivot. A missing target or
        /// owner is stored as an empty id.
        /// </summary>
        public DelayedHitData(DelayedHit hit)
        {
            attackerId = hit.attacker.UniqueId;
            weaponId = hit.weaponSheet.UniqueId;
            origin = hit.origin.BaseCoordinates;
            pivot = hit.pivot.BaseCoordinates;
            direction = hit.direction;
            nodes = new Vector3Int[hit.nodes.Count];
            targetId = hit.TargetId;
            ownerId = hit.OwnerId;

            // Copies the coordinates one node at a time into the array sized above, keeping the
            // hit's node order.
            for (int i = 0, c = hit.nodes.Count; i < c; i++)
            {
                nodes[i] = hit.nodes[i].BaseCoordinates;
            }
        }

        /// <summary>
        /// Compares every field, and compares the node arrays through Identical rather than by
        /// array reference.
        /// </summary>
        public bool Equals(DelayedHitData other)
        {
            return attackerId == other.attackerId
                    && weaponId == other.weaponId
                    && origin == other.origin
                    && pivot == other.pivot
                    && direction == other.direction
                    && nodes.Identical(other.nodes)
                    && targetId == other.targetId
                    && ownerId == other.ownerId;
        }
    }

    /// <summary>
    /// Pooled record of one pending attack. Get it from a Pool overload, and return it with Free or
    /// Dispose, after which the instance must not be used again.
    /// </summary>
    [Serializable]
    public class DelayedHit : IPoolable, IDisposable, IUpdateable, IUpdateable<Action>
    {
        public CharacterInstance attacker = null;

        [HideInInspector]
        public Node origin = null;

        /// <summary>
        /// When a target is set and currently stands on a node, the pivot follows that character.
        /// For example, if the hit was pooled at node A and the target then moves to B, pivot
        /// returns B. Otherwise it returns the stored node. The setter only writes the stored node,
        /// so a value set while a target is present stays hidden until Target is cleared.
        /// </summary>
        [HideInInspector]
        public Node pivot
        {
            get
            {
                if (Target.IsNotNull() && Target.CurrentNode != null)
                {
                    return Target.CurrentNode;
                }

                return _pivot;
            }
            set
            {
                _pivot = value;
            }
        }

        private Node _pivot = null;

        public CharacterInstance Target { get; set; }

        public EDirection direction = EDirection.None;

        /// <summary>
        /// Exposes the same list instance that the Pool overloads append to and ResetElement
        /// clears, so its capacity is reused across pool cycles.
        /// </summary>
        [HideInInspector]
        public List<Node> nodes => _nodes;
        private List<Node> _nodes = new List<Node>(10);


        public Color color = default;

        public Material material = null;

        public WeaponSheet weaponSheet = null;

        public IEnumerator anim = null;

        /// <summary>
        /// Set by PlayAnim so the animation coroutine starts at most once until ReplayAnim or
        /// ResetElement clears it.
        /// </summary>
        public bool AnimPlayed { get; private set; } = false;

        /// <summary>
        /// Set only by PoolPlayerHit.
        /// </summary>
        public bool IsPlayer { get; private set; } = false;

        public CharacterInstance Owner { get; private set; } = null;

        /// <summary>
        /// Empty string when there is no owner. DelayedHitData stores this value, and the
        /// graph-based Pool looks it up again on restore.
        /// </summary>
        public string OwnerId => Owner.IsNotNull() ? Owner.UniqueId : string.Empty;

        public string TargetId => Target.IsNotNull() ? Target.UniqueId : string.Empty;

        /// <summary>
        /// Origin is the attacker's current node, and the direction runs from the pivot toward that
        /// node. weaponSheet and Target are left unset. The nodes are copied, so the caller can
        /// reuse its list.
        /// </summary>
        public static DelayedHit Pool(CharacterInstance attacker, Node pivot, List<Node> nodes)
        {
            var pooled = StaticPooler<DelayedHit>.Get();
            pooled.attacker = attacker;
            pooled.origin = attacker.CurrentNode;
            pooled.pivot = pivot;
            pooled.direction = NodeExtensions.DirectionFromNotAligned(pivot, attacker.CurrentNode);
            pooled.nodes.AddRange(nodes);
            return pooled;
        }

        /// <summary>
        /// Aims at a character. The single affected node is the target's current node, and the
        /// weapon is the sheet of the attacker's equipped weapon, so the attacker must have one
        /// equipped.
        /// </summary>
        public static DelayedHit Pool(CharacterInstance attacker, CharacterInstance target)
        {
            var pooled = StaticPooler<DelayedHit>.Get();

            var pivot = target.CurrentNode;

            pooled.attacker = attacker;
            pooled.origin = attacker.CurrentNode;
            pooled.nodes.Add(pivot);
            pooled.Target = target;
            pooled.pivot = pivot;
            pooled.direction = NodeExtensions.DirectionFromNotAligned(pivot, attacker.CurrentNode);
            pooled.weaponSheet = attacker.EquippedWeapon.Sheet;

            return pooled;
        }

        /// <summary>
        /// Builds the hit as above, then replaces the equipped weapon's sheet with the given one.
        /// </summary>
        public static DelayedHit Pool(CharacterInstance attacker, CharacterInstance target, WeaponSheet weapon)
        {
            var pooled = Pool(attacker, target);
            pooled.weaponSheet = weapon;
            return pooled;
        }

        /// <summary>
        /// Builds the hit through the colour overload, then attaches the weapon sheet.
        /// </summary>
        public static DelayedHit Pool(CharacterInstance attacker, Node origin, Node pivot, EDirection direction, List<Node> nodes, Color color, WeaponSheet weaponSheet)
        {
            var pooled = Pool(attacker, origin, pivot, direction, nodes, color);
            pooled.weaponSheet = weaponSheet;
            return pooled;
        }

        /// <summary>
        /// Uses the default colour.
        /// </summary>
        public static DelayedHit Pool(CharacterInstance attacker, Node origin, Node pivot, EDirection direction, List<Node> nodes, WeaponSheet weaponSheet)
        {
            return Pool(attacker, origin, pivot, direction, nodes, default, weaponSheet);
        }

        /// <summary>
        /// A null weapon results in a null weapon sheet.
        /// </summary>
        public static DelayedHit Pool(CharacterInstance attacker, Node origin, Node pivot, EDirection direction, List<Node> nodes, WeaponInstance weapon)
        {
            return Pool(attacker, origin, pivot, direction, nodes, default, weapon?.Sheet);
        }

        /// <summary>
        /// Base overload. Every value is taken as given, including the direction, which is not
        /// computed here.
        /// </summary>
        public static DelayedHit Pool(CharacterInstance attacker, Node origin, Node pivot, EDirection direction, List<Node> nodes, Color color)
        {
            var pooled = StaticPooler<DelayedHit>.Get();
            pooled.attacker = attacker;
            pooled.origin = origin;
            pooled.pivot = pivot;
            pooled.direction = direction;
            pooled.nodes.AddRange(nodes);
            pooled.color = color;
            return pooled;
        }

        /// <summary>
        /// Rebuilds a hit from saved data. The weapon is searched only among the agent's equipped
        /// weapons, and weaponSheet stays null if it is not found. Nodes are fetched or created
        /// through the graph, and null or repeated ones are dropped, so the hit can end up with
        /// fewer nodes than the data holds. IsPlayer is not part of the data and stays false.
        /// </summary>
        public static DelayedHit Pool(TacticMapGraph graph, CharacterInstance agent, DelayedHitData data)
        {
            var pooled = StaticPooler<DelayedHit>.Get();
            pooled.attacker = agent;

            if (agent.TryGetWeaponById(data.weaponId, Characters.EWeaponInstanceFilter.EquippedSelf, out var weapon)) 
            {
                pooled.weaponSheet = weapon.Sheet;
            }

            foreach (var node in data.nodes)
            {
                graph.TryGetOrCreateNodeAtCoordinates(graph.ExtendGraph, node, out var newNode);
                pooled.nodes.AddNotNullNoDuplicate(newNode);
            }

            // Writes the out value straight into the origin field.
            graph.TryGetOrCreateNodeAtCoordinates(graph.ExtendGraph, data.origin, out pooled.origin);
            graph.TryGetOrCreateNodeAtCoordinates(graph.ExtendGraph, data.pivot, out var pivot);
            pooled.pivot = pivot;
            pooled.direction = data.direction;

            // Owner and Target are set only when their id resolves to a character on the graph, so
            // an empty id leaves them null.
            if (graph.TryGetCharacter(data.ownerId, out var owner))
            {
                pooled.Owner = owner;
            }

            if (graph.TryGetCharacter(data.targetId, out var target))
            {
                pooled.Target = target;
            }

            return pooled;
        }

        /// <summary>
        /// Uses the attack's AoE nodes as the affected area and the attack's weapon sheet.
        /// </summary>
        public static DelayedHit Pool(AttackContext attack)
        {
            return Pool(attack.Attacker, attack.Origin, attack.Pivot, attack.Direction, attack.AoeContext.Nodes, attack.Weapon);
        }

        /// <summary>
        /// Marks the hit as the player's and records the owner, which HasPlayerHit and
        /// PoolPlayerHits read.
        /// </summary>
        public static DelayedHit PoolPlayerHit(AttackContext attack, CharacterInstance owner)
        {
            var hit = Pool(attack);
            hit.IsPlayer = true;
            hit.Owner = owner;
            return hit;
        }

        /// <summary>
        /// Clears the played flag so that PlayAnim starts the same anim enumerator again.
        /// </summary>
        public void ReplayAnim()
        {
            AnimPlayed = false;
            PlayAnim();
        }

        /// <summary>
        /// If anim is still null, the flag stays false, so the animation can still play once anim
        /// is assigned later.
        /// </summary>
        public void PlayAnim()
        {
            if (!AnimPlayed && anim != null)
            {
                CoroutineHelper.StartCoroutine(anim);
                AnimPlayed = true;
            }
        }

        public override string ToString()
        {
            return $"{attacker.UniqueId} | Origin {origin.Coordinates} | Pivot {pivot.Coordinates} | Target {Target} | AOE : {nodes.Count} nodes";
        }

        public void Prepare() { }

        /// <summary>
        /// Restores every field to its default so a reused instance carries nothing over. Setting
        /// pivot to null clears the stored pivot, and the nodes list is emptied but kept.
        /// </summary>
        public void ResetElement()
        {
            attacker = null;
            material = null;
            anim = null;
            origin = null;
            pivot = null;
            direction = EDirection.None;
            color = default;
            Target = null;
            nodes.Clear();
            weaponSheet = null;
            AnimPlayed = false;
            IsPlayer = false;
            Owner = null;
        }

        public void Free()
        {
            StaticPooler.Free(this);
        }

        /// <summary>
        /// Dispose returns the hit to the pool, so a using block around a pooled hit frees it at
        /// the end.
        /// </summary>
        public void Dispose()
        {
            Free();
        }

        public void RegisterUpdateCallback(Action callback, bool toggle) { }
    }

    public class DelayedHitReference : Rentetor.Tools.References.Reference<DelayedHit> { }

    /// <summary>
    /// Shared store of pending delayed hits, together with the camera, audio and feedback used when
    /// announcing them.
    /// </summary>
    [CreateAssetMenu(fileName = "DelayedHitsListValue", menuName = "ValleLia/TacticMap/Attack/DelayedHitsListValue")]
    public class DelayedHitsListValue : RentetorScriptableObject
    {
        [SerializeField]
        private Rentetor.Tools.Localization.LocalizedStringHandler _feedback;

        [Header("Audio")]
        [SerializeField]
        private Rentetor.Tools.Audio.AudioPlayer _audioPlayer;

        [SerializeField]
        private Rentetor.Tools.Audio.AudioEvent _delayedHitAudio;

        [SerializeField]
        private ValleLia.TacticMap.Flow.TacticMapFlowManager _flow;

        /// <summary>
        /// Statuses that ClearObsoleteAttackers applies again to a target that already has any of
        /// them.
        /// </summary>
        [SerializeField]
        private List<Status> _targetStatuses;

        /// <summary>
        /// Not serialized, so the asset never saves its hits, and the list is rebuilt on demand.
        /// </summary>
        [NonSerialized]
        private List<DelayedHit> _hits;

        /// <summary>
        /// Created lazily with room for 30 hits, so reading Hits never returns null.
        /// </summary>
        private List<DelayedHit> PrivateHits => _hits ??= new List<DelayedHit>(30);
        public IReadOnlyList<DelayedHit> Hits => PrivateHits;

        /// <summary>
        /// Listener raised after the list changes and again during announcements.
        /// </summary>
        public Action onUpdate = null;

        public bool HasEntry(CharacterInstance attacker)
        {
            foreach (var instance in Hits)
            {
                if (instance.attacker == attacker)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends the attacker's hits to the caller's list without clearing it first. The hits
        /// stay owned by this store.
        /// </summary>
        public void FillHits(CharacterInstance attacker, List<DelayedHit> hits)
        {
            foreach (var instance in Hits)
            {
                if (instance.attacker == attacker) 
                {
                    hits.Add(instance);
                }
            }
        }

        /// <summary>
        /// Walks backwards so that RemoveAt never shifts entries not yet visited. For example, with
        /// hits [A, B, A] from attackers A and B, index 2 is removed, index 1 is kept and index 0
        /// is removed, leaving [B] and raising a single update.
        /// </summary>
        public void ClearHits(CharacterInstance attacker)
        {
            var updated = false;

            for (int i = Hits.Count - 1; i >= 0; i--)
            {
                var hit = Hits[i];

                if (hit.attacker == attacker)
                {
                    PrivateHits.RemoveAt(i);
                    hit.Free();
                    updated = true;
                }
            }

            if (updated)
            {
                CallUpdate();
            }
        }

        /// <summary>
        /// Removes only hits whose attacker and weapon sheet both match, comparing them by
        /// reference.
        /// </summary>
        public void ClearHits(CharacterInstance attacker, WeaponSheet weapon)
        {
            var updated = false;

            for (int i = Hits.Count - 1; i >= 0; i--)
            {
                var hit = Hits[i];

                if (hit.attacker == attacker && hit.weaponSheet == weapon)
                {
                    PrivateHits.RemoveAt(i);
                    hit.Free();
                    updated = true;
                }
            }

            if (updated)
            {
                CallUpdate();
            }
        }
        
        /// <summary>
        /// Drops hits whose attacker is destroyed or no longer alive, and frees them.
        /// </summary>
        public void ClearObsoleteAttackers()
        {
            var updated = false;

            for (int i = Hits.Count - 1; i >= 0; i--)
            {
                var hit = Hits[i];

                if (hit.attacker.SafeIsUnityNull() || !hit.attacker.Alive)
                {
                    // When the target already carries any of the configured statuses, those
                    // statuses are passed to AddStatuses again before the hit is dropped.
                    if (hit.Target.IsNotNull() && hit.Target.HasAnyStatus(_targetStatuses))
                    {
                        hit.Target.AddStatuses(_targetStatuses, false);
                    }

                    PrivateHits.RemoveAt(i);
                    hit.Free();
                    updated = true;
                }
            }

            if (updated) 
            {
                CallUpdate();
            }
        }

        /// <summary>
        /// Takes ownership of the hit without checking for duplicates.
        /// </summary>
        public void Add(DelayedHit hit)
        {
            PrivateHits.Add(hit);
            CallUpdate();
        }

        /// <summary>
        /// The hit is returned to the pool here, so the caller must drop its reference.
        /// </summary>
        public void Remove(DelayedHit hit)
        {
            PrivateHits.Remove(hit);
            hit.Free();
            CallUpdate();
        }

        /// <summary>
        /// Adds the whole batch and raises one update for it.
        /// </summary>
        public void AddRange(List<DelayedHit> hits)
        {
            PrivateHits.AddRange(hits);
            CallUpdate();
        }

        public void ClearAll()
        {
            PrivateHits.FreeAndClear();
            CallUpdate();
        }

        /// <summary>
        /// Coroutine that adds each hit, raising one update per hit, and collects their pivots. It
        /// then moves the camera to the pivots' barycentre, plays the announcement sound, redraws
        /// the map, raises a final update and waits for the text feedback at that barycentre.
        /// Pivots are read through the property, so targeted hits use the target's current node.
        /// </summary>
        public IEnumerator AnnounceDelayedHits(List<DelayedHit> hits)
        {
            // The pivot list is pooled and is returned when the coroutine finishes or is disposed.
            using (PoolableList<Node>.Pool(out var pivots))
            {
                foreach (var hit in hits)
                {
                    Add(hit);
                    pivots.Add(hit.pivot);
                }

                var barycentre = _flow.TacticMap.Barycentre(pivots);

                yield return _flow.Camera.FocusEnemy(barycentre);

                _audioPlayer.Play(_delayedHitAudio);
                _flow.TacticMap.RedrawView();

                CallUpdate();

                yield return CharacterFeedback.Feedback(_feedback, NodeExtensions.Barycentre(pivots));
            }
        }

        private void CallUpdate()
        {
            onUpdate?.Invoke();
        }
    }

    /// <summary>
    /// Read-only queries over the stored hits. Each lookup returns the first match in list order.
    /// </summary>
    public static class DelayedHitsExtensions
    {
        /// <summary>
        /// Matches on the attacker's sheet, so any unit with the same sheet counts. A hit without
        /// an attacker gives a null sheet, which matches only a null sheet argument.
        /// </summary>
        public static bool HasHitsOnNodeFrom(this DelayedHitsListValue delayedHits, Node target, ValleLia.Characters.CharacterSheet sheet)
        {
            foreach (var hit in delayedHits.Hits)
            {
                if (hit.pivot == target)
                {
                    if (hit.attacker?.Sheet == sheet)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool HasHitsOnNodeFrom(this DelayedHitsListValue delayedHits, Node target, CharacterInstance unit)
        {
            foreach (var hit in delayedHits.Hits)
            {
                if (hit.pivot == target && hit.attacker == unit)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Requires the node to be inside the hit's area and the hit's weapon sheet to differ from
        /// the unit's currently equipped one. The unit must have a weapon equipped.
        /// </summary>
        public static bool HasHitsContainingNodeFrom(this DelayedHitsListValue delayedHits, Node target, CharacterInstance unit)
        {
            foreach (var hit in delayedHits.Hits)
            {
                if (hit.attacker == unit && hit.nodes.Contains(target) && hit.weaponSheet != unit.EquippedWeapon.Sheet)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first hit whose area contains the node, and null with false when no hit
        /// contains it.
        /// </summary>
        public static bool TryGetHitContainingNode(this DelayedHitsListValue delayedHits, Node target, out DelayedHit hit)
        {
            foreach (var delayedHit in delayedHits.Hits)
            {
                if (delayedHit.nodes.Contains(target))
                {
                    hit = delayedHit;
                    return true;
                }
            }

            hit = null;
            return false;
        }

        /// <summary>
        /// Compares against the pivot property, so targeted hits match the node their target
        /// currently stands on.
        /// </summary>
        public static bool TryGetHitWithPivot(this DelayedHitsListValue delayedHits, Node target, out DelayedHit hit)
        {
            foreach (var delayedHit in delayedHits.Hits)
            {
                if (delayedHit.pivot == target)
                {
                    hit = delayedHit;
                    return true;
                }
            }

            hit = null;
            return false;
        }

        public static bool HasHitsOnNode(this DelayedHitsListValue delayedHits, Node target)
        {
            return delayedHits.TryGetHitWithPivot(target, out _);
        }

        /// <summary>
        /// Wraps a single hit in a pooled list for AnnounceDelayedHits. A null hit is not added.
        /// </summary>
        public static IEnumerator AnnounceDelayedHit(this DelayedHitsListValue delayedHits, DelayedHit hit)
        {
            using (PoolableList<DelayedHit>.Pool(out var hits)) 
            {
                hits.AddNotNullNoDuplicate(hit);
                yield return delayedHits.AnnounceDelayedHits(hits);
            }
        }

        public static bool HasPlayerHit(this DelayedHitsListValue delayedHits)
        {
            foreach (var hit in delayedHits.Hits)
            {
                if (hit.IsPlayer)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The returned PoolableList must be disposed by the caller. Until then, playerHits holds
        /// references to hits that this store still owns.
        /// </summary>
        public static PoolableList<DelayedHit> PoolPlayerHits(this DelayedHitsListValue delayedHits, out List<DelayedHit> playerHits)
        {
            var pool = PoolableList<DelayedHit>.Pool(out playerHits);

            foreach (var hit in delayedHits.Hits)
            {
                if (hit.IsPlayer)
                {
                    playerHits.Add(hit);
                }
            }

            return pool;
        }

        /// <summary>
        /// Returns false for a null store or unit, and otherwise true when any hit has this unit as
        /// its Target.
        /// </summary>
        public static bool IsTargettedViaStatus(this DelayedHitsListValue delayedHits, CharacterInstance unit)
        {
            if (delayedHits.IsNull() || unit.IsNull()) return false;

            foreach (var hit in delayedHits.Hits)
            {
                if (hit.Target == unit)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null store gives an empty list. The caller still disposes the returned pool.
        /// </summary>
        public static PoolableList<DelayedHit> PoolHits(this DelayedHitsListValue delayedHits, CharacterInstance attacker, out List<DelayedHit> hits)
        {
            var pooled = PoolableList<DelayedHit>.Pool(out hits);

            if (delayedHits.IsNotNull())
            {
                delayedHits.FillHits(attacker, hits);
            }

            return pooled;
        }

        /// <summary>
        /// Unions the areas of all the hits without nulls or repeats, keeping first-seen order.
        /// </summary>
        public static PoolableList<Node> PoolMergedAoe(this List<DelayedHit> hits, out List<Node> aoe)
        {
            var pool = PoolableList<Node>.Pool(out aoe);

            foreach (var hit in hits)
            {
                aoe.AddRangeNotNullNoDuplicate(hit.nodes);
            }

            return pool;
        }

        /// <summary>
        /// Forwards to the IReadOnlyList overload with the store's current hits.
        /// </summary>
        public static PoolableList<Node> PoolMergedAoe(this DelayedHitsListValue hits, out List<Node> aoe)
        {
            return hits.Hits.PoolMergedAoe(out aoe);
        }

        public static PoolableList<Node> PoolMergedAoe(this IReadOnlyList<DelayedHit> hits, out List<Node> aoe)
        {
            var pool = PoolableList<Node>.Pool(out aoe);

            foreach (var hit in hits)
            {
                aoe.AddRangeNotNullNoDuplicate(hit.nodes);
            }

            return pool;
        }
    }
}
