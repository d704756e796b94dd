/*
 * Wraps one recipient of an attack or heal: a character, destructible, vehicle, boss module or
 * miner, tagged by TargetType, which the type-switched accessors use to pick the matching field.
 * Damage works in two phases. ComputeDamage and ComputeHeal only accumulate predicted amounts into
 * per-kind fields that Damage reads back, while TakeDamage and Heal pass amounts on to the
 * entities and track raw totals in TotalDamage. A target can hold more than one entity, for
 * example a destructible attached through SetDestructible, and the damage methods then handle
 * every non-null entity, not just the one named by TargetType. PlayHit and PlayDeath start the
 * matching animations as coroutines and wait on them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Heal;
using Rentetor.ValleLia.TacticMap.Props;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    public class Target : IEquatable<Target>
    {
        CharacterInstance _character = null;
        /// <summary>
        /// Predicted damage, increased by ComputeDamage and decreased by ComputeHeal; TakeDamage
        /// does not touch it. A heal larger than the prediction drives it negative: 3 minus a heal
        /// of 5 gives -2.
        /// </summary>
        int _characterDamage = 0;
        /// <summary>
        /// Set only by the two-argument character constructor, and compared in Matches.
        /// </summary>
        CharacterInstance _spotlightProxy = null;
        Props.Destructible _destructible = null;
        int _destructibleDamage = 0;
        /// <summary>
        /// Captured once, when the character target is built. GetNode keeps returning this node
        /// even if the character moves, unlike vehicles and miners, whose node is read live.
        /// </summary>
        Node _characterNode = null;
        VehicleInstance _vehicle = null;
        int _vehicleDamage = 0;
        /// <summary>
        /// Only this class can set it. Every damage, heal and simulate method sets it to true, and
        /// nothing here sets it back to false.
        /// </summary>
        public bool IsHit { get; private set; } = false;
        Node _destructibleNode = null;
        /// <summary>
        /// Read only by ComputeDestructibleDamage, and only when the destructible is attached to a
        /// target of another kind.
        /// </summary>
        Cover _cover = null;
        BossModuleInstance _bossModule = null;
        int _bossModuleDamage = 0;
        Node _bossModuleNode = null;
        MinerInstance _miner = null;
        int _minerDamage = 0;

        public Cover Cover => _cover;
        public CharacterInstance SpotlightProxy => _spotlightProxy;
        public Props.Destructible Destructible => _destructible;
        public BossModuleInstance BossModule => _bossModule;
        /// <summary>
        /// Vehicle, miner and None targets return null here. A boss module is identified by its
        /// owner's name.
        /// </summary>
        public string UniqueId
        {
            get
            {
                switch (TargetType)
                {
                    case ETargetType.Character:
                        return _character.UniqueId;
                    case ETargetType.Destructible:
                        return _destructible.PropUniqueId;
                    case ETargetType.BossModule:
                        return _bossModule.Owner.name;
                    default:
                        return null;
                }
            }
        }
        public ETargetType TargetType { get; private set; } = ETargetType.None;
        /// <summary>
        /// Vehicles use the Position of their live node. Every other kind uses the ElevatedPosition
        /// of the node that GetNode returns.
        /// </summary>
        public Vector3 WorldPosition
        {
            get
            {
                switch (TargetType)
                {
                    case ETargetType.Vehicle:
                        return _vehicle.CurrentNode.Position;
                    default:
                        return GetNode().ElevatedPosition;
                }
            }
        }
        /// <summary>
        /// Reports only the field that matches TargetType, even if ComputeDamage filled several. A
        /// character target with an attached destructible reports the character amount here, and
        /// the destructible amount through DestructibleDamage.
        /// </summary>
        public int Damage
        {
            get
            {
                switch (TargetType)
                {
                    case ETargetType.Character:
                        return _characterDamage;
                    case ETargetType.Destructible:
                        return _destructibleDamage;
                    case ETargetType.Vehicle:
                        return _vehicleDamage;
                    case ETargetType.BossModule:
                        return _bossModuleDamage;
                    case ETargetType.Miner:
                        return _minerDamage;
                    case ETargetType.None:
                    default:
                        return 0;
                }
            }
        }
        /// <summary>
        /// Raw damage before any reduction. TakeDamage adds to it, and Heal lowers it by the full
        /// amount passed in.
        /// </summary>
        public int TotalDamage { get; private set; } = 0;
        public bool IsComplementary { get; private set; } = false;
        public Node DestructibleNode => _destructibleNode;
        public int DestructibleDamage => _destructibleDamage;

        /// <summary>
        /// The character must be non-null, because its CurrentNode is read here.
        /// </summary>
        internal Target(CharacterInstance target)
        {
            this.TargetType = ETargetType.Character;
            _character = target;
            _characterNode = _character.CurrentNode;
        }

        internal Target(CharacterInstance target, CharacterInstance spotlightProxy) : this(target)
        {
            _spotlightProxy = spotlightProxy;
        }

        /// <summary>
        /// The node is stored as given rather than read from the destructible; GetTarget passes the
        /// destructible's Origin.
        /// </summary>
        internal Target(Props.Destructible target, Node targetNode)
        {
            this.TargetType = ETargetType.Destructible;
            _destructible = target;
            _destructibleNode = targetNode;
        }

        /// <summary>
        /// No node is stored: GetNode and WorldPosition read the vehicle's CurrentNode each time
        /// they are called.
        /// </summary>
        internal Target(VehicleInstance target)
        {
            this.TargetType = ETargetType.Vehicle;
            _vehicle = target;
        }

        internal Target(BossModuleInstance target, Node targetNode)
        {
            this.TargetType = ETargetType.BossModule;
            _bossModule = target;
            _bossModuleNode = targetNode;
        }

        internal Target(MinerInstance miner)
        {
            this.TargetType = ETargetType.Miner;
            _miner = miner;
        }

        /// <summary>
        /// Copies the entities, nodes, per-kind damage, cover, IsHit and TargetType.
        /// _spotlightProxy, TotalDamage and IsComplementary keep their default values in the copy.
        /// </summary>
        internal Target(Target target)
        {
            _character = target._character;
            _characterDamage = target._characterDamage;
            _characterNode = target._characterNode;
            _destructible = target._destructible;
            _destructibleDamage = target._destructibleDamage;
            _destructibleNode = target._destructibleNode;
            _vehicle = target._vehicle;
            _vehicleDamage = target._vehicleDamage;
            _cover = target._cover;
            _bossModule = target._bossModule;
            _bossModuleDamage = target._bossModuleDamage;
            _bossModuleNode = target._bossModuleNode;
            _miner = target._miner;
            _minerDamage = target._minerDamage;
            IsHit = target.IsHit;
            TargetType = target.TargetType;
        }

        /// <summary>
        /// A BossInstance becomes a BossModule target for its MainModule, placed on the boss's
        /// current node, just as a module is placed on its owner's node. An entity of any other
        /// type gives null.
        /// </summary>
        public static Target GetTarget(IEntity entity)
        {
            if (entity is CharacterInstance character)
            {
                return new Target(character);
            }

            if (entity is Props.Destructible destructible)
            {
                return new Target(destructible, destructible.Origin);
            }

            if (entity is VehicleInstance vehicle)
            {
                return new Target(vehicle);
            }

            if (entity is BossModuleInstance bossModule)
            {
                return new Target(bossModule, bossModule.Owner.CurrentNode);
            }

            if (entity is BossInstance boss)
            {
                return new Target(boss.MainModule, boss.CurrentNode);
            }

            if (entity is MinerInstance miner)
            {
                return new Target(miner);
            }

            return null;
        }

        [Obsolete]
        internal void SetCover(Cover cover)
        {
            _cover = cover;
        }

        /// <summary>
        /// Attaches a destructible to a target without changing TargetType. From then on, for a
        /// target of another kind, ComputeDamage and TakeDamage also damage the destructible
        /// through the cover branch of ComputeDestructibleDamage. The destructible must be
        /// non-null, because its Origin is read.
        /// </summary>
        internal void SetDestructible(Props.Destructible destructible)
        {
            _destructible = destructible;
            _destructibleNode = destructible.Origin;
        }

        /// <summary>
        /// The default branch serves both Character and None, so a None target gets _characterNode,
        /// which stays null.
        /// </summary>
        public Node GetNode()
        {
            switch (TargetType)
            {
                case ETargetType.Destructible:
                    return _destructibleNode;
                case ETargetType.Vehicle:
                    return _vehicle.CurrentNode;
                case ETargetType.BossModule:
                    return _bossModuleNode;
                case ETargetType.Miner:
                    return _miner.CurrentNode;
                default:
                    return _characterNode;
            }
        }

        /// <summary>
        /// A boss module expands to every node its boss occupies on the graph, a destructible to
        /// all of its nodes, and any other kind to the single node from GetNode. The pooled
        /// NodeList is freed right after its contents are copied, so its List must not be kept.
        /// </summary>
        public void FillNodes(List<Node> nodes, TacticMapGraph graph)
        {
            switch (TargetType)
            {
                case ETargetType.BossModule:
                    NodeList poolHandle = GetBossTarget().GetNodes(graph);
                    nodes.AddRangeNotNullNoDuplicate(poolHandle.List);
                    poolHandle.Free();
                    break;
                case ETargetType.Destructible:
                    nodes.AddRangeNotNullNoDuplicate(_destructible.Nodes);
                    break;
                default:
                    nodes.AddNotNullNoDuplicate(GetNode());
                    break;
            }
        }

        /// <summary>
        /// Uses the same expansion as the list overload; here the set itself discards duplicates.
        /// </summary>
        public void FillNodes(HashSet<Node> nodes, TacticMapGraph graph)
        {
            switch (TargetType)
            {
                case ETargetType.BossModule:
                    NodeList poolHandle = GetBossTarget().GetNodes(graph);
                    nodes.AddRangeNotNull(poolHandle.List);
                    poolHandle.Free();
                    break;
                case ETargetType.Destructible:
                    nodes.AddRangeNotNull(_destructible.Nodes);
                    break;
                default:
                    nodes.AddNotNull(GetNode());
                    break;
            }
        }

        /// <summary>
        /// Returns the value of the assignment, which is always true.
        /// </summary>
        public bool SetAsComplementary()
        {
            return IsComplementary = true;
        }

        public override string ToString()
        {
            switch (TargetType)
            {
                case ETargetType.Character:
                    return _character.ToString();
                case ETargetType.Destructible:
                    return _destructible.ToString();
                case ETargetType.Vehicle:
                    return _vehicle.ToString();
                case ETargetType.BossModule:
                    return _bossModule.ToString();
                case ETargetType.Miner:
                    return _miner.ToString();
                default:
                    return base.ToString();
            }
        }

        /// <summary>
        /// Compares TargetType, every entity reference and the spotlight proxy. Damage and nodes
        /// are ignored here; Equals adds the Damage comparison.
        /// </summary>
        public bool Matches(Target target)
        {
            return this.TargetType == target.TargetType &&
                (_character == target._character) &&
                (_destructible == target._destructible) &&
                (_vehicle == target._vehicle) &&
                (_bossModule == target._bossModule) &&
                (_miner == target._miner) &&
                (_spotlightProxy == target._spotlightProxy);
        }

        public bool Matches(CharacterInstance unit)
        {
            return _character.IsNotNull() && (_character == unit);
        }

        public bool Matches(Props.Destructible target)
        {
            return _destructible != null && (_destructible == target);
        }

        public bool Matches(VehicleInstance target)
        {
            return _vehicle.IsNotNull() && (_vehicle == target);
        }

        public bool Matches(BossModuleInstance target)
        {
            return _bossModule.IsNotNull() && (_bossModule == target);
        }

        /// <summary>
        /// Compares owners, so any module of the given boss matches.
        /// </summary>
        public bool Matches(BossInstance target)
        {
            return _bossModule.IsNotNull() && target.IsNotNull() && (_bossModule.Owner == target);
        }

        public bool Matches(MinerInstance target)
        {
            return _miner.IsNotNull() && (_miner == target);
        }

        /// <summary>
        /// For a destructible target this is the character linked to the destructible. For vehicle,
        /// boss-module and miner targets, _character is null.
        /// </summary>
        public CharacterInstance GetCharacterTarget()
        {
            if (TargetType == ETargetType.Destructible)
            {
                return _destructible.CharacterInstance;
            }

            return _character;
        }

        public bool TryGetCharacterTarget(out CharacterInstance unit)
        {
            unit = GetCharacterTarget();
            return unit.IsNotNull();
        }

        public bool TryGetVehicleTarget(out VehicleInstance vehicle)
        {
            vehicle = _vehicle;
            return _vehicle.IsNotNull();
        }

        public VehicleInstance GetVehicleTarget()
        {
            return _vehicle;
        }

        public BossInstance GetBossTarget()
        {
            return _bossModule?.Owner;
        }

        public bool TryGetMinerTarget(out MinerInstance miner)
        {
            miner = _miner;
            return _miner.IsNotNull();
        }

        /// <summary>
        /// None, or any kind without a case, throws NotImplementedException.
        /// </summary>
        public bool IsAliveAfterDamage(int damage)
        {
            switch (TargetType)
            {
                case ETargetType.Character:
                    return _character.IsAliveAfterDamage(damage);
                case ETargetType.Destructible:
                    return _destructible.IsAliveAfterDamage(damage);
                case ETargetType.Vehicle:
                    return _vehicle.IsAliveAfterDamage(damage);
                case ETargetType.BossModule:
                    return _bossModule.IsAliveAfterDamage(damage);
                case ETargetType.Miner:
                    return _miner.IsAliveAfterDamage(damage);
                case ETargetType.None:
                default:
                    throw new NotImplementedException(string.Format("{0}.IsAliveAfterDamage", TargetType));
            }
        }

        public bool IsAlive()
        {
            switch (TargetType)
            {
                case ETargetType.Character:
                    return _character.Alive;
                case ETargetType.Destructible:
                    return _destructible.Alive;
                case ETargetType.Vehicle:
                    return _vehicle.Alive;
                case ETargetType.BossModule:
                    return _bossModule.Alive;
                case ETargetType.Miner:
                    return _miner.Alive;
                case ETargetType.None:
                default:
                    throw new NotImplementedException(string.Format("{0}.IsAlive", TargetType));
            }
        }

        /// <summary>
        /// A destroyed vehicle or destructible counts only if the character it holds is also dead,
        /// so a wrecked vehicle with a living occupant gives false. Boss modules fall to the
        /// default case and always give false.
        /// </summary>
        public bool CharacterDied()
        {
            switch (TargetType)
            {
                case ETargetType.Character:
                    return _character.Alive == false;
                case ETargetType.Vehicle:
                    return _vehicle.Alive == false && _vehicle.Occupant != null && _vehicle.Occupant.Alive == false;
                case ETargetType.Destructible:
                    return _destructible.Alive == false && _destructible.CharacterInstance.IsNotNull() && _destructible.CharacterInstance.Alive == false;
                case ETargetType.Miner:
                    return _miner.Alive == false;
                case ETargetType.None:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Prediction only: the entities themselves are not touched, and every non-null entity
        /// field gets its share. With damage 7 and reduction 3, a character or vehicle gains 4,
        /// while a boss module gains the full 7 because no reduction is applied to it.
        /// </summary>
        public void ComputeDamage(int damage, int damageReduction)
        {
            IsHit = true;

            if (_destructible != null)
            {
                int computedDestructibleDamage = ComputeDestructibleDamage(damage, damageReduction);
                _destructibleDamage += computedDestructibleDamage;
            }

            if (_character != null)
            {
                int computedCharacterDamage = ComputeCharacterDamage(damage, damageReduction);
                _characterDamage += computedCharacterDamage;
            }

            if (_vehicle != null)
            {
                int finalCharacterDamage = damage - damageReduction;
                finalCharacterDamage = Mathf.Max(0, finalCharacterDamage);
                _vehicleDamage += finalCharacterDamage;
            }

            if (_bossModule != null)
            {
                _bossModuleDamage += damage;
            }

            if (_miner.IsNotNull())
            {
                _minerDamage += damage;
            }
        }

        /// <summary>
        /// TotalDamage records the raw damage before reductions. Each non-null entity is damaged in
        /// turn, and the return value is the amount from the last block that ran, so a character
        /// target with an attached destructible returns the character's amount.
        /// </summary>
        public int TakeDamage(AttackContext attack, int damage, int damageReduction)
        {
            IsHit = true;
            this.TotalDamage += damage;
            int actualDamaged = 0;
            if (_destructible != null)
            {
                int computedDestructibleDamage = ComputeDestructibleDamage(damage, damageReduction);
                actualDamaged = computedDestructibleDamage;
                _destructible.TakeDamage(attack, computedDestructibleDamage);
            }

            if (_character != null)
            {
                int computedCharacterDamage = ComputeCharacterDamage(damage, damageReduction);
                actualDamaged = computedCharacterDamage;
                _character.TakeDamage(computedCharacterDamage);
            }

            if (_vehicle != null)
            {
                int finalCharacterDamage = damage - damageReduction;
                finalCharacterDamage = Mathf.Max(0, finalCharacterDamage);
                actualDamaged = finalCharacterDamage;
                _vehicle.TakeDamage(finalCharacterDamage);
            }

            if (_bossModule != null)
            {
                // Health is read before TakeDamage, so the result is the damage actually absorbed:
                // 10 damage on a module with 6 health points returns 6.
                actualDamaged = Mathf.Min(damage, _bossModule.HealthPoints);
                _bossModule.TakeDamage(damage);
            }

            if (_miner.IsNotNull())
            {
                int finalDamage = damage - damageReduction;
                finalDamage = Mathf.Max(0, finalDamage);
                actualDamaged = finalDamage;
                _miner.TakeDamage(finalDamage);
            }

            return actualDamaged;
        }

        /// <summary>
        /// Only characters and vehicles have their prediction lowered; other kinds keep theirs.
        /// </summary>
        public void ComputeHeal(int healAmount)
        {
            IsHit = true;

            if (_character != null)
            {
                _characterDamage -= healAmount;
            }

            if (_vehicle != null)
            {
                _vehicleDamage -= healAmount;
            }
        }

        /// <summary>
        /// TotalDamage drops by the full heal amount, whatever the heal manager actually restores.
        /// Characters go through Heal and vehicles through Repair.
        /// </summary>
        public void Heal(HealManager healManager, int healAmount)
        {
            IsHit = true;
            TotalDamage -= healAmount;

            if (_character != null)
            {
                healManager.Heal(_character, healAmount);
            }

            if (_vehicle != null)
            {
                healManager.Repair(_vehicle, healAmount);
            }
        }

        /// <summary>
        /// Marks the target as hit without changing any damage value.
        /// </summary>
        public void SimulateDamage()
        {
            IsHit = true;
        }

        /// <summary>
        /// Damage minus reduction, floored at zero: 5 with reduction 8 gives 0, and 8 with
        /// reduction 5 gives 3. It reads no fields, so it can serve any kind of target.
        /// </summary>
        public int ComputeCharacterDamage(int damage, int damageReduction)
        {
            int finalDamage = damage - damageReduction;
            finalDamage = Mathf.Max(0, finalDamage);
            return finalDamage;
        }

        /// <summary>
        /// There are three cases. Without a destructible, the result is 0. When the destructible is
        /// the target itself, the reduction applies only if it has a CommunicationsTent module;
        /// otherwise the full damage passes. When the destructible is attached to another kind of
        /// target, the full damage passes unless a cover is set, in which case the cover's
        /// DamageReduction value becomes the damage: 9 damage behind a cover with DamageReduction 2
        /// gives 2.
        /// </summary>
        public int ComputeDestructibleDamage(int damage, int damageReduction)
        {
            if (_destructible == null)
            {
                return 0;
            }

            if (TargetType == ETargetType.Destructible)
            {
                if (_destructible.TryGetModule(out CommunicationsTent communications))
                {
                    int finalDamage = damage - damageReduction;
                    finalDamage = Mathf.Max(0, finalDamage);
                    return finalDamage;
                }

                return damage;
            }

            if (_cover == null)
            {
                return damage;
            }

            return _cover.DamageReduction;
        }

        /// <summary>
        /// Only a character is notified after the attack.
        /// </summary>
        public void AfterAttack(AttackContext attack)
        {
            if (_character != null)
            {
                _character.AfterAttackReceived(attack);
            }
        }

        /// <summary>
        /// Starts every applicable animation before waiting, so they play together, then yields
        /// each handle in turn. A destructible that is no longer alive plays its death instead of
        /// its hit, and a player character receiving zero or less damage plays a dodge.
        /// </summary>
        public IEnumerator PlayHit(AttackContext attack, EDirection direction, int damage)
        {
            WaitForRentetorCoroutine destructibleCoroutine = null;
            WaitForRentetorCoroutine characterDamage = null;
            WaitForRentetorCoroutine vehicleDamage = null;
            WaitForRentetorCoroutine bossDamage = null;
            WaitForRentetorCoroutine minerDamage = null;


            if (_destructible != null)
            {
                if (_destructible.Alive)
                {
                    destructibleCoroutine = CoroutineHelper.StartCoroutine(_destructible.PlayHit(attack));
                }
                else
                {
                    destructibleCoroutine = CoroutineHelper.StartCoroutine(_destructible.PlayDeath(attack));
                }
            }

            if (_character.IsNotNull())
            {
                if (_character.IsPlayer() && damage <= 0)
                {
                    characterDamage = CoroutineHelper.StartCoroutine(_character.PlayAnim("dodge", direction));
                }
                else
                {
                    characterDamage = CoroutineHelper.StartCoroutine(_character.PlayHit(direction, attack.AttackWeaponSuffix));
                }
            }

            if (_vehicle.IsNotNull())
            {
                characterDamage = CoroutineHelper.StartCoroutine(_vehicle.PlayHit(direction, attack));
            }

            if (_bossModule.IsNotNull())
            {
                bossDamage = CoroutineHelper.StartCoroutine(_bossModule.PlayHit());
            }

            if (_miner.IsNotNull())
            {
                minerDamage = CoroutineHelper.StartCoroutine(_miner.PlayHit(direction, attack));
            }

            yield return destructibleCoroutine;
            yield return characterDamage;
            yield return vehicleDamage;
            yield return bossDamage;
            yield return minerDamage;
        }

        /// <summary>
        /// A destructible plays its death here only if it is no longer alive. Character, vehicle,
        /// boss-module and miner deaths play whenever those entities are present, so the caller
        /// decides when this runs.
        /// </summary>
        public IEnumerator PlayDeath(AttackContext attack, EDirection direction, ECanRevive canRevive)
        {
            WaitForRentetorCoroutine destructibleCoroutine = null;
            WaitForRentetorCoroutine characterDamage = null;
            WaitForRentetorCoroutine vehicleDamage = null;
            WaitForRentetorCoroutine bossDamage = null;
            WaitForRentetorCoroutine minerDamage = null;

            if (_destructible != null && _destructible.Alive == false)
            {
                destructibleCoroutine = CoroutineHelper.StartCoroutine(_destructible.PlayDeath(attack));
            }

            if (_character.IsNotNull())
            {
                characterDamage = CoroutineHelper.StartCoroutine(_character.PlayDeath(direction, attack.AttackWeaponSuffix, canRevive));
            }

            if (_vehicle.IsNotNull())
            {
                characterDamage = CoroutineHelper.StartCoroutine(_vehicle.PlayDeath(canRevive));
            }

            if (_bossModule.IsNotNull())
            {
                bossDamage = CoroutineHelper.StartCoroutine(_bossModule.PlayDeath());
            }

            if (_miner.IsNotNull())
            {
                minerDamage = CoroutineHelper.StartCoroutine(_miner.PlayDeath(direction, attack));
            }

            yield return destructibleCoroutine;
            yield return characterDamage;
            yield return vehicleDamage;
            yield return bossDamage;
            yield return minerDamage;
        }

        /// <summary>
        /// Two targets on the same entities are unequal if their predicted Damage differs. The
        /// argument must be non-null, because Matches reads its fields.
        /// </summary>
        public bool Equals(Target other)
        {
            return Matches(other) && this.Damage == other.Damage;
        }
    }
}
