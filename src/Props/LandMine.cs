/*
 * Models a land mine as a prop module that attacks through a character carrying the mine's weapon,
 * either a given dummy or the character of the mine's scene instance. Callers check with
 * WillExplode or TryGetAttack whether a path would set it off. TryExplode or Explode then perform
 * the attack, play the blink and blast, hide the view, deactivate the prop and run
 * post-processing. The owner is kept as a unique id, which decides whether the attack is made on
 * the owner's behalf and whether the owner's allies are spared; LandMineData saves and restores
 * that id.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [System.Serializable]
    public struct LandMineData
    {
        /// <summary>
        /// A default LandMineData has hasMine false; only the constructor taking a mine sets it to
        /// true.
        /// </summary>
        public bool hasMine;
        public string owner;

        public LandMineData(LandMine instance)
        {
            hasMine = true;
            owner = instance.Owner;
        }
    }
    /// <summary>
    /// Variant whose modifiers and abilities go to the mine's attacking character. These members
    /// are declared with new, so they are used only through an ElectricMine-typed reference.
    /// </summary>
    public class ElectricMine : LandMine
    {
        public ElectricMine(LandMineInstance instance, CharacterInstance owner) : base(instance, owner)
        {
        }

        public override string ToString()
        {
            return "Electric Mine";
        }

        public new void AddModifiers(Modifiers modifiers, bool toggle)
        {
            PrepareDummy().AddModifiers(modifiers, toggle);
        }
        public new void AddAbility(Ability ability, bool toggle)
        {
            PrepareDummy().AddAbility(ability, toggle);
        }
        public new IEnumerator PlayAnim(string anim, bool cancelLoop)
        {
            // Returns null when the mine has no scene instance, so there is no animation to wait
            // on.
            if (_instance.IsNull()) return null;
            return _instance.PlayAnim(anim, cancelLoop);
        }
    }

    /// <summary>
    /// Prop module for a Land Mine which will explode when moved upon.
    /// </summary>
    public class LandMine : PropModule
    {
        protected LandMineInstance _instance = null;
        DummyCharacterInstance _dummy = null;
        WeaponSheet _mineWeapon = null;
        public string Owner { get; private set; }

        public LandMine(LandMineInstance instance)
        {
            _instance = instance;
            // The weapon sheet comes from the instance character's equipped weapon when that whole
            // chain is present; otherwise it stays null.
            if (_instance.IsNotNull() && _instance.CharacterInstance.IsNotNull() && _instance.CharacterInstance.EquippedWeapon.IsNotNull())
            {
                _mineWeapon = _instance.CharacterInstance.EquippedWeapon.Sheet;
            }
        }
        public LandMine(LandMineInstance instance, CharacterInstance owner) : this(instance)
        {
            // Stores only the owner's unique id, or null without an owner; TryGetOwner resolves it
            // through the graph later.
            Owner = owner?.UniqueId;
        }
        /// <summary>
        /// A dummy given here equips its first weapon at once and takes precedence over any
        /// instance in PrepareDummy.
        /// </summary>
        public LandMine(DummyCharacterInstance dummy)
        {
            _dummy = dummy;
            if (_dummy.IsNotNull())
            {
                _dummy.EquipWeapon(index: 0);
                if (_dummy.EquippedWeapon.IsNotNull())
                {
                    _mineWeapon = _dummy.EquippedWeapon.Sheet;
                }
            }
        }
        public void Restore(LandMineData data)
        {
            Owner = data.owner;
        }
        public IEnumerator Reveal()
        {
            return _instance.Renderer.LerpAlpha(1f, .3f);
        }

        /// <summary>
        /// Builds the attack only to test it and disposes it at once, so no pooled attack is kept.
        /// </summary>
        public bool WillExplode(PathContext path, AttackFactory attackFactory)
        {
            var willExplode = TryGetAttack(path, attackFactory, out var attack);
            attack?.Dispose();
            return willExplode;
        }

        /// <summary>
        /// A path owned by an ally of the mine's owner never triggers the mine. Otherwise the
        /// attack is built at the mine's origin and kept only when the path's target lies in its
        /// blast area. When this returns true, the caller owns the returned attack and must dispose
        /// it.
        /// </summary>
        public bool TryGetAttack(PathContext path, AttackFactory attackFactory, out AttackContext attack)
        {
            if (path is not null && TryGetOwner(path.Graph, out var ownerCharacter) && path.Graph.AreAllies(ownerCharacter, path.Owner))
            {
                attack = null;
                return false;
            }
            if (TryGetAttack(path?.Graph, attackFactory, out attack) is false)
            {
                return false;
            }
            // Without a path there is no graph, so no attack was made above and the mine does not
            // trigger; with one, only if the path's target is inside the blast area.
            var match = path is null || attack.AoeContext.Contains(path.Target);
            if (match is false)
            {
                attack.Dispose();
                attack = null;
            }
            return match;
        }

        public bool TryGetAttack(TacticMapGraph tacticMap, AttackFactory attackFactory, out AttackContext attack)
        {
            attack = GetAttack(tacticMap, attackFactory);
            return attack is not null;
        }

        public IEnumerator TryExplode(PathContext path, AttackFactory attackFactory, AttackManager attackManager, AttackPostProcess postProcess)
        {
            if (TryGetAttack(path, attackFactory, out var attack) is false)
            {
                yield break;
            }
            if (attack.AoeContext.Contains(path.Target) is false)
            {
                yield break;
            }

            // When the attack's owner is its attacker and the character on the path is a player,
            // that player becomes the attack's owner.
            if (attack.Owner == attack.Attacker && path.Owner.IsNotNull() && path.Owner.IsPlayer())
            {
                attack.SetOwner(path.Owner);
            }

            yield return PerformAttack(attack, attackManager, postProcess);
        }

        public bool TryGetOwner(TacticMapGraph graph, out CharacterInstance owner)
        {
            return graph.TryGetCharacter(Owner, out owner);
        }
        public bool IsPlayerMine(TacticMapGraph graph)
        {
            return TryGetOwner(graph, out var owner) && owner.IsPlayer();
        }

        /// <summary>
        /// Computes the nodes covered by the weapon's AOE around the mine, using a throwaway attack
        /// aimed at Origin with Origin as its only range node. The returned handle owns nodes. Null
        /// is returned when the AOE computer, graph, dummy, weapon or AOE is missing.
        /// </summary>
        public PoolableList<Node> PoolAoeNodes(TacticMapGraph graph, AoeComputer aoeComputer, out List<Node> nodes)
        {
            var pooled = PoolableList<Node>.Pool(out nodes);
            var dummy = PrepareDummy();
            if (aoeComputer.IsNull() || graph is null || dummy.IsNull() || dummy.EquippedWeapon.IsNull() || dummy.EquippedWeapon.Aoe.IsNull())
            {
                return null;
            }

            using (var attack = StaticPooler<AttackContext>.Get())
            {
                attack.TryReset(graph, dummy, Origin, Origin);
                attack.RangeContext.Add(Origin, default);
                aoeComputer.Apply(attack);
                nodes.AddRangeNotNullNoDuplicate(attack.AoeContext.Nodes);
            }

            return pooled;
        }

        /// <summary>
        /// True when at least one enemy or boss lies in the blast; a built attack is disposed in
        /// both cases.
        /// </summary>
        public bool HasTargetsInAoe(TacticMapGraph graph, AttackFactory attackFactory)
        {
            if (TryGetAttack(graph, attackFactory, out var attack) is false)
            {
                return false;
            }
            var hasTargets = attack.CountEnemiesOrBossHit() > 0;
            attack.Dispose();
            return hasTargets;
        }

        /// <summary>
        /// Explodes without any path or ally check, unlike TryExplode.
        /// </summary>
        public IEnumerator Explode(TacticMapGraph graph, AttackFactory attackFactory, AttackManager attackManager, AttackPostProcess postProcess)
        {
            if (TryGetAttack(graph, attackFactory, out var attack) is false)
            {
                yield break;
            }

            yield return PerformAttack(attack, attackManager, postProcess);
        }
        /// <summary>
        /// Reads a weapon characteristic through the dummy, giving 0 when no weapon is equipped.
        /// </summary>
        public int GetValue(Characteristic characteristic)
        {
            var dummy = PrepareDummy();
            if (dummy.EquippedWeapon.IsNull())
            {
                return 0;
            }
            return dummy.GetWeaponCharacteristicValue(characteristic);
        }

        public override string ToString()
        {
            return "Landmine";
        }

        /// <summary>
        /// Clearing, deactivating and swapping to a fallback all hide the mine's scene object.
        /// </summary>
        protected override void Clear()
        {
            ClearView();
        }

        protected override void OnDeactivate()
        {
            ClearView();
        }

        protected override void OnFallback(Prop fallbackProp)
        {
            ClearView();
        }

        /// <summary>
        /// Picks the given dummy first, else the instance's character. Each call renames it after
        /// the prop and re-equips its first weapon, and the result may be null.
        /// </summary>
        protected CharacterInstance PrepareDummy()
        {
            var dummy = default(CharacterInstance);
            if (_dummy.IsNotNull())
            {
                dummy = _dummy;
            }
            else if (_instance.IsNotNull())
            {
                dummy = _instance.CharacterInstance;
            }
            if (dummy.IsNotNull())
            {
                dummy.name = $"{Prop?.ToString()} Mine Dummy";
                dummy.EquipWeapon(index: 0);
            }
            return dummy;
        }
        AttackContext GetAttack(TacticMapGraph tacticMap, AttackFactory attackFactory)
        {
            var dummy = PrepareDummy();
            if (attackFactory.IsNull() || tacticMap is null || dummy.IsNull() || dummy.EquippedWeapon.IsNull())
            {
                return null;
            }
            var attack = default(AttackContext);
            // With a resolvable owner, the dummy attacks by proxy for that owner; otherwise it
            // attacks in its own name. Both cases start and end at the mine's Origin.
            if (TryGetOwner(tacticMap, out var owner))
            {
                attack = attackFactory.CreateProxyAttack(tacticMap, dummy, owner, Origin, Origin);
            }
            else
            {
                attack = attackFactory.CreateAttack(tacticMap, dummy, Origin, Origin);
            }
            return attack;
        }
        /// <summary>
        /// Marks the attack as a dummy attack facing down and disposes it once the blast sequence
        /// ends.
        /// </summary>
        IEnumerator PerformAttack(AttackContext attack, AttackManager attackManager, AttackPostProcess postProcess)
        {
            attack.SetIsDummy(true, false);
            attack.SetDirection(EDirection.Down);
            yield return BlowUp(attack, attackManager, postProcess);
            attack.Dispose();
        }

        IEnumerator BlowUp(AttackContext attack, AttackManager attackManager, AttackPostProcess postProcess)
        {
            var explosion = default(WaitForRentetorCoroutine);
            if (_instance.IsNotNull())
            {
                // The blast animation runs alongside the attack: after the blink, 9 frames pass
                // before the attack is applied, and the explosion is awaited afterwards.
                yield return _instance.Blink();
                explosion = CoroutineHelper.StartCoroutine(_instance.BlowUp());
                yield return Tick.WaitForFrames(9);
            }
            yield return attackManager.SafeAttack(attack);
            yield return explosion;
            
            // After the blast the view is hidden and the prop deactivated before post-processing
            // runs.
            _instance.SafeSetGameobjectActive(false);
            DeactivateProp();
            yield return postProcess.SafePostProcess(attack);
        }

        void ClearView()
        {
            _instance.SafeSetGameobjectActive(false);
        }
    }
}
