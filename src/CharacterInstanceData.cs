/*
 * Serializable snapshot structs turn the live state of characters, weapons, vehicles, enemies and
 * bosses into plain ids, numbers and flags. Each constructor reads a live object, copies its
 * scalars and replaces object references with their UniqueId strings. Collections are gathered
 * into pooled lists or dictionaries inside using blocks and copied into fresh arrays before the
 * pool is released. CharacterInstanceData builds StatusesData, ModifiersData (which builds
 * LimitedModifierData) and WeaponInstanceData. The boss records are left at default by BossData's
 * constructor.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools;
using UnityEngine;

using Direction = Rentetor.ValleLia.Pathfinding.EDirection;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    public struct CharacterInstanceData
    {
        public string id;
        public string sheet;
        public int hp;
        public bool canRevive;
        public int adrenaline;
        public int surge;
        public int xp;
        public Vector3Int node;
        public Direction direction;
        public string roomPoolId;
        public int roomIndex;
        public int equippedWeaponIndex;
        public WeaponInstanceData[] weapons;
        public bool disabledAbilities;
        public string overridenAnimationPrefix;
        public string overridenAnimationSuffix;
        public StatusesData statuses;
        public ModifiersData modifiers;

        public int turnOfDeath;
        public bool inVehicle;
        public string[] abilities;
        public CharacterActionsData actions;

        /// <summary>
        /// canRevive and turnOfDeath come from the caller rather than from the agent; everything
        /// else is read from the agent and its view.
        /// </summary>
        public CharacterInstanceData(
            CharacterInstance agent, bool canRevive, int turnOfDeath
            )
        {
            id = agent.UniqueId;
            sheet = agent.Sheet.UniqueId;
            hp = agent.HP;
            this.canRevive = canRevive;
            adrenaline = agent.Adrenaline;
            surge = agent.Surge;
            xp = agent.Xp;
            direction = agent.CurrentDirection;
            // A character with no current node is saved with the zero vector.
            node = agent.CurrentNode == null ? default : agent.CurrentNode.Coordinates;
            roomPoolId = agent.RoomPoolId;
            roomIndex = agent.RoomIndex;
            disabledAbilities = agent.DisabledAbilities;
            statuses = new StatusesData(agent.Statuses);
            modifiers = new ModifiersData(agent);

            this.turnOfDeath = turnOfDeath;
            // Only whether the character rides a vehicle is recorded; the vehicle's own state goes
            // in VehicleInstanceData.
            inVehicle = agent.Vehicle != null;
            overridenAnimationPrefix = agent.View.OverridenAnimationPrefix;
            overridenAnimationSuffix = agent.View.OverridenAnimationSuffix;

            // Stays -1 when no saved weapon is the equipped one, for example when nothing is
            // equipped or the equipped weapon was added.
            equippedWeaponIndex = -1;
            using (agent.PoolWeapons(EWeaponInstanceFilter.AllSelf, out var weaponList))
            {
                // Don't save added weapons
                for (int i = weaponList.Count - 1; i >= 0; --i)
                {
                    // Walking backwards keeps the unvisited indices valid while removing. Example:
                    // [A, B(added), C] gives [A, C], and if C is equipped the saved index is 1,
                    // not 2.
                    if (weaponList[i].WasAdded)
                        weaponList.RemoveAt(i);
                }
                // The array is sized after filtering, so equippedWeaponIndex points into the saved
                // array, not into the live weapon list.
                weapons = new WeaponInstanceData[weaponList.Count];
                for (int i = 0, iLen = weaponList.Count; i < iLen; i++)
                {
                    weapons[i] = new WeaponInstanceData(weaponList[i]);
                    // A reference comparison against the agent's equipped weapon.
                    if (weaponList[i] == agent.EquippedWeapon) equippedWeaponIndex = i;
                }
            }

            using (agent.PoolAbilities(out var abilityList))
            {
                // Abilities are saved as ids in the order the pool returns them.
                abilities = abilityList.ConvertAll(a => a.UniqueId).ToArray();
            }

            actions = agent.GetActionsData();
        }
    }

    [Serializable]
    public struct StatusesData
    {
        public string[] statuses;
        public int[] durations;

        /// <summary>
        /// Produces two parallel arrays where statuses[i] goes with durations[i], in the
        /// dictionary's enumeration order. A module with no statuses gives two zero-length arrays.
        /// </summary>
        public StatusesData(CharacterStatuses module)
        {
            using (var dic = PoolableDictionary<Status, int>.Pool())
            {
                module.FillStatuses(dic.Dictionary);

                // Both arrays take the dictionary's count, so they always have the same length.
                statuses = new string[dic.Dictionary.Count];
                durations = new int[dic.Dictionary.Count];

                int i = 0;
                foreach (var (key, value) in dic.Dictionary)
                {
                    statuses[i] = key.UniqueId;
                    durations[i] = value;
                    ++i;
                }
            }
        }
    }

    [Serializable]
    public struct ModifiersData
    {
        public LimitedModifierData[] limitedModifiers;

        /// <summary>
        /// One entry per limited-modifier group the agent reports, in the order it fills the list.
        /// </summary>
        public ModifiersData(CharacterInstance agent)
        {
            using (var list = PoolableList<LimitedModifiers>.Pool())
            {
                agent.FillLimitedModifiers(list.List);
                limitedModifiers = new LimitedModifierData[list.List.Count];
                for (int i = 0, iLen = list.List.Count; i < iLen; i++)
                {
                    limitedModifiers[i] = new LimitedModifierData(list.List[i]);
                }
            }
        }
    }

    [Serializable]
    public struct LimitedModifierData
    {
        public string[] modifiers;
        public EChargeType chargeType;
        public int chargeCount;

        /// <summary>
        /// The charge type and count are copied as they are, and each modifier in the group is
        /// stored as its UniqueId.
        /// </summary>
        public LimitedModifierData(LimitedModifiers limitedModifiers)
        {
            chargeType = limitedModifiers.chargeType;
            chargeCount = limitedModifiers.chargeCount;

            using (var list = PoolableList<CharacteristicModifier>.Pool())
            {
                limitedModifiers.mods.Fill(list.List);
                modifiers = new string[list.List.Count];
                for (int i = 0, iLen = list.List.Count; i < iLen; i++)
                {
                    modifiers[i] = list.List[i].UniqueId;
                }
            }
        }
    }

    [Serializable]
    public struct WeaponInstanceData
    {
        public int ammo;
        public int cooldown;
        public int consecutiveShots;
        public bool firedThisTurn;
        public bool delayedCooldown;
        public string slot;
        public string sheet;
        public bool removed;

        public WeaponInstanceData(WeaponInstance weapon)
        {
            ammo = weapon.CurrentAmmo;
            cooldown = weapon.Cooldown;
            consecutiveShots = weapon.ConsecutiveShots;
            firedThisTurn = weapon.FiredThisTurn;
            delayedCooldown = weapon.DelayedCooldown;
            slot = weapon.SlotId;
            // A weapon with no sheet saves a null sheet id instead of throwing.
            sheet = weapon.Sheet?.UniqueId;
            // Removed weapons are still saved, flagged; only added weapons are filtered out by the
            // character snapshot.
            removed = weapon.WasRemoved;
        }
    }

    [Serializable]
    public struct VehicleInstanceData
    {
        public string sheet;
        public int fuel;
        public float armorRatio;
        public Vector3Int node;
        public Direction direction;
        public WeaponInstanceData[] weapons;

        public VehicleInstanceData(VehicleInstance vehicle)
        {
            sheet = vehicle.Sheet.UniqueId;
            fuel = vehicle.CurrentFuel;
            armorRatio = vehicle.CurrentArmorRatio;
            // This resets the live node's vertical offset to zero before the coordinates are read,
            // so taking the snapshot changes the node's state.
            vehicle.CurrentNode?.SetVerticalOffset(0);
            node = vehicle.CurrentNode == null ? default : vehicle.CurrentNode.Coordinates;
            direction = vehicle.CurrentDirection;

            using (PoolableList<WeaponInstance>.Pool(out var list))
            {
                // Unlike the character snapshot, every weapon the filter returns is saved, with no
                // WasAdded filtering.
                vehicle.Attack.FillWeapons(list, EWeaponInstanceFilter.AllSelf);
                weapons = new WeaponInstanceData[list.Count];
                for (int i = 0, iLen = list.Count; i < iLen; i++)
                {
                    weapons[i] = new WeaponInstanceData(list[i]);
                }
            }
        }
    }

    [Serializable]
    public struct EnemyInstanceData
    {
        public string enemySheetId;
        public int enemyLevel;
        public bool isTarget;
        public bool isLastTarget;
        public bool desynchronized;

        public EnemyInstanceData(CharacterInstance unit, TacticMapGraph tacticMap)
        {
            enemySheetId = unit.EnemySheet.UniqueId;
            enemyLevel = unit.EnemyLevel;
            // Both target flags are answered by the map graph, so the snapshot needs the graph the
            // unit belongs to.
            isTarget = tacticMap.IsTarget(unit);
            isLastTarget = tacticMap.IsLastTarget(unit);
            desynchronized = Attack.SynchronizationHelper.IsDesynchronized(unit);
        }
    }

    [Serializable]
    public struct BossData
    {
        public bool hasBoss;
        public string sheetId;
        public NullableNode node;
        public Direction direction;
        public int hp;
        public int state;
        public bool desynchronized;
        public BigShieeData bigShiee;
        public AeshiNeroData aeshiNero;
        public AbulAbbasData abulAbbas;
        public AllenONeilData allenONeil;
        public MayaTotemData mayaTotem;
        public PaqarData paqar;
        public DragonNosukeData dragonNosuke;
        public JupiterKingData jupiterKing;

        public BossData(BossInstance boss)
        {
            // Lets a saved record with a boss be told apart from default(BossData), where hasBoss
            // is false.
            hasBoss = true;
            sheetId = boss.Sheet.UniqueId;
            // NullableNode keeps a missing node distinct from a node at the origin.
            node = new NullableNode(boss.CurrentNode);
            direction = boss.CurrentDirection;
            hp = boss.HealthPoints;
            // The state always starts at 0, and every boss-specific record starts at default, so
            // they hold nothing until assigned separately.
            state = 0;
            desynchronized = boss.IsDesync();
            bigShiee = default;
            aeshiNero = default;
            abulAbbas = default;
            allenONeil = default;
            mayaTotem = default;
            dragonNosuke = default;
            jupiterKing = default;
            paqar = default;
        }
    }

    [Serializable]
    public struct PaqarData
    {
        public int turnOffset;
        public bool currentTotemTypeIsCanine;
        public List<PropData> spawnedTotems;

        public void AddTotem(Prop totem)
        {
            // A default struct holds a null list, so the list is created on first use. As a struct
            // method, this changes only the variable it is called on; calling it on a copy leaves
            // the original unchanged.
            spawnedTotems ??= new List<PropData>(10);
            var totemData = new PropData(totem);
            spawnedTotems.Add(totemData);
        }

        public void ClearTotems()
        {
            // Creating the list here means the field is an empty list, not null, after clearing.
            spawnedTotems ??= new List<PropData>(10);
            spawnedTotems.Clear();
        }
    }

    [Serializable]
    public struct NullableNode
    {
        public bool hasNode;
        public Vector3Int coordinates;

        public NullableNode(Pathfinding.Node node)
        {
            // Vector3Int cannot be null, so a flag records whether a node existed.
            hasNode = node != null;
            // BaseCoordinates are stored, and GetNode looks them up again through the graph.
            coordinates = hasNode ? node.BaseCoordinates : default;
        }

        public Pathfinding.Node GetNode(TacticMapGraph graph)
        {
            // Gives null when no node was saved; otherwise whatever the graph returns for those
            // coordinates.
            return hasNode ? graph.GetNodeByCoordinates(coordinates) : null;
        }
    }

    [Serializable]
    public struct JupiterKingData
    {
        public int turnOffset;
        public string latestWeaponPick;
        public JkP1Move p1Move;
        public JkP1Attack p1Attack;
        public JkP2Move p2Move;
        public JkP2Attack p2Attack;
        public JkP3Attack p3Attack;
        public List<string> droppedRooms;

        /// <summary>
        /// Fields of a default JupiterKingData hold null lists. Init gives the nested records and
        /// droppedRooms empty lists and sets both remembered phase-two directions to None. The
        /// capacities only preallocate and put no limit on the lists.
        /// </summary>
        public void Init()
        {
            p1Move.pickedIndexes = new List<int>(10);
            p1Attack.randomPicks = new List<string>(3);
            p2Move.latestDirection = p2Move.penultimateDirection = Direction.None;
            p3Attack.crushPickedIndexes = new List<int>(10);
            droppedRooms = new List<string>(100);
        }
    }
}
