/*
 * Represents one character on the tactic map. It holds the character's sheet, HP, adrenaline,
 * surge, XP, abilities, modifiers and statuses, and hands movement, attacks and presentation to
 * serialized modules. While the character occupies a vehicle, many reads are routed to the
 * vehicle: Movement, AttackModule, Abilities and Modifiers become the vehicle's, while members
 * ending in Self or taking self: true stay on the character's own modules. Init (player side) and
 * InitEnemy first load the sheet through the SetSheet coroutine and then compute HP, while Restore
 * overlays saved state. Most state changes end in CallUpdateCallback; the explicit
 * ILockableUpdateable implementation is what notifies listeners, special actions and the vehicle.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.GUI;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.Weapons;

namespace Rentetor.ValleLia.TacticMap
{
    using Rentetor.ValleLia.Characters;

    /// <summary>
    /// The ILockableUpdateable callback is implemented explicitly near the end, so the public
    /// CallUpdateCallback and the interface version are two different methods.
    /// </summary>
    [AddComponentMenu("ValleLia/TacticMap/Characters/CharacterInstance")]
    public class CharacterInstance : MonoBehaviour, ISelectable, ILockableUpdateable, IEntity
    {
        /// <summary>
        /// The character's own movement module. Movement substitutes the vehicle's module while
        /// inside one, but refills, turn initialisation, bonus reverts and save restores always
        /// write to this one.
        /// </summary>
        [SerializeField] private CharacterMovement   _movementModule;
        /// <summary>
        /// The character's own attack module. Initialisation, turn start, slot handling and
        /// attack-point consumption use it directly even while the character is in a vehicle.
        /// </summary>
        [SerializeField] private CharacterAttack     _attackModule;
        [SerializeField] private CharacterStatuses   _statusesModule;
        [SerializeField] private CharacterInstanceController _controller;
        [SerializeField] private CharacterInstanceView       _view;
        /// <summary>
        /// These characteristics are lookup keys, not values. Movement, movement actions, attack
        /// actions and health are read from the sheet through GetCharacterValue, while the two
        /// range keys are read from the equipped weapon through GetWeaponValue.
        /// </summary>
        [SerializeField] private Characteristic      _movement;
        [SerializeField] private Characteristic      _movementAction;
        [SerializeField] private Characteristic      _attackAction;
        [SerializeField] private Characteristic      _range;
        [SerializeField] private Characteristic      _minimumRange;
        [SerializeField] private Characteristic      _health;
        /// <summary>
        /// While the character carries this status, both CanUseSpecialAction overloads return
        /// false.
        /// </summary>
        [SerializeField] private Status              _mummyStatus;
        /// <summary>
        /// SetSheet picks one of these two configurations from IsEnemy before passing it to the
        /// view.
        /// </summary>
        [SerializeField] private CharacterMovementConfiguration _playerMoveConfig;
        [SerializeField] private CharacterMovementConfiguration _enemyMoveConfig;

        /// <summary>
        /// The four fields below are created on first access by the matching private properties
        /// further down.
        /// </summary>
        private CharacterModifiers     _modifiers;
        private Abilities.Abilities    _abilities;
        /// <summary>
        /// Entries here override every other source in HasAbility, so a cancelled ability reads as
        /// absent even if the sheet, the vehicle or the weapon grants it.
        /// </summary>
        private List<Ability>          _cancelledAbilities;
        private List<Ability>          _addedAbilities;
        /// <summary>
        /// Multicast delegate filled by RegisterUpdateCallback and invoked only by the explicit
        /// ILockableUpdateable.CallUpdateCallback.
        /// </summary>
        private Action                 _onUpdatedCallback;
        /// <summary>
        /// When set, this weapon replaces the attack module's equipped weapon in EquippedWeapon,
        /// AttackRange and HasAbility. The module itself is left unchanged.
        /// </summary>
        private WeaponInstance         _overridenWeapon;
        private AsyncOperationHandle<Sprite> _portaitLoadOperation;
        /// <summary>
        /// The load handle is a struct and cannot be null, so this flag records whether
        /// ReleasePortrait has a handle to give back.
        /// </summary>
        private bool                         _hasPortraitLoadOperation;
        private Sprite                       _portrait;

        public CharacterSheet        Sheet                                          { get; private set; }
        public string                UniqueId                                       { get; private set; }
        /// <summary>
        /// MovementPoints, MovementActionPoints and the attack getters below read through Movement
        /// and AttackModule, so they report the vehicle's pools while the character is inside one.
        /// AttackPointsSelf always reads the character's own module.
        /// </summary>
        public int                   MovementPoints       => Movement.MovementPoints;
        public int                   MaxMovementPoints    => GetCharacterValue(_movement);
        public int                   MovementActionPoints => Movement.ActionPoints;
        public bool                  HasBonusMovement     => Movement.HasBonusMovement;
        public int                   AttackPoints         => AttackModule.AttackActionPoints;
        public int                   AttackPointsSelf     => GetAttackModule(true).AttackActionPoints;
        public int                   BonusAttackPoint     => AttackModule.BonusActionPoints;
        public int                   WeaponsCount         => AttackModule.WeaponsCount;
        public int                   Adrenaline           { get; private set; }
        public int                   Surge                { get; private set; }
        /// <summary>
        /// While in a vehicle, the character's position is the vehicle's node. Otherwise it is the
        /// node held by the character's view.
        /// </summary>
        public Node                  CurrentNode          => Vehicle != null? Vehicle.CurrentNode : _view?.CurrentNode;
        public Node                  PreviousNode         { get; private set; }
        public Sprite                Sprite               => _portrait;
        /// <summary>
        /// An override weapon always wins. Without one, the weapon comes from the vehicle-aware
        /// AttackModule.
        /// </summary>
        public WeaponInstance        EquippedWeapon       => _overridenWeapon.SafeIsUnityNull() ?
            AttackModule?.EquippedWeapon : _overridenWeapon;
        public bool                  WeaponIsOverride     => _overridenWeapon.IsNotNull();
        public SpecialActionProxy    CurrentSpecialAction => AttackModule.CurrentSpecialAction;
        /// <summary>
        /// X is the minimum range and Y the maximum. Both are read from the equipped weapon with
        /// the current modifiers applied, and both are 0 when no weapon with a sheet is equipped.
        /// </summary>
        public Vector2Int            AttackRange          => new Vector2Int(
            GetWeaponValue(_minimumRange),
            GetWeaponValue(_range));
        /// <summary>
        /// Strictly greater than zero is required: with HP 5, damage 5 gives 0, which counts as
        /// dead.
        /// </summary>
        public bool                  IsAliveAfterDamage(int damage) => HP - damage > 0;
        /// <summary>
        /// Reads true until Init or InitEnemy sets Initialized, so an instance whose HP is still 0
        /// before setup is not treated as dead.
        /// </summary>
        public bool                  Alive      => HP > 0 || !Initialized;
        public int                   HP         { get; protected set; }
        public EnemySheet            EnemySheet { get; private set; }
        public int                   EnemyLevel { get; private set; }
        public VehicleInstance       Vehicle    { get; private set; }
        public int                   Xp         { get; private set; }
        /// <summary>
        /// Taken from the vehicle-aware attack module, so while inside a vehicle this can differ
        /// from the character's own _view. GetView(self: true) always returns _view.
        /// </summary>
        public CharacterInstanceView View       => AttackModule.View;

        /// <summary>
        /// Always the character's own view direction, even while inside a vehicle.
        /// </summary>
        public virtual EDirection    CurrentDirection => _view.CurrentDirection;
        public string                RoomPoolId { get; private set; }
        public int                   RoomIndex  { get; private set; }
        public bool                  DisabledAbilities    { get; private set; }
        public CharacterStatuses     Statuses   => _statusesModule;

        private bool              Initialized        { get; set; }

        /// <summary>
        /// Created with an initial capacity of 10 on first use, so the lists and containers are
        /// never null when accessed through these properties.
        /// </summary>
        private CharacterModifiers MyModifiers => _modifiers   ??= new CharacterModifiers();
        private Abilities.Abilities MyAbilities => _abilities ??= new Abilities.Abilities();
        private List<Ability> CancelledAbilities => _cancelledAbilities ??= new List<Ability>(10);
        private List<Ability> AddedAbilities     => _addedAbilities ??= new List<Ability>(10);

        /// <summary>
        /// The routing properties below switch to the vehicle's module whenever Vehicle is set.
        /// Entering or leaving a vehicle therefore changes what most public getters report.
        /// </summary>
        private CharacterMovement Movement => Vehicle != null
            ? Vehicle.Movement
            : _movementModule;
        protected CharacterAttack AttackModule => GetAttackModule(self: false);
        /// <summary>
        /// Returns the vehicle's attack module only when there is a vehicle and self is false.
        /// </summary>
        protected CharacterAttack GetAttackModule(bool self) => Vehicle == null || self 
            ? _attackModule 
            : Vehicle.Attack;
        protected CharacterInstanceView GetView(bool self) => self
            ? _view
            : View;
        protected Abilities.Abilities Abilities => Vehicle != null
            ? Vehicle.Abilities
            : MyAbilities;
        protected Modifiers Modifiers => Vehicle != null
            ? Vehicle.Modifiers
            : MyModifiers.Modifiers;

        /// <summary>
        /// Gives back the Addressables portrait handle, if one is held, when the component is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            ReleasePortrait();
        }

        /// <summary>
        /// The GameObject is renamed to the id, so the id also appears in the hierarchy and in
        /// debug logs.
        /// </summary>
        public void SetUniqueId(string uniqueId)
        {
            UniqueId      = uniqueId;
            this.gameObject.name = this.UniqueId;
        }

        /// <summary>
        /// Releases any earlier portrait before replacing the sheet, so switching sheets does not
        /// keep the previous handle alive. The portrait only loads when the editor is in play mode
        /// or the game is running. The controller is set up and the view receives the sheet only
        /// after that load has finished.
        /// </summary>
        public IEnumerator SetSheet(CharacterSheet sheet, EDirection direction)
        {
            ReleasePortrait();
            Sheet = sheet;

            if (ApplicationUtility.IsEditorNotPlaying() == false)
            {
                if (sheet.PortraitRef.RuntimeKeyIsValid())
                {
                    _portaitLoadOperation =
                        Addressables.LoadAssetAsync<Sprite>(sheet.PortraitRef.RuntimeKey);
                    _hasPortraitLoadOperation = true;
                    // Waits until the asset has loaded, so Result is ready on the next line.
                    yield return _portaitLoadOperation;
                    _portrait = _portaitLoadOperation.Result;
                }
            }
            _controller.SetUp(this);

            var isPlayer = !this.IsEnemy();
            var moveConfig = isPlayer
                ? _playerMoveConfig
                : _enemyMoveConfig;
            yield return _view.SetSheet(Sheet, direction, moveConfig, isPlayer);
        }

        /// <summary>
        /// Only swaps the sheet reference. The portrait, controller and view are left as they were.
        /// </summary>
        public void SetSheet(CharacterSheet sheet)
        {
            Sheet = sheet;
        }

        /// <summary>
        /// The sheet must be set before HP is computed, because GetCharacterValue returns 0 while
        /// Sheet is null. Initialized is set only after HP, because setting it earlier with HP 0
        /// would make Alive report false.
        /// </summary>
        public IEnumerator Init(CharacterMissionConfig config,
                                CharacterSheet sheet,
                                Characteristic health,
                                EDirection direction)
        {
            yield return SetSheet(sheet, direction);
            // Abilities from the mission config are added to the character's own set before the
            // attack module is initialised with the same config.
            MyAbilities.Add(config.abilities);
            _attackModule.Init(config, this);
            HP = GetCharacterValue(health);
            Initialized = true;
            CallUpdateCallback();
        }

        /// <summary>
        /// The sheet is resolved for the given level. Abilities and modifiers are filled before the
        /// attack module, which receives them, and before HP, so level modifiers on health count
        /// toward the starting HP.
        /// </summary>
        public IEnumerator InitEnemy(EnemySheet     enemy,
                                     int            level,
                                     Characteristic health,
                                     EDirection     direction,
                                     AbstractAiTable aiTable)
        {
            EnemySheet = enemy;
            this.EnemyLevel = level;
            var sheet = enemy.GetSheet(level);
            yield return SetSheet(sheet, direction);
            enemy.FillAbilities(MyAbilities, level);
            enemy.FillModifiers(MyModifiers, level);
            _attackModule.Init(enemy, MyAbilities, MyModifiers.Modifiers, level, this);
            HP = GetCharacterValue(health);
            Initialized = true;
            // The AI table runs only after Initialized is set, so it sees a live enemy with full
            // HP.
            yield return aiTable.InitEnemy(this);
            CallUpdateCallback();
        }

        /// <summary>
        /// Restores saved state onto an already created instance. HP is applied first because it
        /// decides the branch. A dead character that cannot be revived only runs Die and returns.
        /// </summary>
        public IEnumerator Restore(CharacterInstanceData data, TacticMapGraph graph)
        {
            HP = data.hp;

            if (!Alive && !data.canRevive)
            {
                yield return Die();
                yield break;
            }
            
            Adrenaline = data.adrenaline;
            Surge      = data.surge;
            Xp         = data.xp;
            // The node is set before the vehicle lookup, because the vehicle is searched for on
            // that same node.
            var node = graph.GetNode(data);
            SetNode(node);
            _attackModule.Restore(data.weapons, this.IsEnemy());
            RestoreActionPoints(data);
            // If the saved character was in a vehicle and one is found on its node, entering it
            // replaces the animation reset below. That is why the method returns early.
            if (data.inVehicle && graph.TryFindVehicleOnNode(node, out var vehicle))
            {
                yield return this.Enter(vehicle, isAlice: false);
                yield break;
            }

            // A living character gets its saved direction and any saved animation override back. A
            // dead but revivable character is shown as a corpse facing the saved direction.
            if (Alive)
            {
                yield return _view.ResetAnimation(data.direction);
                if (!data.overridenAnimationPrefix.IsNullOrEmpty())
                {
                    yield return _view.OverrideAnimation(data.overridenAnimationPrefix,
                                                         data.overridenAnimationSuffix,
                                                         data.direction);
                }
            }
            else
            {
                _view.ShowCorpse(data.direction);
            }
        }

        public void SetRoomPoolId(string id) => RoomPoolId = id;
        
        public void SetRoomIndex(int roomIndex) => RoomIndex = roomIndex;

        /// <summary>
        /// Adding the same ability twice needs two false calls to clear it, because List.Remove
        /// drops only one occurrence.
        /// </summary>
        public void CancelAbility(Ability ability, bool toggle)
        {
            if (toggle)
            {
                CancelledAbilities.Add(ability);
            }
            else
            {
                CancelledAbilities.Remove(ability);
            }
        }

        /// <summary>
        /// Same list semantics as CancelAbility: each true call adds another occurrence.
        /// </summary>
        public void AddAbility(Ability ability, bool toggle)
        {
            if (toggle)
            {
                AddedAbilities.Add(ability);
            }
            else
            {
                AddedAbilities.Remove(ability);
            }
        }

        /// <summary>
        /// Checks in order of precedence: cancelled means false, then added or sheet abilities (the
        /// vehicle's while inside one) mean true, and otherwise the equipped weapon decides. With
        /// no weapon, the result is false.
        /// </summary>
        public bool HasAbility(Ability ability)
        {
            if (CancelledAbilities.Contains(ability))
            {
                return false;
            }

            if (AddedAbilities.Contains(ability) ||
                Abilities.Contains(ability))
            {
                return true;
            }
            
            return EquippedWeapon.IsNotNull() && EquippedWeapon.HasAbility(ability);
        }

        public bool IsAbilityCancelled(Ability ability) => CancelledAbilities.Contains(ability);

        /// <summary>
        /// Fills only the character's own abilities, ignoring the vehicle and the weapon.
        /// Cancellations are removed after the additions, so they win. This overload skips
        /// duplicates and nulls when adding.
        /// </summary>
        public void FillAbilitiesSelf(List<Ability> abilities)
        {
            MyAbilities.Fill(abilities);
            abilities.AddRangeNotNullNoDuplicate(AddedAbilities);
            abilities.RemoveRange(CancelledAbilities);
        }

        /// <summary>
        /// The set removes duplicates by itself, so only nulls need filtering here.
        /// </summary>
        public void FillAbilitiesSelf(HashSet<Ability> abilities)
        {
            MyAbilities.Fill(abilities);
            abilities.AddRangeNotNull(AddedAbilities);
            abilities.RemoveRange(CancelledAbilities);
        }

        /// <summary>
        /// Clears only the sheet-level abilities. The added and cancelled lists are kept.
        /// </summary>
        public void ClearAbilities() =>  MyAbilities.Clear();

        /// <summary>
        /// The flag is inverted: toggle true means the abilities are enabled, so DisabledAbilities
        /// becomes false.
        /// </summary>
        public void ToggleAbilities(bool toggle) => DisabledAbilities = !toggle;
        
        /// <summary>
        /// Returns 0 without a sheet or characteristic. Otherwise the sheet value is computed with
        /// Modifiers, which are the vehicle's while the character is inside one.
        /// </summary>
        public int GetCharacterValue(Characteristic characteristic)
        {
            if (Sheet.IsNull() || characteristic.IsNull())
            {
                return 0;
            }

            return Sheet.GetValue(characteristic, Modifiers);
        }

        /// <summary>
        /// Uses the character's own modifiers even inside a vehicle. Details uses it to show the
        /// character's own maximum HP.
        /// </summary>
        public int GetCharacterValueIgnoreVehicle(Characteristic characteristic)
        {
            if (Sheet.IsNull())
            {
                return 0;
            }

            return Sheet.GetValue(characteristic, MyModifiers.Modifiers);
        }

        internal int GetWeaponValue(Characteristic characteristic) => GetWeaponValue(characteristic, EquippedWeapon);

        /// <summary>
        /// Returns 0 when there is no weapon or the weapon has no sheet. Otherwise the weapon's
        /// value is computed with the vehicle-aware Modifiers.
        /// </summary>
        public int GetWeaponValue(Characteristic characteristic, WeaponInstance weapon)
        {
            if (weapon?.Sheet == null)
            {
                return 0;
            }

            return weapon.GetValue(characteristic, Modifiers);
        }

        /// <summary>
        /// Turn-charged modifiers are consumed before action points are recomputed, so modifiers
        /// that just expired no longer affect this turn's movement or attack values.
        /// </summary>
        public virtual IEnumerator NewTurn()
        {
            MyModifiers.ConsumeCharge(EChargeType.Turn);
            InitModulesActionPoints();
            _attackModule.WeaponsNewTurn();
            if (Vehicle != null)
            {
                Vehicle.NewTurn();
            }
            CallUpdateCallback();
            yield return null;
        }

        /// <summary>
        /// Adrenaline, surge and XP are added without clamping; negative amounts lower them.
        /// </summary>
        internal void AddAdrenaline(int adrenaline)
        {
            Adrenaline += adrenaline;
            CallUpdateCallback();
        }

        internal void AddSurge(int surge)
        { 
            Surge += surge;
            CallUpdateCallback();
        }

        /// <summary>
        /// The component's enabled state follows visibility: Reveal and Show enable it, and Hide
        /// disables it.
        /// </summary>
        internal void Reveal()
        {
            _view.Reveal();
            enabled = true;
        }

        public void Hide()
        {
            _view.Hide();
            enabled = false;
        }

        internal void Show()
        {
            _view.Show();
            enabled = true;
        }

        public void PlayVictory()
        {
            _view.PlayVictory();
        }

        public void AddXp(int xp) 
        {
            Xp += xp;
            CallUpdateCallback();
        }

        /// <summary>
        /// Goes to the vehicle's attack module while inside one, unlike RestoreActionPoints, which
        /// always writes to the own module.
        /// </summary>
        public void AddBonusActionPoints(int bonusActionPoints)
        {
            AttackModule.AddBonusPoints(bonusActionPoints);
        }

        /// <summary>
        /// Each pool is refilled only if it is empty. For example, with 0 movement actions and 1
        /// attack action left, only movement is refilled and its bonuses are cleared. The update
        /// callback runs only when at least one pool changed.
        /// </summary>
        public void RefillActionPoints()
        {
            var needUpdate = false;
            if (_movementModule.ActionPoints <= 0)
            {
                var movementAction = GetCharacterValue(_movementAction);
                var moveValue      = GetCharacterValue(_movement);
                _movementModule.ClearBonuses();
                _movementModule.SetMovementPoints(movementAction, moveValue);
                needUpdate = true;
            }

            if (_attackModule.AttackActionPoints <= 0)
            {
                var actionValue = GetCharacterValue(_attackAction);

                _attackModule.SetActions(actionValue);
                needUpdate = true;
            }

            if (needUpdate)
            {
                CallUpdateCallback();
            }
        }
        
        /// <summary>
        /// Unlike RefillActionPoints, this always resets both pools, clears movement bonuses, and
        /// only touches the character's own modules.
        /// </summary>
        public void InitModulesActionPoints()
        {
            var movementAction = GetCharacterValue(_movementAction);
            var moveValue      = GetCharacterValue(_movement);
            _movementModule.ClearBonuses();
            _movementModule.SetMovementPoints(movementAction, moveValue);

            var actionValue = GetCharacterValue(_attackAction);
            _attackModule.SetActions(actionValue);
        }

        /// <summary>
        /// Snapshot of the own modules' pools in the shape RestoreActionPoints reads back. ToArray
        /// copies the bonus movements so later changes do not alter the snapshot.
        /// </summary>
        public CharacterActionsData GetActionsData()
        {
            var result = new CharacterActionsData
            {
                actionPoints   = _attackModule.AttackActionPoints,
                bonusActions   = _attackModule.BonusActionPoints,
                movementPoints = _movementModule.MovementPoints,
                movementActionPoints = _movementModule.ActionPoints,
                bonusMovements = _movementModule.BonusMovementPoints.ToArray()
            };

            return result;
        }

        public override string ToString() => $"{name} {CurrentNode?.Coordinates}";

        /// <summary>
        /// PreviousNode is captured before the view moves. Inside a vehicle it records the
        /// vehicle's node, and Die passes null to take the character off the map.
        /// </summary>
        public void SetNode(Node node)
        {
            PreviousNode = CurrentNode;
            _view.SetNode(node, true);
        }

        /// <summary>
        /// Moves only the view's node. PreviousNode and the update callback are left alone, so this
        /// can be used to place the character for evaluation.
        /// </summary>
        public void SimulateNode(Node node)
        {
            _view.SetNodeOnly(node);
        }

        /// <summary>
        /// Both checks must pass. Inside a vehicle, Movement is already the vehicle's module and
        /// the vehicle's own CanMove is also consulted. With no vehicle, the second condition is
        /// null != false, which is true.
        /// </summary>
        public bool CanMove() => Movement.CanMove() && Vehicle?.CanMove() != false;

        public bool CanMoveSelf() => _movementModule.CanMove();

        /// <summary>
        /// Same two-sided rule as CanMove, applied to a specific path.
        /// </summary>
        public bool CanWalk(PathContext path) => Movement.CanWalk(path) && Vehicle?.CanWalk(path) != false;

        public bool CanWalkSelf(PathContext path) => _movementModule.CanWalk(path);

        /// <summary>
        /// While inside a vehicle, the point is taken from the vehicle's movement pool.
        /// </summary>
        public void ConsumeMovementPoint() => Movement.ConsumeMovementPoint();

        public void SetMovementActionPoints(int movementActionPoints) =>
            Movement.SetMovementActionPoints(movementActionPoints);

        /// <summary>
        /// Always reverts on the character's own module, even while in a vehicle.
        /// </summary>
        public void RevertBonusMovement()
        {
            _movementModule.RevertBonusMovement();
        }

        public void SetMovementPoints(int movementActionPoints, int movementPoints) =>
            Movement.SetMovementPoints(movementActionPoints, movementPoints);

        public void AddBonusMovement(int bonusMovementPoints) => Movement.AddBonusMovement(bonusMovementPoints);
        
        /// <summary>
        /// Order matters: vehicle and subclass pre-hooks run first, the depth component is flagged
        /// as moving only while the path plays, then the path is post-processed, the vehicle and
        /// subclass post-hooks run, and finally listeners are notified.
        /// </summary>
        public IEnumerator SetPath(PathContext path)
        {
            if (Vehicle.IsNotNull())
            {
                Vehicle.BeforeMovement(path);
            }

            OnBeforeMovement(path);
            _view?.Depth?.SetIsMoving(true);
            yield return Movement.SetPath(path);
            _view?.Depth?.SetIsMoving(false);
            yield return path.PostProcess();
            if (Vehicle.IsNotNull())
            {
                Vehicle.AfterMovement(path);
            }
            yield return OnAfterMovement(path);
            CallUpdateCallback();
        }

        public bool CanAttack() => AttackModule.CanAttack();

        public bool CanAttackSelf() => _attackModule.CanAttack();

        public void ConsumeAttackPoint() => ConsumeAttackPoints(1);

        /// <summary>
        /// The cost goes to the own attack module. For any cost above zero exactly one movement
        /// point is also taken, whatever the cost: cost 2 still takes one movement point, and cost
        /// 0 takes none.
        /// </summary>
        public void ConsumeAttackPoints(int cost)
        {
            _attackModule.ConsumeAttackPoint(cost);
            if (cost > 0)
            {
                ConsumeMovementPoint();
            }
        }

        public void SetAttackPoints(int attackPoints) =>
            _attackModule.SetAttackPoint(attackPoints);

        /// <summary>
        /// While inside a vehicle, the vehicle alone decides whether the attack is possible.
        /// </summary>
        public bool CanAttack(AttackContext attack)
        {
            if (Vehicle != null)
            {
                return Vehicle.CanAttack(attack);
            }
            return AttackModule.CanAttack(attack, EquippedWeapon);
        }

        /// <summary>
        /// Only base attacks count as performed on the own module. Attack-charged modifiers are
        /// consumed for every attack.
        /// </summary>
        public void AfterAttack(AttackContext context)
        {
            if (context.IsBase())
            {
                GetAttackModule(true).AfterPerformedAttack();
            }
            MyModifiers.ConsumeCharge(EChargeType.Attack);
            CallUpdateCallback();
        }

        internal void AfterAttackReceived(AttackContext context)
        {
            MyModifiers.ConsumeCharge(EChargeType.AttackReceived);
            CallUpdateCallback();
        }

        public void ResetAttackModule() => _attackModule.ResetModule();

        /// <summary>
        /// The three hooks below return null by default. Subclasses override them to react when an
        /// occupant is attacked, killed or hit.
        /// </summary>
        public virtual IEnumerator OnOccupantAttacked(EDirection direction)
        {
            return null;
        }

        public virtual IEnumerator OnOccupantKilled(EDirection direction)
        {
            return null;
        }

        public virtual IEnumerator OnPlayHit(EDirection direction)
        {
            return null;
        }

        /// <summary>
        /// HP is clamped at 0, so damage 5 on HP 3 leaves 0. Reaching 0 drops any animation
        /// override so death can play. This method does not call the update callback.
        /// </summary>
        public void TakeDamage(int damage)
        {
            HP = Mathf.Max(0, HP - damage);
            Debug.Log($"<color=red>{UniqueId} takes damage {damage}</color>", gameObject);
            if (HP <= 0)
            {
                _view.ClearAnimationOverride(CurrentDirection);
            }
        }

        /// <summary>
        /// Capped at maxHP and floored at 0. For example, HP 4 with heal 10 and max 8 gives 8. A
        /// negative heal larger than HP gives 0.
        /// </summary>
        public void Heal(int heal, int maxHP)
        {
            HP = Mathf.Min(HP + heal, maxHP);
            HP = Mathf.Max(HP, 0);
            CallUpdateCallback();
        }

        public void LockDirectionForTakeDamage(bool toggle) => _attackModule.LockDirectionForTakeDamage(toggle);

        /// <summary>
        /// Listeners are updated before the hit animation so the displayed HP already reflects the
        /// damage.
        /// </summary>
        public IEnumerator PlayHit(EDirection direction, string attackerWeapon)
        {
            CallUpdateCallback();
            // The hit reaction runs alongside the hit, as a vehicle runs its occupant's.
            CoroutineHelper.StartCoroutine(OnPlayHit(direction));
            yield return AttackModule.PlayHit(direction, attackerWeapon);
        }

        /// <summary>
        /// PlayHit plays only a hit animation and the character stays. Any other value plays the
        /// death animation, and only CannotRevive then hides the body and deactivates the object.
        /// Listeners are notified before and after.
        /// </summary>
        public IEnumerator PlayDeath(EDirection direction, string attackerWeapon, ECanRevive canRevive = ECanRevive.CannotRevive)
        {
            CallUpdateCallback();
            if (canRevive == ECanRevive.PlayHit)
            {
                yield return AttackModule.PlayHit(direction, string.Empty);
            }
            else
            {
                yield return AttackModule.PlayDeath(direction, attackerWeapon);
            }

            if (canRevive == ECanRevive.CannotRevive)
            {
                yield return HideDead();
                yield return Die();
            }
            CallUpdateCallback();
        }

        /// <summary>
        /// Statuses are cleared before the revive animation. HP is not changed here.
        /// </summary>
        public IEnumerator PlayRevive()
        {
            _statusesModule.Clear();
            yield return AttackModule.PlayRevive();
        }

        public IEnumerator HideDead()
        {
            return AttackModule.HideDead();
        }

        /// <summary>
        /// Clearing the node first leaves the last position in PreviousNode before the GameObject
        /// is deactivated.
        /// </summary>
        public virtual IEnumerator Die()
        {
            SetNode(null);
            this.gameObject.SetActive(false);
            CallUpdateCallback();
            yield return null;
        }
        
        /// <summary>
        /// The comparison is against EquippedWeapon, which returns the override weapon when one is
        /// set. The vehicle-aware abilities and modifiers are passed along with the weapon.
        /// </summary>
        public void SetWeapon(WeaponInstance weapon)
        {
            if (weapon != EquippedWeapon)
            {
                AttackModule.SetWeapon(weapon, Abilities, Modifiers);
                CallUpdateCallback();
            }
        }

        /// <summary>
        /// Returns the previous override so the caller can restore it. Passing null clears the
        /// override and shows the attack module's weapon again. With overrideAnim false, the view
        /// keeps showing the old weapon.
        /// </summary>
        public WeaponInstance OverrideWeapon(WeaponInstance weapon, bool overrideAnim = true)
        {
            var result     = _overridenWeapon;
            _overridenWeapon = weapon;
            if (weapon.IsNull())
            {
                _view.SetWeapon(EquippedWeapon);
                return result;
            }

            if (overrideAnim)
            {
                _view.SetWeapon(weapon);
            }

            return result;
        }

        /// <summary>
        /// The All, Equipped and Removed filters go through the vehicle-aware module. Every other
        /// filter, such as AllSelf used by Details, reads the character's own module.
        /// </summary>
        public void FillWeapons(List<WeaponInstance> weapons, EWeaponInstanceFilter filter = EWeaponInstanceFilter.All)
        {
            switch (filter)
            {
                case EWeaponInstanceFilter.All:
                case EWeaponInstanceFilter.Equipped:
                case EWeaponInstanceFilter.Removed:
                    GetAttackModule(self: false).FillWeapons(weapons, filter);
                    break;
                default:
                    GetAttackModule(self: true).FillWeapons(weapons, filter);
                    break;
            }
        }

        /// <summary>
        /// Slot lookups, removals and additions below always use the character's own attack module.
        /// </summary>
        public WeaponInstance GetWeaponOnSlot(string slotId) => _attackModule.GetWeaponOnSlot(slotId);

        public WeaponInstance GetRemovedWeaponOnSlot(string slotId) => _attackModule.GetRemovedWeaponOnSlot(slotId);

        public void RemoveWeapon(WeaponInstance weapon, bool remove = true) => _attackModule.DeactivateWeapon(weapon, remove);

        public bool TryGetFirstEmptySlot(List<string> slotIds, out string emptySlot) =>
            _attackModule.TryGetFirstEmptySlot(slotIds, out emptySlot);

        public void SetWeaponOnSlot(WeaponSheet weapon, string slotId)
        {
            _attackModule.SetWeaponOnSlot(weapon, slotId, this);
            CallUpdateCallback();
        }

        public void ForceAddWeapon(WeaponInstance weapon) => _attackModule.BossAddWeapon(weapon);

        /// <summary>
        /// Vehicle and occupant are linked before any animation, so routed getters switch to the
        /// vehicle immediately. When isAlice is true, both animations are skipped. Otherwise the
        /// character's and the vehicle's entry animations run in parallel and both are awaited.
        /// </summary>
        public IEnumerator Enter(VehicleInstance vehicle, bool isAlice = false)
        {
            Vehicle = vehicle;
            vehicle.SetOccupant(this);

            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                if (!isAlice)
                {
                    CoroutineHelper.StartAndAddRoutine(_view.EnterVehicle(vehicle), routines);
                    CoroutineHelper.StartAndAddRoutine(vehicle.Enter(vehicle.CurrentDirection, isAlice), routines);
                    yield return CoroutineHelper.WaitForRoutines(routines);
                }
            }
            CallUpdateCallback();
        }

        /// <summary>
        /// Same linking as Enter without animation. The character's view is made transparent
        /// instead.
        /// </summary>
        public void EnterImmediate(VehicleInstance vehicle)
        {
            Vehicle = vehicle;
            vehicle.SetOccupant(this);
            vehicle.EnterImmeditate(vehicle.CurrentDirection);
            _view.SetTransparent();
            CallUpdateCallback();
        }

        /// <summary>
        /// When isAlice is true, the vehicle's exit step is skipped, but the occupant is still
        /// cleared. ExitImmediate is not a coroutine, so the animation-reset enumerator is handed
        /// to Foreach rather than yielded.
        /// </summary>
        public void ExitImmediate(VehicleInstance vehicle, bool isAlice = false)
        {
            vehicle.ClearOccupant();
            if (!isAlice)
            {
                vehicle.ExitImmediate(vehicle.CurrentDirection);
            }
            Vehicle = null;
            Show();
            _view.ResetAnimation(CurrentDirection).Foreach();
            CallUpdateCallback();
        }

        /// <summary>
        /// The vehicle is kept in a local because Vehicle is cleared at the end. SetNode runs while
        /// Vehicle is still set, so PreviousNode records the vehicle's node.
        /// </summary>
        public IEnumerator ExitVehicle(Node target)
        {
            var vehicle = Vehicle;
            SetNode(target);
            
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                // Two routines run in parallel: the vehicle's exit, and its BeforeExit step
                // followed by the character's exit animation. The occupant is cleared only after
                // both finish.
                CoroutineHelper.StartAndAddRoutine(vehicle.Exit(vehicle.CurrentDirection), routines);
                CoroutineHelper.StartAndAddRoutine(vehicle .BeforeExit(vehicle.CurrentDirection)
                                                           .Append(_view.ExitVehicle(this, vehicle, target)), 
                                                   routines);
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
            vehicle.ClearOccupant();
            Vehicle = null;
            CallUpdateCallback();
        }

        public virtual bool CanExitVehicle() => Vehicle != null;

        /// <summary>
        /// Unlinks only this side; the vehicle's occupant is left set.
        /// </summary>
        public void ClearVehicle() => Vehicle = null;

        public void SetSpecialAction(SpecialActionProxy specialAction, bool self = false)
        {
            GetAttackModule(self).SetSpecialAction(specialAction);
        }

        public void FillSpecialActions(Values.ListValue<SpecialActionProxy> specialActions, bool self = false)
        {
            GetAttackModule(self).FillSpecialActions(specialActions);
        }
        
        public void FillSpecialActions(List<SpecialActionProxy> specialActions, bool self = false)
        {
            GetAttackModule(self).FillSpecialActions(specialActions);
        }

        /// <summary>
        /// Always checks the own attack module, so a vehicle's special actions do not count here.
        /// </summary>
        public bool CanUseSpecialAction() => 
            GetAttackModule(true).CanUseSpecialAction() && !HasStatus(_mummyStatus);

        public bool CanUseSpecialAction(SpecialActionProxy proxy) => 
            !HasStatus(_mummyStatus) && GetAttackModule(true).CanUseSpecialAction(proxy);

        public void ForceAvailable(SpecialActionProxy specialAction) =>
            GetAttackModule(true).ForceAvailable(specialAction);

        public void OnUseAction(SpecialActionProxy specialAction) =>
            GetAttackModule(true).OnUseAction(specialAction);
        
        public bool CanInteract() => true;
        
        /// <summary>
        /// Counts only the own module's attacks and special actions this turn.
        /// </summary>
        public bool HasPerformedAction() =>
            _attackModule.AttacksPerformedThisTurn       > 0  ||
            _attackModule.SpecialActionsPerformedThisTurn > 0;

        public void ConsumeInteract() { }

        /// <summary>
        /// Every modifier change below happens inside a RecomputeHealthPointsScope on the health
        /// characteristic, and movement points are recomputed before the scope is disposed.
        /// </summary>
        public void AddModifiers(Modifiers modifiers, bool toggle = true)
        {
            using (RecomputeHealthPointsScope.Pool(this, _health))
            {
                if (toggle)
                {
                    MyModifiers.Add(modifiers);
                }
                else
                {
                    MyModifiers.Remove(modifiers);
                }
                RecomputeMPs();
            }
        }

        /// <summary>
        /// A runtime modifier goes straight into the underlying Modifiers collection rather than
        /// through CharacterModifiers.Add.
        /// </summary>
        public void AddModifiers(RuntimeModifier modifiers, bool toggle)
        {
            using (RecomputeHealthPointsScope.Pool(this, _health))
            {
                if (toggle)
                {
                    MyModifiers.Modifiers.Add(modifiers);
                }
                else
                {
                    MyModifiers.Modifiers.Remove(modifiers);
                }

                RecomputeMPs();
            }
        }

        /// <summary>
        /// Preview modifiers are tracked separately, which is why ContainsModifiersIgnorePreview
        /// exists alongside ContainsModifiers.
        /// </summary>
        public void AddModifiersPreview(Modifiers modifiers, bool toggle)
        {
            using (RecomputeHealthPointsScope.Pool(this, _health))
            {
                if (toggle)
                {
                    MyModifiers.AddPreview(modifiers);
                }
                else
                {
                    MyModifiers.RemovePreview(modifiers);
                }
                RecomputeMPs();
            }
        }

        /// <summary>
        /// Charged modifiers are consumed by ConsumeCharge calls in NewTurn, AfterAttack,
        /// AfterAttackReceived and ConsumeModifiers.
        /// </summary>
        public void AddModifiers(Modifiers modifiers, EChargeType chargeType, int chargeCount)
        {
            using (RecomputeHealthPointsScope.Pool(this, _health)) 
            {
                MyModifiers.Add(modifiers, chargeType, chargeCount);
                RecomputeMPs();
            }
        }
        
        public void RemoveModifiers(Modifiers modifiers, EChargeType chargeType)
        {
            using (RecomputeHealthPointsScope.Pool(this, _health))
            {
                MyModifiers.Remove(modifiers, chargeType);
                RecomputeMPs();
            }
        }

        public bool ContainsModifiers(Modifiers modifiers) => MyModifiers.Contains(modifiers);

        public bool ContainsModifiersIgnorePreview(Modifiers modifiers) => 
            MyModifiers.ContainsIgnorePreview(modifiers);

        public void FillLimitedModifiers(List<LimitedModifiers> limitedModifiers)
        {
            _modifiers.FillLimitedModifiers(limitedModifiers);
        }

        public void FillModifiers(List<CharacteristicModifier> modifiers)
        {
            _modifiers.FillModifiers(modifiers);
        }

        public void ConsumeModifiers(EChargeType chargeType) => MyModifiers.ConsumeCharge(chargeType);

        public bool HasStatus(Status status) => _statusesModule.HasStatus(status);

        /// <summary>
        /// Overloads without a user record this character as the source of the status.
        /// </summary>
        public void AddStatus(Status status, bool toggle = true) => AddStatus(this, status, toggle);

        /// <summary>
        /// Removal ignores the user and removes the status by identity alone.
        /// </summary>
        public void AddStatus(CharacterInstance user, Status status, bool toggle)
        {
            if (toggle)
            {
                _statusesModule.Add(user, status);
            }
            else
            {
                _statusesModule.Remove(status);
            }
            CallUpdateCallback();
        }

        public void AddStatus(Status status, int durationInTurns) => AddStatus(this, status, durationInTurns);

        public void AddStatus(CharacterInstance user, Status status, int durationInTurns)
        {
            _statusesModule.Add(user, status, durationInTurns);
            CallUpdateCallback();
        }

        public bool TryGetStatus(Status status, out int turnsLeft) =>
            _statusesModule.TryGetLimitedTimeStatus(status, out turnsLeft);

        public bool TryGetStatusStack(Status status, out int stack) =>
            _statusesModule.TryGetStatusCount(status, out stack);

        /// <summary>
        /// Replaces the remaining duration of a timed status instead of adding a new one.
        /// </summary>
        public void OverrideLimitedTimeStatus(Status status, int durationInTurns)
        {
            _statusesModule.OverrideLimitedTimeStatus(status, durationInTurns);
            CallUpdateCallback();
        }
        
        public void ClearStatuses()
        {
            Statuses.Clear();
            CallUpdateCallback();
        }

        /// <summary>
        /// The flag is cleared before the release, so a second call does nothing.
        /// </summary>
        private void ReleasePortrait()
        {
            if (_hasPortraitLoadOperation)
            {
                _portrait                 = null;
                _hasPortraitLoadOperation = false;
                Addressables.Release(_portaitLoadOperation);
            }
        }

        /// <summary>
        /// Movement points are refreshed only while movement actions remain. For example, with 1
        /// action and a movement value raised from 4 to 6, the pool becomes 6, while with 0 actions
        /// a modifier change grants no movement.
        /// </summary>
        private void RecomputeMPs()
        {
            if (Movement.ActionPoints > 0)
            {
                var moveValue = GetCharacterValue(_movement);
                Movement.SetMovementPoints(Movement.ActionPoints, moveValue);
            }
        }
        
        /// <summary>
        /// Reverses GetActionsData onto the own modules. Base points are set before bonuses are
        /// added so the bonuses are not wiped by the reset.
        /// </summary>
        private void RestoreActionPoints(CharacterInstanceData data)
        {
            _movementModule.SetMovementPoints(data.actions.movementActionPoints, data.actions.movementPoints);
            foreach (var bonusMovement in data.actions.bonusMovements)
            {
                _movementModule.AddBonusMovement(bonusMovement);
            }
            _attackModule.SetActions(data.actions.actionPoints);
            _attackModule.AddBonusPoints(data.actions.bonusActions);
        }

        /// <summary>
        /// Empty hooks that SetPath calls around movement, for subclasses to override.
        /// </summary>
        protected virtual void OnBeforeMovement(PathContext path)
        {
        }

        protected virtual IEnumerator OnAfterMovement(PathContext path)
        {
            return null;
        }

        /// <summary>
        /// Falls back to a placeholder text when no sheet is set.
        /// </summary>
        public string DisplayName => Sheet.IsNull() ? "NO SHEET" : Sheet.NameKey;

        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            if (toggle)
            {
                _onUpdatedCallback += callback;
            }
            else
            {
                _onUpdatedCallback -= callback;
            }
        }

        /// <summary>
        /// Routes through TryCallUpdateCallbackOrDelay instead of invoking listeners directly.
        /// </summary>
        public void CallUpdateCallback()
        {
            this.TryCallUpdateCallbackOrDelay();
        }

        /// <summary>
        /// Notifies listeners, then every special action of the vehicle-aware attack module, then
        /// the vehicle itself.
        /// </summary>
        void ILockableUpdateable.CallUpdateCallback()
        {
            _onUpdatedCallback?.Invoke();
            AttackModule.SpecialActions.ForEach(a => a.CallUpdate());
            Vehicle?.CallUpdateCallback();
        }

        /// <summary>
        /// Builds a debug summary from pooled collections that are returned when the using blocks
        /// end. ToString and the HP entry share the first line because Append adds no line break.
        /// </summary>
        public string Details()
        {
            using (PoolableStringBuilder.Pool(out var details))
            {
                details.Append(ToString());
                details.AppendLine($"* HP: {HP}/{GetCharacterValueIgnoreVehicle(_health)}");
                if (Vehicle.IsNotNull())
                {
                    details.AppendLine($"* Vehicle {Vehicle}");
                }

                // Each collection covers only the character's own data; AllSelf keeps the weapons
                // to the own attack module.
                using (MyAbilities.Pool(out var abilities))
                using (this.PoolWeapons(EWeaponInstanceFilter.AllSelf, out var weapons))
                using (this.PoolStatuses(out var statuses))
                using (MyModifiers.PoolModifiers(out var modifiers))
                using (MyModifiers.PoolLimitedModifiers(out var limited))
                {
                    if (!abilities.IsNullOrEmpty())
                    {
                        details.AppendLine($"* Abilities: {abilities.ConcatToString()}");
                    }
                    
                    if (!AddedAbilities.IsNullOrEmpty())
                    {
                        details.AppendLine($"* Added Abilities: {AddedAbilities.ConcatToString()}");
                    }
                    
                    if (!CancelledAbilities.IsNullOrEmpty())
                    {
                        details.AppendLine($"* Cancelled Abilities: {CancelledAbilities.ConcatToString()}");
                    }
                    
                    if (!statuses.IsNullOrEmpty())
                    {
                        details.AppendLine($"* Statuses: {statuses.ConcatToString()}");
                    }
                    
                    if (!weapons.IsNullOrEmpty())
                    {
                        details.AppendLine($"* Weapons: {weapons.ConcatToString()}");
                    }
                }

                return details.ToString();
            }
        }
    }
}
