/*
 * Runs a vehicle unit on the tactic map. It keeps armor as a fraction of a sheet-derived maximum,
 * an integer fuel stock spent by attacks and movement, and an optional occupant character. Init or
 * Restore must run first, because characteristic reads return 0 until a sheet is set. State
 * changes invoke the registered update callbacks, and attacks and moves also notify each weapon.
 * On death, the vehicle's and the occupant's animations play side by side, and then the occupant
 * is killed or left as a corpse on the vehicle's node.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.Vehicles;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class VehicleInstance : MonoBehaviour, ILockableUpdateable, IEntity
    {
        [SerializeField] private CharacterMovement _movementModule;
        [SerializeField] private CharacterAttack _attackModule;
        [SerializeField] private ApplyDamage _applyDamage;
        [SerializeField] private CharacterInstanceView _view;
        
        [SerializeField] private Modifiers _modifiers;
        [SerializeField] private Abilities.Abilities _abilities;
        [SerializeField] private Characteristic _movementPoints;
        [SerializeField] private Characteristic _movementAction;
        [SerializeField] private Characteristic _armor;
        [SerializeField] private Characteristic _damage;
        [SerializeField] private Characteristic _fuel;
        [SerializeField] private Characteristic _fuelAttack;
        [SerializeField] private Characteristic _fuelMovementConsumption;
        [SerializeField] private Characteristic _fuelMovementNodeConsumption;
        /// <summary>
        /// Animation suffix for the unoccupied look; on entry it is replaced by the occupant's
        /// sheet prefix.
        /// </summary>
        [SerializeField] private string _emptySuffix = "Empty";
        [SerializeField] private string _entreAnim;
        [SerializeField] private string _exitAnim;
        [SerializeField] private int _waitBeforeCharacterExitVehicle;
        
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private int _framesBeforeEnterSFX;
        [SerializeField] private AudioEvent _enter;
        [SerializeField] private AudioEvent _exit;

        private VehicleSheet _sheet;
        /// <summary>
        /// Armor is kept as a ratio so that a change to the maximum through modifiers rescales
        /// current armor: ratio 0.5 with maximum 20 gives 10, and gives 15 if the maximum becomes
        /// 30.
        /// </summary>
        private float _currentArmorRatio = 1f;
        private CharacterInstance _occupant;
        private System.Action _onUpdatedCallback;
        private bool _occupied;
        /// <summary>
        /// Set from the sheet in Init or from save data in Restore; afterwards it changes only in
        /// AfterAttack, AfterMovement and RestoreMovement.
        /// </summary>
        private int _currentFuel;

        private WeaponInstance EquippedWeapon => _attackModule.EquippedWeapon;
        public int MaxArmor => GetValue(_armor);
        public VehicleSheet Sheet => _sheet;
        public int CurrentArmor => Mathf.RoundToInt(MaxArmor * _currentArmorRatio);
        public float CurrentArmorRatio => _currentArmorRatio;
        public int CurrentFuel => _currentFuel;
        /// <summary>
        /// The result must stay strictly positive, so damage equal to current armor counts as
        /// lethal.
        /// </summary>
        public bool IsAliveAfterDamage(int damage) => CurrentArmor - damage > 0;
        public bool Alive => CurrentArmor > 0;
        public Node CurrentNode => _view.CurrentNode;
        public EDirection CurrentDirection => _view.CurrentDirection;
        public CharacterInstance Occupant => _occupant;
        public bool Occupied => _occupied;
        public bool AnimsOverrideBlocked { get; private set; }
        public CharacterMovement Movement => _movementModule;
        public int MovementPoints => Movement.MovementPoints;
        public CharacterAttack Attack => _attackModule;
        public int AttackPoints => Attack.AttackActionPoints;
        public CharacterInstanceView View => _attackModule.View;
        internal Abilities.Abilities Abilities => _abilities ??= new Abilities.Abilities();
        internal Modifiers Modifiers => _modifiers;

        #region Unity lifecycle
        private void OnGUI()
        {
            // The overlay is drawn only for living vehicles while the admin debug mode is on.
            if (!Alive || !TacticMapAdminInterface.IsDebugActive)
            {
                return;
            }

            string occupant = Occupied ? $"Adrenaline {_occupant?.Adrenaline}" : string.Empty;
            string debug = $"Armor {CurrentArmor} MP {_movementModule.MovementPoints} Fuel {_currentFuel}";
            if (EquippedWeapon != null)
            {
                debug += $"\nDmg {EquippedWeapon.GetValue(_damage, _modifiers)} {occupant}";
            }
            
            if (CurrentNode != null && CurrentNode.GetAltitude() > 0)
            {
                debug += $"\nAltitude {CurrentNode.GetAltitude()}";
            }

            if (EquippedWeapon != null && EquippedWeapon.Cooldown > 0)
            {
                debug += $"\nCooldown {EquippedWeapon.Cooldown}";
            }
            
            IMGUIUtility.GUIBox(_view.RendererPosition, new GUIContent(debug), CameraUtility.main);
        }
        #endregion

        #region Init/Restore
        public IEnumerator Init(VehicleSheet sheet)
        {
            // The sheet is stored first because GetValue, MaxArmor and InitVehicle's Sheet.Prefix
            // all read it.
            _sheet = sheet;
            yield return _view.SetSheet(sheet);
            // Abilities are filled before the attack module is initialised, since that module is
            // handed the same collection.
            Abilities.Add(sheet.Abilities.GetAbilities);
            _attackModule.Init(sheet, this, Abilities, _modifiers);
            _currentFuel = sheet.GetValue(_fuel, _modifiers);
            yield return InitVehicle(CurrentDirection);
        }

        public IEnumerator Restore(VehicleInstanceData data, TacticMapGraph graph)
        {
            _currentArmorRatio = data.armorRatio;
            _currentFuel = data.fuel;
            
            // A destroyed vehicle is deactivated and skips animation reset, node placement and
            // weapon restoration.
            if (!Alive)
            {
                gameObject.SetActive(false);
                yield break;
            }
            
            yield return _view.ResetAnimation(data.direction);
            Node node = graph.GetNodeByCoordinates(data.node);
            SetNode(node);
            _attackModule.RestoreVehicle(data.weapons);
        }
        #endregion

        #region New turn
        public void NewTurn()
        {
            // Action points come from the movement-action characteristic, and the attack module
            // gets one action per weapon.
            int actionPoints = GetValue(_movementAction);
            int movementPoints = GetValue(_movementPoints);
            _movementModule.SetMovementPoints(actionPoints, movementPoints);

            int actionsCount = _attackModule.WeaponsCount;
            _attackModule.SetActions(actionsCount);
            _attackModule.WeaponsNewTurn();
        }
        #endregion

        #region Characteristic
        public int GetValue(Characteristic characteristic)
        {
            // With no sheet, every characteristic, maximum armor included, reads as 0.
            if (_sheet == null)
            {
                return 0;
            }
            return _sheet.GetValue(characteristic, _modifiers);
        }
        #endregion
        
        #region Modifiers
        public void AddModifiers(Modifiers modifiers, bool toggle)
        {
            if (toggle)
            {
                Modifiers.Add(modifiers);
            }
            else
            {
                Modifiers.Remove(modifiers);
            }
        }
        #endregion
        
        #region Management
        public void SetNode(Node node) => _view.SetNode(node);
        public int GetFuelConsumption(PathContext path) => GetPathFuelConsumption(path);
        public bool HasAbility(Ability ability) => Abilities.Contains(ability);
        #endregion

        #region Actions
        #region Attack
        public IEnumerator BeforeAttack(AttackContext attack)
        {
            if (_occupant.IsNotNull())
            {
                yield return _occupant.OnOccupantAttacked(attack.Direction);
            }
        }

        public void AfterAttack(AttackContext attack)
        {
            // Spends the equipped weapon's attack-fuel value, the same amount that CanAttack with
            // a context requires beforehand.
            _currentFuel -= EquippedWeapon.GetValue(_fuelAttack, _modifiers);
            EquippedWeapon.LockUntilNewTurn();
            CallUpdateCallback();
            CallUpdateCallbackOnWeapons();
        }
        public bool CanAttack(AttackContext attack) => _attackModule.CanAttack() && EquippedWeapon.CanFire() && _currentFuel >= EquippedWeapon.GetValue(_fuelAttack, _modifiers);
        /// <summary>
        /// This context-free overload checks only the attack module and skips weapon readiness and
        /// fuel.
        /// </summary>
        public bool CanAttack() => _attackModule.CanAttack();
        #endregion

        #region Movement
        /// <summary>
        /// Checks fuel only against the fixed per-move cost; CanWalk checks the full cost of a
        /// given path.
        /// </summary>
        public bool CanMove() => _movementModule.CanMove() && _currentFuel >= GetValue(_fuelMovementConsumption);
        public bool CanWalk(PathContext path) => _movementModule.CanWalk(path) && _currentFuel >= GetPathFuelConsumption(path);
        public void BeforeMovement(PathContext path)
        {
            _view.Depth.SetIsMoving(true);
        }

        public void AfterMovement(PathContext path)
        {
            _view.Depth.SetIsMoving(false);
            _currentFuel -= GetPathFuelConsumption(path);
            
            CallUpdateCallback();
            CallUpdateCallbackOnWeapons();
        }
        
        /// <summary>
        /// Adds movement points and grants one more action point. Fuel is set to the given absolute
        /// value, not added to.
        /// </summary>
        public void RestoreMovement(int mpToRestaure, int fuelToRestore)
        {
            int movementPoints = Movement.MovementPoints + mpToRestaure;
            Movement.SetMovementPoints(Movement.ActionPoints + 1, movementPoints);
            _currentFuel = fuelToRestore;
            
            CallUpdateCallback();
            CallUpdateCallbackOnWeapons();
        }
        #endregion
        
        #region Damages/Heal
        public void TakeDamage(int damage)
        {
            // Negative damage heals, which is how Repair works. At maximum 20 and full ratio, 7
            // damage leaves 13 and ratio 0.65; 30 damage clamps to 0, and repair past the maximum
            // clamps to 20.
            int value = CurrentArmor - damage;
            value = Mathf.Clamp(value, 0, MaxArmor);
            _currentArmorRatio = (float)value / MaxArmor;
            CallUpdateCallback();
        }

        public void SetArmorRatio(float ratio)
        {
            // Stored as given, with no clamping to 0..1.
            _currentArmorRatio = ratio;
            CallUpdateCallback();
        }

        public void Repair(int repair)
        {
            TakeDamage(-repair);
            CallUpdateCallback();
        }

        public IEnumerator PlayHit(global::Rentetor.ValleLia.Pathfinding.EDirection direction, AttackContext attack)
        {
            CallUpdateCallback();

            if (_occupant.IsNotNull())
            {
                // The occupant's hit reaction runs on its own; only the vehicle's hit animation is
                // awaited.
                CoroutineHelper.StartCoroutine(_occupant.OnPlayHit(direction));
            }
            
            yield return _attackModule.PlayHit(direction, attack.AttackWeaponSuffix);
        }

        public IEnumerator PlayDeath(ECanRevive canRevive = ECanRevive.CannotRevive)
        {
            CallUpdateCallback();
            // Starts before the vehicle's death so both animations play together. OccupantDeath is
            // not an iterator, so its alive check runs now, while the occupant is still attached.
            WaitForRentetorCoroutine occupantKilled = CoroutineHelper.StartCoroutine(OccupantDeath());
            yield return _view.Die(EDirection.None);
            gameObject.SetActive(false);
            // The node is read before it is cleared, so a revivable occupant can be placed on it.
            Node node = CurrentNode;
            SetNode(null);
            yield return occupantKilled;
            yield return KillOccupant(canRevive, node);
        }
        
        private IEnumerator OccupantDeath()
        {
            if (_occupant.IsNull() || !_occupant.Alive)
            {
                return null;
            }
            return _occupant.OnOccupantKilled(CurrentDirection);
        }

        private IEnumerator KillOccupant(ECanRevive canRevive, Node node)
        {
            if (_occupant.IsNull() || !_occupant.Alive)
            {
                yield break;
            }

            // A local copy is kept because ClearOccupant below sets the field to null.
            CharacterInstance cachedOccupant = _occupant;
            // Deals ten times current HP: an occupant with 12 HP takes 120.
            cachedOccupant.TakeDamage(_occupant.HP * 10);
            // A non-revivable occupant dies and stays recorded as this vehicle's occupant.
            // Otherwise it is detached on both sides, set on the vehicle's last node and shown as
            // a corpse.
            if (canRevive == ECanRevive.CannotRevive)
            {
                yield return cachedOccupant.Die();
                yield break;
            }

            ClearOccupant();
            cachedOccupant.ClearVehicle();
            cachedOccupant.SetNode(node);

            CharacterInstanceView view = cachedOccupant.View;
            view.ShowCorpse(CurrentDirection);
            
            yield return view.LerpColor(Color.white, 1f);
        }
        #endregion

        #region Enter/Exit
        public void SetOccupant(CharacterInstance occupant)
        {
            _occupant = occupant;
            // _occupied tracks whether _occupant is set; SetOccupant and ClearOccupant update both
            // together.
            _occupied = true;
            CallUpdateCallback();
        }

        public void ClearOccupant()
        {
            _occupant = null;
            _occupied = false;
            CallUpdateCallback();
        }

        public IEnumerator Enter(EDirection direction, bool isAlice) => EnterVehicle(direction, isAlice);
        public IEnumerator BeforeExit(EDirection direction) => BeforeExitVehicle(direction);
        public IEnumerator Exit(EDirection direction) => ExitVehicle(direction);

        public void EnterImmeditate(EDirection direction) => EnterVehicleImmediate(direction);

        public void ExitImmediate(EDirection direction) => ExitVehicleImmediate(direction);

        #endregion
        
        #region Visual
        public void Hide()
        {
            _view.Hide();
        }

        public void Show()
        {
            _view.Show();
        }
        #endregion
        #endregion
        
        #region IUpdateable
        public void RegisterUpdateCallback(System.Action callback, bool toggle)
        {
            if (toggle)
            {
                // Standard delegate combining: a callback added twice runs twice, and each removal
                // drops one copy.
                _onUpdatedCallback += callback;
            }
            else
            {
                _onUpdatedCallback -= callback;
            }
        }

        public void CallUpdateCallbackOnWeapons()
        {
            // The pooled list goes back to its pool when the method returns.
            using var _ = PoolableList<WeaponInstance>.Pool(out List<WeaponInstance> weapons);
            
            Attack.FillWeapons(weapons, EWeaponInstanceFilter.All);
            foreach (WeaponInstance weapon in weapons)
            {
                weapon.CallUpdateCallback();
            }
        }

        public void CallUpdateCallback()
        {
            _onUpdatedCallback?.Invoke();
        }
        #endregion
        
        #region ILockableUpdateable
        public void BlockAnimsOverride(bool block)
        {
            AnimsOverrideBlocked = block;
        }
        #endregion
        
        #region ToString
        public override string ToString()
        {
            return $"{name} {CurrentNode}";
        }
        #endregion
        
        #region Vehicle impl
        protected virtual int GetPathFuelConsumption(PathContext path)
        {
            // Per-node consumption times path cost, plus the fixed per-move cost: 2 per node, cost
            // 5 and fixed 3 give 13.
            return GetValue(_fuelMovementNodeConsumption) * path.Cost + GetValue(_fuelMovementConsumption);
        }
        
        protected virtual IEnumerator InitVehicle(EDirection direction)
        {
            // Uses the view's current direction, not the argument, and applies the unoccupied
            // override.
            return View.OverrideAnimation(Sheet.Prefix, _emptySuffix, CurrentDirection, Sheet.Prefix);
        }

        protected virtual IEnumerator BeforeExitVehicle(EDirection direction)
        {
            return Tick.WaitForFrames(_waitBeforeCharacterExitVehicle);
        }

        protected IEnumerator EnterVehicle(EDirection direction, bool isAlice)
        {
            // When overrides are blocked, the sound, the enter animation and the override are all
            // skipped.
            if (AnimsOverrideBlocked)
            {
                yield break;
            }
            
            // The enter sound starts after the configured frame delay, in parallel with the enter
            // animation.
            Play(_enter, _framesBeforeEnterSFX);
            yield return View.PlayAnimRoutine(_entreAnim, direction);
            // The occupant must already be set through SetOccupant, because its sheet prefix
            // becomes the suffix.
            yield return View.OverrideAnimation(Sheet.Prefix, _occupant.Sheet.Prefix, CurrentDirection, Sheet.Prefix);
        }
        
        protected virtual void EnterVehicleImmediate(EDirection direction)
        {
            // Unlike EnterVehicle, this checks each reference it reads and returns silently if any
            // is missing; it also does not wait for the override.
            if (AnimsOverrideBlocked || View.IsNull() || Sheet.IsNull() || _occupant.IsNull() || _occupant.Sheet.IsNull())
            {
                return;
            }
            
            CoroutineHelper.StartCoroutine(View.OverrideAnimation(Sheet.Prefix, _occupant.Sheet.Prefix, CurrentDirection, Sheet.Prefix));
        }
        
        protected virtual void ExitVehicleImmediate(EDirection direction)
        {
            if (AnimsOverrideBlocked)
            {
                return;
            }
            
            CoroutineHelper.StartCoroutine(View.OverrideAnimation(Sheet.Prefix, _emptySuffix, CurrentDirection, Sheet.Prefix));
        }
        
        protected IEnumerator ExitVehicle(EDirection direction)
        {
            // Blocking skips only the sound and the exit animation; the unoccupied override is
            // still applied.
            if (!AnimsOverrideBlocked)
            {
                Play(_exit, 0);
                yield return View.PlayAnimRoutine(_exitAnim, direction);
            }
            
            yield return View.OverrideAnimation(Sheet.Prefix, _emptySuffix, CurrentDirection, Sheet.Prefix);
        }
        #endregion

        #region Details
        public string Details()
        {
            // The builder goes back to its pool when the method returns, after ToString has copied
            // its text.
            using var _ = PoolableStringBuilder.Pool(out StringBuilder details);
            
            details.Append(ToString());
            details.AppendLine($"Armor: {CurrentArmor}/{MaxArmor}");
            details.AppendLine($"Fuel: {CurrentFuel}");
            details.AppendLine($"Occupant: {Occupant}");

            return details.ToString();
        }
        #endregion
        
        #region IEntity
        /// <summary>
        /// The GameObject name is the identifier, so two vehicles with the same name share an id.
        /// </summary>
        public string UniqueId => name;
        Transform IEntity.transform => transform;
        #endregion
        
        #region Audio
        private void Play(AudioEvent audio, int delay)
        {
            // Waits the given number of frames, then plays the event on the vehicle's transform.
            CoroutineHelper.StartCoroutine(Tick.WaitForFrames(delay).Append(() => _audioPlayer.SafePlay(audio, transform)));
        }
        #endregion    
    }
}
