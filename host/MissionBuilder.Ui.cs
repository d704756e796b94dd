using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.GUI.Popups;
using Rentetor.Tools.Localization;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.Weapons;
using Rentetor.ValleLia.Weapons.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TacticMap.Host
{
    /// <summary>
    /// The interface's panels under the canvas: the selected unit's panel, the units' world-space items (HP bars and
    /// the aimed attack's damage preview), the squad bar, the weapon and special-action bar, the tooltips a hovered
    /// unit opens and the objectives panel. Per-item elements are prefabs under the inactive Prefabs root, made by the
    /// project's poolers.
    /// </summary>
    public partial class MissionBuilder
    {
        /// <summary>
        /// Slots of views bound by their owner (a list item, a nested view) rather than by a shared asset: the default
        /// asset filler would give them one, so they are emptied again once it has run.
        /// </summary>
        private readonly List<(Component component, string field)> _unboundSlots = new List<(Component, string)>();

        /// <summary>The panels, under the UI root the flow made.</summary>
        private void BuildPanels()
        {
            var ui = _mission.Ui;
            BuildSelectedUnitPanel(ui);
            BuildUnitItems(ui);
            BuildSquadBar(ui);
            BuildActionBar(ui);
            BuildUnitTooltip(ui);
            BuildObjectivesPanel(ui);
        }

        /// <summary>Empties the slots of the views their owner binds, after the default asset filler.</summary>
        private void ClearUnboundSlots()
        {
            foreach (var (component, field) in _unboundSlots)
            {
                component.Set(field, null);
            }
        }

        #region Panels

        /// <summary>
        /// The selected unit's panel: its name, HP and bar, movement points, what it can still do and its weapon.
        /// </summary>
        private void BuildSelectedUnitPanel(Transform ui)
        {
            var panel = UiObject("SelectedUnit", ui);
            panel.Add("CharacterInstanceUI").Set("_reference", SelectedCharacter);
            var unit = LiveUnit(panel);
            UnitSummary(unit);

            var movement = Text("Movement", unit);
            unit.gameObject.Add("MovementPointTextView").Set("_text", movement).Set("_format", "MP {MP}");

            var actions = UiObject("Actions", unit);
            actions.Add("CharacterInstanceActionView")
                .Set("_flow", Flow)
                .Set("_hasMove", Flag("HasMove", actions.transform))
                .Set("_hasAction", Flag("HasAction", actions.transform))
                .Set("_hasAvailableAction", Flag("HasAvailableAction", actions.transform));

            EquippedWeapon(unit);
        }

        /// <summary>
        /// One world-space item per unit on the map (agentsList), pinned over its unit: its name, its HP bar, the damage
        /// the aimed attack would deal it, whether it is hovered or targeted; hovering it opens the unit's tooltip and
        /// its weapon's description.
        /// </summary>
        private void BuildUnitItems(Transform ui)
        {
            var prefab = UiObject("UnitItem", _prefabs);
            var view = prefab.Add("CharacterInstanceUI");
            Unbound(view, "_reference");
            prefab.Add("CharacterInstanceUIControllerItem").Set("_ui", view);
            prefab.Add("CharacterTargetTransformView")
                .Set("_target", prefab.transform)
                .Set("_previewPathReference", Slot("PathContextReference", "pathReference"));
            prefab.Add("NameView").Set("_text", Text("Name", prefab.transform));
            var healthBar = Bar("HealthBar", prefab.transform);
            prefab.Add("HealthbarView").Set("_ratioBar", healthBar).Set("_health", Slot<Characteristic>("health"));

            // The aimed attack's preview: the part of the bar it takes, the damage and the HP left.
            var preview = UiObject("DamagePreview", prefab.transform);
            var damage = UiObject("Damage", preview.transform);
            var amount = Text("Amount", preview.transform);
            var left = Text("HealthLeft", preview.transform);
            // Shown only while an attack is aimed at the unit.
            damage.SetActive(false);
            amount.gameObject.SetActive(false);
            left.gameObject.SetActive(false);
            var willDie = Flag("WillDie", preview.transform);
            willDie.gameObject.SetActive(false);
            var hasDamage = preview.Add<BoolTarget>().Set("_activeWhenTrue", new List<GameObject> { damage, amount.gameObject, left.gameObject, willDie.gameObject });
            var previewView = preview.Add("DamagePreviewView")
                .Set("_hasDamage", hasDamage)
                .Set("_ratioDamageBar", damage.transform)
                .Set("_damage", amount.gameObject.Add<IntTarget>().Set("_text", amount))
                .Set("_finalHealth", left.gameObject.Add<IntTarget>().Set("_text", left))
                .Set("_willDie", willDie);
            preview.Add("HealthbarDamageView").Set("_view", previewView).Set("_health", Slot<Characteristic>("health"));

            // A dead unit shows no bar.
            prefab.Add("CharacterInstanceIsAliveView").Set("_isAlive", Flag("Alive", prefab.transform)
                .Set("_activeWhenTrue", new List<GameObject> { healthBar.parent.gameObject, preview }));

            var hovered = UiObject("Hovered", prefab.transform).Add<BoolTargetGetter>();
            hovered.gameObject.Add("IsHoveredCharacterInstanceView").Set("_target", hovered).Set("_hoveredNode", Slot<NodeReference>("hoveredNode"));
            var targeted = Flag("Targeted", prefab.transform);
            targeted.gameObject.Add("IsTargetedCharacterInstanceView").Set("_target", targeted);

            // Hovered long enough, the unit opens its tooltip and its weapon's description.
            var trigger = prefab.Add<PopupTrigger>().Set("_isHovered", hovered);
            prefab.Add("CharacterInstancePopupActivationView")
                .Set("_trigger", trigger)
                .Set("_isHovered", hovered)
                .Set("_rect", prefab.transform)
                .Set("_popupRect", Slot<RectTransformReference>("popupRect"))
                .Set("_popupCharacter", Slot<CharacterInstanceReference>("popupCharacter"));
            BuildWeaponDescription(prefab.transform, trigger);

            var controller = UiObject("UnitItems", ui).Add("CharacterInstanceUIController")
                .Set("_availableCharacters", Slot<CharacterInstanceList>("agentsList"));
            controller.Get("_pooler").Set("_prefab", prefab.GetComponent(Scene.FindType("CharacterInstanceUIControllerItem"))).Set("_root", controller.transform);
        }

        /// <summary>
        /// The description of the unit's equipped weapon, opened by the unit's popup trigger: a link to the unit's weapon,
        /// resolved into its description, shown in the item's description popup with its weapon context view.
        /// </summary>
        private void BuildWeaponDescription(Transform item, PopupTrigger trigger)
        {
            var popupObject = UiObject("WeaponDescription", item);
            popupObject.SetActive(false);
            var popup = popupObject.Add<DescriptionPopup>()
                .Set("_content", popupObject.transform)
                .Set("_text", Text("Text", popupObject.transform))
                .Set("_overrides", new List<ScriptableObject> { WeaponContextOverride() });

            var resolver = Slot("WeaponInstanceLinkResolver", "weaponLinks").Set("_parties", new[] { PlayerParty, EnemyParty });
            var weapon = UiObject("Weapon", item);
            var link = weapon.Add<LinkTrigger>()
                .Set("_trigger", trigger)
                .Set("_popup", popup)
                .Set("_resolvers", new List<LinkResolverModule> { (LinkResolverModule)resolver });
            var weaponUi = weapon.Add("WeaponInstanceUi");
            Unbound(weaponUi, "_reference");
            // The link is the unit's own weapon, not the selected unit's.
            Unbound(weapon.Add("WeaponPopupTrigger").Set("_trigger", link), "_selectedCharacter");
            weapon.Add("CharacterEquippedWeaponView").Set("_weaponUI", weaponUi);
        }

        /// <summary>
        /// The description popup's section for a weapon: the weapon's view and its holder's name, one pooled item per
        /// popup shown.
        /// </summary>
        private ScriptableObject WeaponContextOverride()
        {
            var prefab = UiObject("WeaponContext", _prefabs);
            var view = prefab.Add("WeaponInstanceContextUi");
            Unbound(view, "_reference");
            prefab.Add("WeaponInstanceContextControllerUIItem").Set("_ui", view);

            var holder = UiObject("Holder", prefab.transform);
            var holderView = holder.Add("CharacterInstanceUI");
            Unbound(holderView, "_reference");
            holder.Add("NameView").Set("_text", Text("Name", holder.transform));
            prefab.Add("WeaponInstanceContextUnitView").Set("_view", holderView);
            prefab.Add("WeaponInstanceContextWeaponInstanceView").Set("_view", WeaponView(prefab.transform));

            var overridePopup = Slot("WeaponInstanceContextOverridePopup", "weaponContextPopup");
            overridePopup.Get("_pooler").Set("_prefab", prefab.GetComponent(Scene.FindType("WeaponInstanceContextControllerUIItem")));
            return overridePopup;
        }

        /// <summary>
        /// The squad bar: one item per unit of the squad (the player's units, the assists split off), showing its name,
        /// HP and turn order; a click on an item selects its unit.
        /// </summary>
        private void BuildSquadBar(Transform ui)
        {
            var prefab = UiObject("SquadItem", _prefabs);
            var button = prefab.Add<LButton>();
            var view = prefab.Add("CharacterInstanceUI");
            Unbound(view, "_reference");
            prefab.Add("CharacterInstanceSelectorItem")
                .Set("_button", button)
                .Set("_selected", Flag("Selected", prefab.transform))
                .Set("_flow", Flow)
                .Set("_view", view)
                .Set("_selectableCharacters", Slot<CharacterInstanceList>("selectableCharacters"));
            UnitSummary(prefab.transform);
            prefab.Add("CharacterInstanceOrderView").Set("_party", PlayerParty).Set("_text", Text("Order", prefab.transform));

            var bar = UiObject("Squad", ui);
            bar.Add("PartyAssistSplitterView")
                .Set("_party", PlayerParty)
                .Set("_source", Slot<CharacterInstanceList>("playerCharacters"))
                .Set("_main", Slot<CharacterInstanceList>("squad"))
                .Set("_assist", Slot<CharacterInstanceList>("assists"));
            var selector = bar.Add("CharacterInstanceSelector")
                .Set("_selectedCharacter", SelectedCharacter)
                .Set("_availableCharacters", Slot<CharacterInstanceList>("squad"));
            selector.Get("_pooler").Set("_prefab", prefab.GetComponent(Scene.FindType("CharacterInstanceSelectorItem"))).Set("_root", bar.transform);
        }

        /// <summary>
        /// The weapon and special-action bar of the selected unit: its weapons by slot, the vehicle's weapons while it
        /// drives, its special actions; a pick equips the weapon or chooses the special action.
        /// </summary>
        private void BuildActionBar(Transform ui)
        {
            var bar = UiObject("ActionBar", ui);
            bar.Add("CharacterInstanceUI").Set("_reference", SelectedCharacter);

            var weaponItem = UiObject("WeaponItem", _prefabs);
            weaponItem.Add("WeaponInstanceSelectorItem")
                .Set("_button", weaponItem.Add<LButton>())
                .Set("_selected", Flag("Selected", weaponItem.transform))
                .Set("_ui", WeaponView(weaponItem.transform));

            var actionItem = UiObject("SpecialActionItem", _prefabs);
            var actionView = actionItem.Add("SpecialActionUI");
            Unbound(actionView, "_reference");
            actionItem.Add("SpecialActionSelectorItem")
                .Set("_button", actionItem.Add<LButton>())
                .Set("_selected", Flag("Selected", actionItem.transform))
                .Set("_selectedCharacter", SelectedCharacter)
                .Set("_view", actionView);
            actionItem.Add("SpecialActionNameView").Set("_text", Text("Name", actionItem.transform)).Set("_useSADisplayName", true);

            Component Selector(string name, string typeName, Component item, ScriptableObject items, ScriptableObject selected)
            {
                var selectorObject = UiObject(name, bar.transform);
                var selector = selectorObject.Add(typeName)
                    .Set("_selectedCharacter", SelectedCharacter)
                    .Set("_reference", selected)
                    .Set("_availableSpecialActions", items);
                selector.Get("_pooler").Set("_prefab", item).Set("_root", selectorObject.transform);
                return selector;
            }

            var weaponItemSelector = weaponItem.GetComponent<WeaponInstanceSelectorItem>();
            var selectedWeapon = Slot<WeaponInstanceReference>("selectedWeapon");
            var weapons = Selector("Weapons", "CharacterWeaponSelector", weaponItemSelector, Slot<WeaponInstanceList>("characterWeapons"), selectedWeapon);
            // The unit's weapons are laid out by slot; an empty slot shows an empty item.
            var layout = weapons.gameObject.Add<WeaponSlotLayout>();
            var roots = new List<WeaponSlotLayout.WeaponSlotRoot>();
            foreach (var slot in new[] { "primary", "secondary" })
            {
                var root = new WeaponSlotLayout.WeaponSlotRoot().Set("_key", slot).Set("_value", UiObject(slot, weapons.transform).transform);
                roots.Add(root);
            }

            layout.Set("_roots", roots);
            weapons.Set("_slotLayout", layout);
            var vehicleWeapons = Selector("VehicleWeapons", "WeaponInstanceSelector", weaponItemSelector, Slot<WeaponInstanceList>("vehicleWeapons"), selectedWeapon);
            var actions = Selector("SpecialActions", "SpecialActionSelector", actionItem.GetComponent(Scene.FindType("SpecialActionSelectorItem")),
                Slot<SpecialActionProxyList>("specialActions"), Slot<SpecialActionProxyReference>("selectedAction"));

            bar.Add("WeaponsSpecialActionsSelectorsController")
                .Set("_isInAttackMode", Slot<Values.BoolValue>("isInAttackMode"))
                .Set("_characterWeaponSelector", weapons)
                .Set("_characterWeapons", Slot<WeaponInstanceList>("characterWeapons"))
                .Set("_vehicleWeaponSelector", vehicleWeapons)
                .Set("_vehicleWeapons", Slot<WeaponInstanceList>("vehicleWeapons"))
                .Set("_specialActionSelector", actions)
                .Set("_specialActions", Slot<SpecialActionProxyList>("specialActions"));
        }

        /// <summary>
        /// The tooltip of the unit hovered on the map (popupCharacter): its name, HP, weapon and, for an enemy, its
        /// sheet's initiative and description.
        /// </summary>
        private void BuildUnitTooltip(Transform ui)
        {
            var panel = UiObject("UnitTooltip", ui);
            panel.Add("CharacterInstanceUI").Set("_reference", Slot<CharacterInstanceReference>("popupCharacter"));
            var shown = LiveUnit(panel).gameObject;
            UnitSummary(shown.transform);
            EquippedWeapon(shown.transform);

            UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.AddTable("Enemies")
                .AddEntry(_gruntEnemy.name, "A garrison rifleman: shoots the nearest of your units.");
            var enemies = Slot("EnemiesLocalizedTextTable", "enemyTexts")
                .Set("_table", (UnityEngine.Localization.Tables.TableReference)"Enemies")
                .Set("_assets", new List<Rentetor.ValleLia.LevelBuilding.EnemySheet> { _gruntEnemy });
            var enemy = UiObject("Enemy", shown.transform);
            var sheet = enemy.Add("EnemySheetUI");
            Unbound(sheet, "_reference");
            var initiative = Text("Initiative", enemy.transform);
            enemy.Add("InitiativeTextView").Set("_text", initiative).Set("_format", "Initiative {Init}");
            var description = Text("Description", enemy.transform);
            enemy.Add("EnemyTextView").Set("_table", enemies).Set("_text", description.gameObject.Add<LocalizeStringValueTarget>().Set("_text", description));
            enemy.SetActive(false);
            shown.Add("CharacterInstanceEnemyView")
                .Set("_enemyUI", sheet)
                .Set("_isEnemy", Flag("IsEnemy", shown.transform).Set("_activeWhenTrue", new List<GameObject> { enemy }));
        }

        /// <summary>The objectives panel: the main and secondary objectives' texts, with their details, and states.</summary>
        private void BuildObjectivesPanel(Transform ui)
        {
            var panel = UiObject("Objectives", ui);
            panel.Add("ObjectivesContextUi").Set("_reference", Slot<Rentetor.ValleLia.TacticMap.Objectives.ObjectivesContextReference>("objectives"));
            var formatter = Slot<Rentetor.ValleLia.Missions.UI.MissionObjectiveFormatter>("objectiveFormatter");

            foreach (var kind in new[] { "Main", "Secondary" })
            {
                var objective = UiObject(kind, panel.transform);
                objective.Add(kind + "ObjectiveTextUiElement").Set("_text", Text("Text", objective.transform)).Set("_objectiveFormatter", formatter);
                // The text again with its computer's details, as the progress line shows it.
                objective.Add(kind + "ObjectiveUiElement").Set("_text", Text("Progress", objective.transform)).Set("_objectiveFormatter", formatter);
                objective.Add(kind + "ObjectiveStateUiElement")
                    .Set("_hasObjective", Flag("HasObjective", objective.transform))
                    .Set("_isOnGoing", Flag("OnGoing", objective.transform))
                    .Set("_isCompleted", Flag("Completed", objective.transform))
                    .Set("_isFailed", Flag("Failed", objective.transform));
            }
        }

        #endregion

        #region Parts

        /// <summary>The part of a unit's panel shown while it shows a live unit.</summary>
        private static Transform LiveUnit(GameObject panel)
        {
            var unit = UiObject("Unit", panel.transform);
            unit.SetActive(false);
            panel.Add("CharacterInstanceIsAliveView").Set("_isAlive", panel.Add<BoolTarget>().Set("_activeWhenTrue", new List<GameObject> { unit }));
            return unit.transform;
        }

        /// <summary>The unit's equipped weapon, shown when it has one.</summary>
        private void EquippedWeapon(Transform parent)
        {
            var weapon = UiObject("Weapon", parent);
            var view = WeaponView(weapon.transform);
            view.gameObject.SetActive(false);
            weapon.Add("CharacterEquippedWeaponView")
                .Set("_weaponUI", view)
                .Set("_hasEquippedWeapon", weapon.Add<BoolTarget>().Set("_activeWhenTrue", new List<GameObject> { view.gameObject }));
        }

        /// <summary>A unit's name, HP and HP bar, shown by the unit view above them.</summary>
        private void UnitSummary(Transform parent)
        {
            parent.gameObject.Add("NameView").Set("_text", Text("Name", parent));
            parent.gameObject.Add("HealthTextView").Set("_text", Text("Health", parent)).Set("_format", "HP {HP}/{HPMax}").Set("_health", Slot<Characteristic>("health"));
            parent.gameObject.Add("HealthbarView").Set("_ratioBar", Bar("HealthBar", parent)).Set("_health", Slot<Characteristic>("health"));
        }

        /// <summary>A weapon's view, bound by its owner: its system's icon, damage and ammunition.</summary>
        private Component WeaponView(Transform parent)
        {
            var weapon = UiObject("WeaponView", parent);
            var view = weapon.Add("WeaponInstanceUi");
            Unbound(view, "_reference");

            var icons = Slot<WeaponSystemSpriteTable>("weaponIcons");
            icons.Get<System.Collections.IDictionary>("_entries")[Slot<WeaponSystem>("rifles")] = NewSprite("rifles icon");
            var icon = UiObject("Icon", weapon.transform).Add<Image>();
            weapon.Add("WeaponInstanceImageView").Set("_iconsTable", icons).Set("_targetSprite", icon.gameObject.Add<SpriteTarget>().Set("_image", icon));

            weapon.Add("WeaponInstanceCharacteristicValueView")
                .Set("_characteristic", Slot<Characteristic>("damage"))
                .Set("_text", Text("Damage", weapon.transform))
                .Set("_format", "Damage {Value}")
                .Set("_linkWholeText", false);
            weapon.Add("WeaponInstanceAmmoView")
                .Set("_text", Text("Ammo", weapon.transform))
                .Set("_ammoPerAttack", Slot<Characteristic>("ammoPerAttack"))
                .Set("_maxAmmo", Slot<Characteristic>("maxAmo"));
            return view;
        }

        /// <summary>A UI object: a game object with a rectangle, under its parent.</summary>
        private static GameObject UiObject(string name, Transform parent, bool active = true)
        {
            var gameObject = new GameObject(name, typeof(RectTransform));
            gameObject.transform.SetParent(parent, false);
            gameObject.SetActive(active);
            return gameObject;
        }

        private static TMP_Text UiText(string name, Transform parent, string text = null)
        {
            var label = UiObject(name, parent).Add<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        private static RentetorText Text(string name, Transform parent) => UiObject(name, parent).Add<RentetorText>();

        private static BoolTarget Flag(string name, Transform parent) => UiObject(name, parent).Add<BoolTarget>();

        /// <summary>A bar: its frame, and the fill inside it whose right edge the views move.</summary>
        private static RectTransform Bar(string name, Transform parent)
        {
            var fill = (RectTransform)UiObject("Fill", UiObject(name, parent).transform).transform;
            fill.anchorMin = Vector2.zero;
            fill.anchorMax = Vector2.one;
            return fill;
        }

        private void Unbound(Component component, string field) => _unboundSlots.Add((component, field));

        #endregion
    }
}
