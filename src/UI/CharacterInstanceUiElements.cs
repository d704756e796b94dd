/*
 * Small Unity view components, each deriving from CharacterInstanceUiElement, that take one unit
 * in SetUp and push facts about it into serialized UI targets: bool flags, linked texts, nested
 * sub-views, pooled ability lists and a screen-anchored RectTransform. Most SetUp methods treat
 * the unit as possibly null and reset their targets to false, empty or null in that case, often
 * through Safe* extension helpers. Several components also read Current, or override
 * AdditionnalRegister to hook popup triggers, hover getters and AI reorder events when registering
 * and unhook them when unregistering. Some keep small state between calls, such as a cache of the
 * last adrenaline shown, a pending delayed coroutine, or lazily created delegates reused for
 * subscribing and unsubscribing.
 */
using System;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Abilities.Descriptions;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Characters.UI;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.TacticMap.Weapons.UI;
using Rentetor.ValleLia.Weapons;
using Rentetor.ValleLia.Weapons.UI;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.GUI.Popups;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;

namespace Rentetor.ValleLia.TacticMap.UI
{
    using System.Collections;
    using System.Collections.Generic;
    using Characters;
    using Helpers.Coroutines;
    using TacticMap;
    using TacticMap.Characters;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Serialization;
    using UnityEngine.UI;
    using Values;

    /// <summary>
    /// Shows a unit's adrenaline as linked text. When the same unit's adrenaline has risen since
    /// the previous SetUp, it plays a heart gain-then-idle animation and a frame animation, and
    /// writes the new text only after a delay.
    /// </summary>
    internal class AdrenalineView : CharacterInstanceUiElement
    {
        [SerializeField] private Characteristic _characteristic;
        [SerializeField] private RentetorText _text;
        [SerializeField] private SpriteListValue _heartIdle;
        [SerializeField] private SpriteListValue _heartGain;
        [SerializeField] private SpriteListValue _cadreGain;

        [SerializeField] private AnimSprite _heart;
        [SerializeField] private AnimSprite _cadre;
        [SerializeField] private IntValueRef _delayGlobal;
        [SerializeField] private IntValueRef _delayBeforeCadreAnim;
        [SerializeField] private IntValueRef _delayBeforeSetText;

        /// <summary>
        /// Holds the unit id and adrenaline last shown. It starts as the default struct (null id,
        /// adrenaline 0), and is replaced at the end of every SetUp that isn't an exact match.
        /// </summary>
        private SCache Cache { get; set; }

        private WaitForRentetorCoroutine Routine { get; set; }

        /// <summary>
        /// The delayed text write is started as its own coroutine rather than nested inside
        /// Routine, so it is tracked here so that SetUp can stop it directly.
        /// </summary>
        private WaitForRentetorCoroutine TextRoutine { get; set; }

        protected override void SetUp(CharacterInstance instance)
        {
            // Same unit with the same value leaves the text as it is and lets any running gain
            // animation finish.
            if (Cache.IsMatch(instance))
            {
                return;
            }

            // Pending gain coroutines are stopped before deciding again, so a delayed SetText
            // carrying an older value can't overwrite the text written below.
            Routine.SafeStopIfRunning();
            Routine = null;
            TextRoutine.SafeStopIfRunning();
            TextRoutine = null;

            // Example: the cache holds unit A at 2. If A now has 3, the gain animation plays and
            // the text changes after the delays. If A has 1, or the unit is B, the text is set at
            // once.
            if (Cache.IsGain(instance))
            {
                Routine = CoroutineHelper.StartCoroutine(PlayGain(instance.Adrenaline));
            }
            else
            {
                // For a null instance the link receives a null string.
                _text.SafeSetLink(instance?.Adrenaline.ToCulture(), _characteristic);
            }

            // The cache is updated only after the comparison, so IsGain and IsMatch always compare
            // against the previous SetUp.
            Cache = new SCache(instance);
        }

        /// <summary>
        /// Waits the global frame delay, then runs the heart, cadre and text coroutines side by
        /// side and yields until all of them finish. The pooled list is disposed when the using
        /// block exits.
        /// </summary>
        private IEnumerator PlayGain(int adrenaline)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                yield return Tick.WaitForFrames(_delayGlobal);

                if (_heart.IsNotNull())
                {
                    // The heart plays the gain sprites once, then loops the idle sprites.
                    CoroutineHelper.StartAndAddRoutine(_heart.PlayThenLoop(_heartGain.SafeGetValue(), _heartIdle.SafeGetValue()), routines);
                }
                CoroutineHelper.StartAndAddRoutine(Cadre(), routines);
                // The text routine is stored so a later SetUp can cancel it, and it is also added
                // to the list so PlayGain waits for it.
                TextRoutine = CoroutineHelper.StartCoroutine(SetText(adrenaline));
                routines.Add(TextRoutine);

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        private IEnumerator Cadre()
        {
            // With no cadre assigned, this routine ends at once and adds no wait to PlayGain.
            if (_cadre.IsNotNull())
            {
                yield return Tick.WaitForFrames(_delayBeforeCadreAnim);
                yield return _cadre.Play(_cadreGain.SafeGetValue());
            }
        }

        private IEnumerator SetText(int adrenaline)
        {
            yield return Tick.WaitForFrames(_delayBeforeSetText);

            // Writes the value captured when the gain started, not the unit's live value.
            _text.SafeSetLink(adrenaline.ToCulture(), _characteristic);
        }

        private struct SCache
        {
            public SCache(CharacterInstance unit)
            {
                this.unit = unit?.UniqueId;
                // A null unit is stored as a null id and adrenaline -1.
                this.adrenaline = unit?.Adrenaline ?? -1;
            }

            public bool IsGain(CharacterInstance unit)
            {
                if (unit.IsNull())
                {
                    return false;
                }

                // A gain needs the same id and a strictly higher value. Equal values count as a
                // match, and lower values fall through to a direct text update.
                return unit.UniqueId == this.unit && unit.Adrenaline > this.adrenaline;
            }

            public bool IsMatch(CharacterInstance unit)
            {
                if (unit.IsNull())
                {
                    return false;
                }

                return unit.UniqueId == this.unit && unit.Adrenaline == this.adrenaline;
            }

            public string unit;
            public int adrenaline;
        }
    }

    /// <summary>
    /// Lists a unit's own abilities in pooled tooltip items under a root that is visible only while
    /// the popup trigger reports hover.
    /// </summary>
    internal class CharacterAbilitiesListView : CharacterInstanceUiElement
    {
        [SerializeField] private PopupTrigger _trigger;
        [SerializeField] private AbilityItemViewPooler _pooler;

        private Action<bool> _onHover;
        /// <summary>
        /// The delegate is created once and reused for both the subscribe and the unsubscribe call.
        /// </summary>
        private Action<bool> OnHover => this._onHover ??= ShowList;


        private void Awake()
        {
            // The listener is tied to the object's lifetime through Awake and OnDestroy, not to
            // enable state. The list root starts hidden until the first hover.
            this.Register(toggle: true);

            this._pooler.Root.SafeSetGameobjectActive(false);
        }

        private void OnDestroy()
        {
            this.Register(toggle: false);
        }

        private void Register(bool toggle)
        {
            this._trigger.Listen(this.OnHover, toggle);
        }

        protected override void SetUp(CharacterInstance instance)
        {
            // Items are freed before the null check, so a null unit leaves an empty list.
            this._pooler.FreeAll();


            if (instance == null)
            {
                return;
            }

            using (var l_abilities = PoolableList<Ability>.Pool())
            {
                instance.FillAbilitiesSelf(l_abilities.List);

                foreach (Ability ability in l_abilities.List)
                {
                    this._pooler.Get().SetAbility(ability);
                }
            }

            // Adding or freeing items changes the root's size, so its layout is flagged for
            // rebuild.
            LayoutRebuilder.MarkLayoutForRebuild(this._pooler.Root as RectTransform);
        }

        private void ShowList(bool show)
        {
            this._pooler.Root.SafeSetGameobjectActive(show);
        }

        /// <summary>
        /// A concrete serializable subclass so the generic pooler can be shown as a serialized
        /// field.
        /// </summary>
        [Serializable]
        private class AbilityItemViewPooler : BehaviourPooler<AbilityTooltipItemView>
        {
            private AbilityItemViewPooler(int count) : base(count)
            {
            }
        }
    }

    /// <summary>
    /// Pooled row with two texts. Prepare does nothing, and ResetElement clears both texts when the
    /// row goes back to the pool.
    /// </summary>
    public class CharacterAbilityView : MonoBehaviour, IPoolable
    {
        public RentetorText displayName;
        public RentetorText type;

        public void Prepare() { }

        public void ResetElement()
        {
            this.displayName.ResetElement();
            this.type.ResetElement();
        }
    }


    /// <summary>
    /// Shows a unit's abilities together with its weapon's abilities, minus any ability listed in
    /// the hidden table.
    /// </summary>
    internal class CharacterAndWeaponAbilitiesListView : CharacterInstanceUiElement
    {
        [SerializeField] private AbilityTable _hiddenAbilities;

        [SerializeField] private AbilityListContextView _view;

        protected override void SetUp(CharacterInstance instance)
        {
            using (PoolableList<Ability>.Pool(out List<Ability> abilities))
            {
                // For a null unit, the view receives the still-empty pooled list, which clears it.
                if (instance == null)
                {
                    this._view.Safe().SetItems(abilities);
                    return;
                }

                instance.FillUnitAndWeaponAbilities(abilities);

                // Iterating backwards keeps RemoveAt from shifting entries not yet visited.
                // Example: for [a, h, b] with h hidden, i=2 keeps b, i=1 removes h, and i=0 keeps
                // a.
                for (int i = abilities.Count - 1; i >= 0; i--)
                {
                    Ability currentAbility = abilities[i];

                    if (this._hiddenAbilities.IsNotNull() && this._hiddenAbilities.Contains(currentAbility))
                    {
                        abilities.RemoveAt(i);
                    }
                }

                this._view.SetItems(abilities);
            }
        }
    }

    /// <summary>
    /// Exposes two flags: whether the unit owns the desynchronization ability, and whether it is
    /// currently desynchronized.
    /// </summary>
    internal class CharacterDesynchronizationView : CharacterInstanceUiElement
    {
        [SerializeField] private BoolTarget _hasDesynchronization;
        [SerializeField] private BoolTarget _isDesynchronized;
        [SerializeField] private Ability _desynchronization;

        protected override void SetUp(CharacterInstance instance)
        {
            // A null unit resets both flags to false.
            if (instance.IsNull())
            {
                this._hasDesynchronization.SafeSetValueIfChange(false);
                this._isDesynchronized.SafeSetValueIfChange(false);
                return;
            }

            bool hasDesynchronization = instance.HasAbility(this._desynchronization);

            this._hasDesynchronization.SafeSetValueIfChange(hasDesynchronization);
            // The desynchronized state is computed whether or not the unit owns the ability.
            this._isDesynchronized.SafeSetValueIfChange(SynchronizationHelper.IsDesynchronized(instance));
        }
    }

    internal class CharacterEquippedWeaponView : CharacterInstanceUiElement
    {
        [SerializeField] private BoolTarget _hasEquippedWeapon;
        [SerializeField] private WeaponInstanceUi _weaponUI;

        protected override void SetUp(CharacterInstance instance)
        {
            // The null-safe chain yields null for a missing unit or an empty weapon slot. That
            // sets the flag to false and clears the weapon UI.
            WeaponInstance instanceToSet = instance.Safe()?.EquippedWeapon.Safe();

            this._hasEquippedWeapon.SafeSetValue(instanceToSet.IsNotNull());

            this._weaponUI.Safe()?.SetInstance(instanceToSet);
        }
    }

    /// <summary>
    /// Exposes the unit's remaining move, bonus move, action and bonus action as flags, plus
    /// whether any action is available on the current tactic map.
    /// </summary>
    internal class CharacterInstanceActionView : CharacterInstanceUiElement
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private BoolTarget _hasMove;
        [SerializeField] private BoolTarget _hasMoveBonus;
        [SerializeField] private BoolTarget _hasAction;
        [SerializeField] private BoolTarget _hasActionBonus;
        [SerializeField] private BoolTarget _hasAvailableAction;

        protected override void SetUp(CharacterInstance instance)
        {
            // This is set before the null and alive check, so it is evaluated for null and dead
            // units too.
            this._hasAvailableAction.SafeSetValue(instance.HasAvailableActions(this._flow.TacticMap));

            // Null or dead units get all four flags set to false.
            if (instance.IsNull() || !instance.Alive)
            {
                this._hasMove.SafeSetValue(false);
                this._hasMoveBonus.SafeSetValue(false);
                this._hasAction.SafeSetValue(false);
                this._hasActionBonus.SafeSetValue(false);

                return;
            }

            this._hasMove.SafeSetValue(instance.HasMove());
            this._hasMoveBonus.SafeSetValue(instance.HasMoveBonus());
            this._hasAction.SafeSetValue(instance.HasAction());
            this._hasActionBonus.SafeSetValue(instance.HasActionBonus());
        }
    }

    internal class CharacterInstanceCanExitVehicleView : CharacterInstanceUiElement
    {
        [SerializeField] private BoolTarget _canExitVehicle;

        protected override void SetUp(CharacterInstance instance)
        {
            this._canExitVehicle.SafeSetValue(instance != null && instance.CanExitVehicle());
        }
    }


    /// <summary>
    /// Shows an enemy sheet only for units that carry one.
    /// </summary>
    internal class CharacterInstanceEnemyView : CharacterInstanceUiElement
    {
        [SerializeField] private BoolTarget _isEnemy;
        [SerializeField] private EnemySheetUI _enemyUI;

        protected override void SetUp(CharacterInstance instance)
        {
            EnemySheet enemySheet = instance?.EnemySheet;

            this._isEnemy.SafeSetValue(enemySheet != null);

            // Non-enemies pass null here, which clears the nested enemy UI.
            this._enemyUI.SetInstance(enemySheet);
        }
    }

    internal class CharacterInstanceHasSyncView : CharacterInstanceUiElement
    {
        [SerializeField] private BoolTarget _hasSync;
        [SerializeField] private CharacterInstanceList _syncAttackers;

        protected override void SetUp(CharacterInstance instance)
        {
            // True only when the unit is non-null, the shared sync-attacker list is assigned, and
            // the list contains the unit.
            this._hasSync.SafeSetValue(instance.IsNotNull() && this._syncAttackers.IsNotNull() && this._syncAttackers.Contains(instance));
        }
    }

    internal class CharacterInstanceIsAliveView : CharacterInstanceUiElement
    {
        [SerializeField] private BoolTarget _isAlive;

        protected override void SetUp(CharacterInstance instance)
        {
            this._isAlive.SafeSetValue(instance != null && instance.Alive);
        }
    }

    internal class CharacterInstanceIsInVehicleView : CharacterInstanceUiElement
    {
        [SerializeField] private BoolTarget _isInVehicle;

        protected override void SetUp(CharacterInstance instance)
        {
            this._isInVehicle.SafeSetValue(instance != null && instance.IsInVehicle());
        }
    }

    /// <summary>
    /// Forwards the unit to a nested UI only if it is an enemy or its sheet is in the allowed list.
    /// Any other unit is replaced with null.
    /// </summary>
    internal class CharacterInstanceIsSheetOrEnemyView : CharacterInstanceUiElement
    {
        [SerializeField] private List<CharacterSheet> _sheets;
        [SerializeField] private CharacterInstanceUI _ui;

        protected override void SetUp(CharacterInstance unit)
        {
            if (_ui.IsNull())
            {
                return;
            }

            CharacterInstance unitToSet = IsValid(unit) ? unit : null;

            _ui.SetInstance(unitToSet);
        }

        private bool IsValid(CharacterInstance unit)
        {
            // A null unit counts as valid, and it is forwarded as null anyway.
            if (unit.IsNull() || unit.IsEnemy())
            {
                return true;
            }

            return _sheets.Contains(unit.Sheet);
        }
    }

    /// <summary>
    /// Shows the unit's 1-based position among the living units of a party. It refreshes on SetUp,
    /// on each AI reorder event, and on registration.
    /// </summary>
    internal class CharacterInstanceOrderView : CharacterInstanceUiElement
    {
        [SerializeField] private AiOrderComputerFlowProcessor _aiOrderComputer;
        [SerializeField] private CharacterParty _party;
        [SerializeField] private TMP_Text _text;
        [SerializeField] private SpriteText _spriteText;

        private Action _onReOrderCallback;
        private Action OnReOrderCallback => this._onReOrderCallback
                                            ??= new Action(() =>
                                                {
                                                    this.OnReOrder();
                                                });

        protected override void SetUp(CharacterInstance instance)
        {
            this.UpdateOrder();
        }

        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);

            // Subscribes with this component as owner, so each reorder event refreshes the
            // displayed number.
            this._aiOrderComputer.Listen(this, this.OnReOrderCallback, toggle);

            if (toggle == false)
            {
                return;
            }

            // Refreshing only on registration shows the current order as soon as the element
            // becomes active.
            this.UpdateOrder();
        }

        private void OnReOrder()
        {
            this.UpdateOrder();
        }

        private void UpdateOrder()
        {
            if (this.TryGetOrder(this._party, this.Current, out var order) == false)
            {
                // A dead, null or absent unit clears both texts.
                this._text.SafeSetText(null);
                this._spriteText.SafeSetText(null);

                return;
            }

            // Order is 0-based, so 1 is added for display.
            this._text.SafeSetText((order + 1).ToCulture());
            this._spriteText.SafeSetText((order + 1).ToCulture());
        }

        /// <summary>
        /// Counts living units that come before the instance in AllInstances. Example: [A alive, B
        /// dead, C alive] for C gives A→1, B skipped, C found with order 1, shown as "2". The
        /// method returns false when the instance is null, dead or not in the list.
        /// </summary>
        private bool TryGetOrder(CharacterParty party, CharacterInstance instance, out int order)
        {
            if (instance == null || instance.Alive == false)
            {
                order = -1;

                return false;
            }

            List<CharacterInstance> instances = party.AllInstances;
            int count = instances.Count;

            order = 0;

            for (int i = 0; i < count; i++)
            {
                CharacterInstance current = instances[i];

                if (current.Alive == false)
                {
                    continue;
                }

                if (current == instance)
                {
                    return true;
                }

                ++order;
            }

            return false;
        }
    }

    /// <summary>
    /// Publishes this element's rect to a shared reference while it is hovered. After a
    /// configurable delay, it registers or unregisters the current unit in a shared popup-character
    /// reference as the popup trigger toggles.
    /// </summary>
    internal class CharacterInstancePopupActivationView : CharacterInstanceUiElement
    {
        [SerializeField] private PopupTrigger _trigger;
        [SerializeField] private BoolTargetGetter _isHovered;
        [SerializeField] private RectTransform _rect;
        [SerializeField] private RectTransformReference _popupRect;
        [SerializeField] private CharacterInstanceReference _popupCharacter;
        [SerializeField] private FloatValueRef _setReferenceDelay;

        private Action<bool> _onPopupTriggerCallback;
        private Action<bool> OnPopupTriggerCallback => this._onPopupTriggerCallback ?? (this._onPopupTriggerCallback = this.OnPopupTrigger);

        private Action<bool> _onHoverCallback;
        private Action<bool> OnHoverCallback => this._onHoverCallback ?? (this._onHoverCallback = this.OnHover);

        private WaitForRentetorCoroutine _routine;

        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);

            this._isHovered.Register(this, this.OnHoverCallback, toggle);
            this._trigger.Listen(this.OnPopupTriggerCallback, toggle);

            // On register, the current hover state is applied at once so a pointer already over
            // the element is picked up; on unregister the hovered rect is released.
            if (toggle == true)
            {
                this.OnHover(this._isHovered.SafeGetValue(false));
            }
            else
            {
                this.OnHover(false);
            }

            // The popup state is reset to false on both register and unregister. With a unit
            // present, this schedules a delayed unregister of that unit.
            this.OnPopupTrigger(false);
        }

        protected override void SetUp(CharacterInstance instance) { }

        private void OnHover(bool toggle)
        {
            // A hover-in with no unit is ignored, but a hover-out still runs, so the rect is
            // always released.
            if (toggle == true && this.Current == null)
            {
                return;
            }

            if (toggle == true)
            {
                this._popupRect.SafeSetObject(this._rect);
            }
            else
            {
                // Only this element's rect is removed, so a rect published by another element
                // stays in place.
                this._popupRect.Remove(this._rect);
            }
        }

        private void OnPopupTrigger(bool toggle)
        {
            if (this.Current == null)
            {
                return;
            }

            // Any pending delayed call is stopped first, so only the latest toggle takes effect.
            // Example: true then false within the delay results only in the false registration.
            this._routine.SafeStopIfRunning();
            this._routine = CoroutineHelper.StartCoroutine(this.WaitAndSet(toggle));
        }

        private IEnumerator WaitAndSet(bool toggle)
        {
            yield return new RentetorWaitForSeconds(this._setReferenceDelay.SafeGetOrDefault());

            // Current is read after the wait, so the unit registered is the one current at that
            // moment.
            this._popupCharacter.RegisterObject(this.Current, toggle);
        }
    }

    internal class CharacterInstanceSheetView : CharacterInstanceUiElement
    {
        [SerializeField] private CharacterSheetUI _characterUI;

        protected override void SetUp(CharacterInstance instance)
        {
            CharacterSheet sheet = instance?.Sheet;

            this._characterUI.SetInstance(sheet);
        }
    }

    /// <summary>
    /// Shows the vehicle a unit is in, and clears the vehicle UI otherwise.
    /// </summary>
    internal class CharacterInstanceVehicleView : CharacterInstanceUiElement
    {
        [SerializeField] private VehicleInstanceUI _vehicleUI;
        [SerializeField] private BoolTarget _isInVehicle;

        protected override void SetUp(CharacterInstance instance)
        {
            var isInVehicle = instance != null && instance.IsInVehicle();

            this._isInVehicle.SafeSetValue(isInVehicle);

            if (isInVehicle == false)
            {
                this._vehicleUI.SetInstance(null);
                return;
            }

            this._vehicleUI.SetInstance(instance.Vehicle);
        }
    }

    internal class CharacterInstanceWeaponAoEView : CharacterInstanceUiElement
    {
        [SerializeField] private AoEPatronView _view;

        protected override void SetUp(CharacterInstance characterInstance)
        {
            // A missing unit, weapon or pattern passes null to the view.
            AoEPatron aoe = characterInstance.Safe()?.EquippedWeapon.Safe()?.Aoe;

            this._view.Setup(aoe);
        }
    }

    /// <summary>
    /// Keeps a RectTransform anchored over a unit's on-screen position, following either the unit
    /// or its previewed path target, every LateUpdate.
    /// </summary>
    internal class CharacterTargetTransformView : CharacterInstanceUiElement
    {
        [SerializeField] private PathContextReference _previewPathReference;
        [SerializeField] private RectTransform _target;
        [SerializeField] private ViewOffsetTable _additionalOffset;
        [SerializeField] private Vector3 _offset = Vector3.zero;

        private void LateUpdate()
        {
            // LateUpdate runs after all Update calls, so positions changed during the frame are
            // reflected before rendering.
            if (this.Current == null || this.Current.View == null)
            {
                return;
            }

            this.UpdatePosition(this.Current);
        }

        protected override void SetUp(CharacterInstance instance)
        {
            // The component disables itself when there is no unit or view, which stops LateUpdate
            // until a later SetUp enables it.
            this.enabled = instance != null && instance.View != null;

            if (this.enabled == false)
            {
                return;
            }

            this.UpdatePosition(instance);
        }

        private void UpdatePosition(CharacterInstance instance)
        {
            Vector3 position;

            // When a previewed path has a target for this unit, the anchor follows that target's
            // elevated position instead of the unit's current one.
            if (this._previewPathReference.SafeTryGetPathTarget(instance, out var target))
            {
                position = this._additionalOffset.GetWorldPosition(instance, target.ElevatedPosition);
            }
            else
            {
                position = this._additionalOffset.GetWorldPosition(instance);
            }

            // Viewport coordinates run from 0 to 1 across the screen, so they map directly onto
            // anchors, with _offset added in world space. Example: a point at screen center gives
            // (0.5, 0.5, depth), and both anchors go to the middle.
            Vector3 screenPosition = CameraUtility.main.WorldToViewportPoint(position + this._offset);
            this._target.anchorMin = screenPosition;
            this._target.anchorMax = screenPosition;
            // Zeroing the anchored position places the pivot exactly on the anchor point.
            this._target.anchoredPosition3D = Vector3.zero;
        }

        /// <summary>
        /// Copies the target's current anchored position into _offset, which UpdatePosition then
        /// adds as a world-space offset.
        /// </summary>
        private void GetCurrentOffset()
        {
            this._offset = this._target.anchoredPosition3D;
        }

        private void SetCurrentOffset()
        {
            this._target.anchoredPosition3D = this._offset;
        }
    }


    /// <summary>
    /// Shows the unit's current combo count and whether it is above zero, but only for units that
    /// own the combo ability.
    /// </summary>
    internal class ComboView : CharacterInstanceUiElement
    {
        [SerializeField] private Ability _combo;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private UnitsTrackedData _trackedData;
        [SerializeField] private Characteristic _characteristic;
        [SerializeField] private RentetorText _text;
        [SerializeField] private BoolTarget _hasCombo;

        protected override void SetUp(CharacterInstance instance)
        {
            // A null unit, a missing tactic map, or a unit without the ability falls back to a
            // false flag and the text "0".
            if (instance.IsNull() || this._flow.TacticMap == null || instance.HasAbility(this._combo) == false)
            {
                this._hasCombo.SafeSetValue(false);
                this._text.SafeSetLink(0.ToCulture(), this._characteristic);

                return;
            }

            int combo = this._trackedData.CurrentCombo(instance);

            // The flag is true only for a strictly positive combo, while the text shows the value
            // as returned, including 0.
            this._hasCombo.SafeSetValue(combo > 0);
            this._text.SafeSetLink(combo.ToCulture(), this._characteristic);
        }
    }
}
