using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Localization;
using Rentetor.Tools.Tutorials;
using Rentetor.Tools.Tutorials.Flow;
using Rentetor.Tools.ValueTarget;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Narration;
using Rentetor.ValleLia.TacticMap.UI;
using Rentetor.ValleLia.Weapons;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Values;

namespace TacticMap.Host
{
    /// <summary>
    /// The guided mission (--guide): the same yard, with what guides and helps the player: tutorial tooltips on the
    /// node selector, the narrator's lines in speech bubbles over the units, a strategic asset (a medkit drop) picked
    /// from its own bar, and the admin window with its cheats. A crate gives cover next to it.
    /// </summary>
    public partial class MissionBuilder
    {
        /// <summary>The cell of the crate, a prop that gives cover to the cells next to it.</summary>
        public static readonly Vector2Int GuideCrateCell = new Vector2Int(3, 3);

        /// <summary>What the medkit drop heals, and how far from the map's first cell it reaches.</summary>
        public const int MedkitHeal = 5;
        public static readonly Vector2Int MedkitRange = new Vector2Int(0, 5);

        private bool WithGuide => Has("--guide");

        /// <summary>The slots left empty on purpose, emptied again once the default assets are filled.</summary>
        private readonly List<(Object owner, string field)> _emptySlots = new List<(Object, string)>();

        private void BuildGuide()
        {
            if (!WithGuide)
            {
                return;
            }

            var flowRoot = Child(_sceneRoot, "Flow");
            PlaceGuideCrate();
            BuildNarration();
            BuildTutorials();
            BuildStrategicAsset(flowRoot);
            BuildAdminInterface(flowRoot);
        }

        /// <summary>Empties again the slots the default assets filled but the scene leaves empty.</summary>
        private void LeaveGuideSlotsEmpty()
        {
            foreach (var (owner, field) in _emptySlots)
            {
                owner.Set(field, null);
            }
        }

        private static Transform Child(Transform parent, string name) =>
            parent.GetComponentsInChildren<Transform>(true).First(t => t.name == name);

        private static LocalizedStringHandler Line(string table, string key, string text)
        {
            LocalizationSettings.StringDatabase.AddTable(table).AddEntry(key, text);
            return new LocalizedStringHandler(table, key);
        }

        #region Crate

        /// <summary>
        /// The crate: an obstacle with a cover module, whose safe zone is the four cells next to it.
        /// </summary>
        /// <summary>The crate: it blocks the way and covers the four cells next to it.</summary>
        private void PlaceGuideCrate()
        {
            var ground = _mission.RoomPrefab.GetComponentsInChildren<UnityEngine.Tilemaps.Tilemap>(true)[0];
            ground.SetTile(Cell(GuideCrateCell), CoverTile("Crate", "cover", "obstacle"));
        }

        #endregion

        #region Narration

        private ScriptableObject _feedbackTable;

        /// <summary>
        /// The narrator's lines: the reaction to the secondary objective (the prisoner freed), the warning of a unit a
        /// status targets, and the Ranger's line when its surge bursts into its shot. Each unit has a speech bubble
        /// where they show: an item of the agents' list, pinned over the unit.
        /// </summary>
        private void BuildNarration()
        {
            _feedbackTable = Slot("CharacterNarrationFeedbackTable", "feedbackTable");
            var narration = Slot("CharacterNarrationFactory", "narrationFactory").Set("_feedbackTable", _feedbackTable);

            var prisonerFreed = Scene.Asset<MargaretExtraCoinReaction>("Prisoner freed reaction")
                .Set("_lines", new List<LocalizedStringHandler> { Line("Narration", "PrisonerFreed", "One more for the team. Well done!") });
            _mission.Evaluator.Set("_secondaryObjectiveCompletedMargaretReaction", prisonerFreed).Set("_narrationFactory", narration);

            var targeted = Scene.Asset<MargaretExtraCoinReaction>("Targeted reaction")
                .Set("_lines", new List<LocalizedStringHandler> { Line("Narration", "Targeted", "Careful, they have you marked!") });
            var warning = One("StatusTargetReactionFlowPostProcessor").Set("_warningReaction", targeted).Set("_narrationFactory", narration);
            var turnStart = Slot<FlowPostProcess>("turnStart");
            turnStart.Set("_postProcessors", turnStart.Get<IEnumerable>("_postProcessors").Cast<object>().Append(warning).ToList());

            // The units' own lines, filled by hand as the table's editor button would from the string table's keys: a
            // default line, and the Ranger's.
            var texts = Scene.Asset<CharacterInstanceTextTable>("Burst lines");
            var entryType = typeof(CharacterInstanceTextTable).GetNestedType("CharacterTextEntry", System.Reflection.BindingFlags.NonPublic);
            object Entry(params LocalizedStringHandler[] lines) =>
                System.Activator.CreateInstance(entryType, true).Set("texts", lines.ToList());
            texts.Set("_default", Entry(Line("Narration", "Burst", "Take that!")));
            texts.Get<IDictionary>("_textTable")[_ranger] = Entry(Line("Narration", "Burst_Ranger", "Surge's up, lights out!"));

            // The Ranger bursts: with enough surge, its shots hit harder, and it says so.
            var burst = Slot<Ability>("burst");
            PlayerParty.GetValue.Find(c => c.character == _ranger).abilities.Add(burst);
            var burstComputer = Scene.Asset("BurstModifierComputer", "Burst")
                .Set("_burst", burst)
                .Set("_damage", Slot<Characteristic>("damage"))
                .Set("_feedbackText", "BURST")
                .Set("_narrationFactory", narration)
                .Set("_texts", texts);
            var applyDamage = One("ApplyDamage");
            applyDamage.Set("_computers", applyDamage.Get<IEnumerable>("_computers").Cast<object>().Append(burstComputer).ToList());
            BuildSpeechBubbles();
        }

        /// <summary>
        /// The speech bubbles, built once: one per agent, where the narrator's lines show.
        /// </summary>
        private void BuildSpeechBubbles()
        {
            if (_mission.Ui.GetComponentsInChildren<Transform>(true).Any(t => t.name == "SpeechBubbles"))
            {
                return;
            }

            _feedbackTable = Slot("CharacterNarrationFeedbackTable", "feedbackTable");
            Slot("CharacterNarrationFactory", "narrationFactory").Set("_feedbackTable", _feedbackTable);

            // The bubbles: one per agent, with its unit's name, showing the line said over it for a while (the narrator's
            // marked as hers).
            var bubblePrefab = UiObject("SpeechBubble", _prefabs);
            var ui = bubblePrefab.Add<CharacterInstanceUI>();
            _emptySlots.Add((ui, "_reference"));
            bubblePrefab.Add<CharacterInstanceUIControllerItem>().Set("_ui", ui);
            var bubble = UiObject("Bubble", bubblePrefab.transform, false);
            BoolTarget Shows(GameObject shown)
            {
                return shown.Add<BoolTarget>().Set("_activeWhenTrue", new List<GameObject> { shown });
            }

            var speaker = UiObject("Unit", bubble.transform);
            speaker.Add("NameView").Set("_text", speaker.Add<Rentetor.Tools.RentetorText>());
            var margaret = UiText("Margaret", bubble.transform, "Margaret:").gameObject;
            margaret.SetActive(false);
            var morden = UiText("Morden", bubble.transform, "Morden:").gameObject;
            morden.SetActive(false);
            var line = UiText("Line", bubble.transform);
            bubblePrefab.Add("CharacterNarrationFeedback")
                .Set("_table", _feedbackTable)
                .Set("_synchroneDuration", new FloatValueRef(0.5f))
                .Set("_visibleDuration", new FloatValueRef(4f))
                .Set("_isVisible", Shows(bubble))
                .Set("_isMargaret", Shows(margaret))
                .Set("_isMorden", Shows(morden))
                .Set("_text", line.gameObject.Add<LocalizeStringValueTarget>().Set("_text", line));
            bubblePrefab.Add("CharacterTargetTransformView").Set("_target", bubble.transform);

            var bubbles = UiObject("SpeechBubbles", _mission.Ui);
            var controller = bubbles.Add("CharacterInstanceUIController").Set("_availableCharacters", Slot<CharacterInstanceList>("agentsList"));
            controller.Get("_pooler").Set("_prefab", bubblePrefab.GetComponent<CharacterInstanceUIControllerItem>()).Set("_root", bubbles.transform);
        }

        #endregion

        #region Tutorials

        /// <summary>
        /// The tutorial tooltips the node selector offers as the pointer moves, and the tooltip view that shows the one
        /// shown now: the lever, the crate's cover, the empty jeep, and undoing a move while the last unit that can still
        /// attack is selected. Each is offered while its conditions hold, queued behind those offered before, and closed
        /// once the player has done what it asks.
        /// </summary>
        private void BuildTutorials()
        {
            var factory = Slot<TutorialFactory>("factory");
            var view = UiObject("Tutorial", _mission.Ui);
            var tooltip = UiObject("Tooltip", view.transform, false);
            view.Add<TutorialTooltipView>().Set("_factory", factory).Set("_tooltip", tooltip).Set("_text", UiText("Text", tooltip.transform));

            ScriptableObject Condition(string type) => Scene.Asset(type, type);
            TutorialTooltip Tooltip(string key, string text, ScriptableObject[] conditions, params ScriptableObject[] validate)
            {
                Line("Tutorials", key, text);
                return Scene.Asset<TutorialTooltip>(key)
                    .Set("_text", new LocalizedString("Tutorials", key))
                    .Set("_conditions", conditions.ToList())
                    .Set("_validateConditions", validate.ToList());
            }

            var interactible = new List<PropModuleConfig> { Slot<PropModuleConfig>("interactible") };
            var lever = Tooltip("Lever", "Levers can be pulled: point at the lever, then click it with a unit next to it.",
                new[] { Condition("HasPropTutorialCondition").Set("_modules", interactible) },
                Condition("HoverPropTutorialCondition").Set("_module", interactible));
            var cover = Tooltip("Cover", "Crates give cover: a unit next to one takes less damage. Move a unit next to the crate.",
                new[] { Condition("HasPropTutorialCondition").Set("_modules", new List<PropModuleConfig> { Slot<PropModuleConfig>("cover") }) },
                Condition("AnyCharacterCoverTutorialCondition").Set("_party", PlayerParty));
            // The screen's rect, where the empty jeep is looked for, is the tooltip view's.
            var screen = Condition("TutorialRegisterRectCondition")
                .Set("_reference", Slot<RectProviderReference>("screenRect"))
                .Set("_provider", new RectTransformRectProvider().Set("_rect", (RectTransform)view.transform));
            var vehicle = Tooltip("Vehicle", "An empty jeep: walk a unit next to it and click the jeep to climb in.",
                new[] { screen, Condition("HasEmptyVehicleTutorialCondition") },
                Condition("AnyUnitInVehicleTutorialCondition").Set("_party", PlayerParty));
            var cancelMove = Tooltip("CancelMove", "This unit is the last that can still attack: a move that went wrong is taken back with Undo.",
                new[] { Condition("CancelMoveTutorialCondition").Set("_party", PlayerParty) },
                Condition("HasCancelMoveTutorialCondition"));

            // With miners on the map (--miners): the one farthest from the map's middle is shown, until the next action.
            var miners = Tooltip("Miners", "Miners cannot fight: keep them out of the mummies' reach.",
                new[] { Condition("HasMinersTutorialCondition").Set("_rectProvider", Slot<RectProviderReference>("minerRect")) });

            Slot<TutorialTooltipList>("tutorials").Set(new List<TutorialTooltip> { lever, cover, vehicle, cancelMove, miners });
            _nodeSelector.Set("_factory", factory)
                .Set("_tutorials", Slot<TutorialTooltipList>("tutorials"))
                .Set("_triggerTuto", One<TutorialTooltipTriggerFlowPostProcessor>().Set("_factory", factory))
                .Set("_validateTuto", One<TutorialTooltipValidateFlowPostProcessor>().Set("_factory", factory));
        }

        #endregion

        #region Strategic asset

        /// <summary>
        /// The strategic asset: a medkit drop, used without a unit on a player unit within its range of the map's first
        /// cell, which it heals (the strategic assets' post-process). It is picked from its own bar (or its input
        /// action), which leads from idle to its state; the narrator announces it when picked and when dropped.
        /// </summary>
        private void BuildStrategicAsset(Transform flowRoot)
        {
            var medical = Scene.Asset<Ability>("Medical Supplies");
            var medkit = Scene.Asset<SpecialActionProxy>("Medkit")
                .Set("_displayName", "Medkit")
                .Set("_type", ESpecialActionType.Players)
                .Set("_range", MedkitRange);
            One<AbilitySpecialActionsTable>().Get<IDictionary>("_entries")[medical] = medkit;
            var allStrategicAssets = Slot<SpecialActionProxyList>("allStrategicAssets");
            allStrategicAssets.Set(new List<SpecialActionProxy> { medkit });
            var selected = Slot<SpecialActionProxyReference>("selectedStrategicAsset");
            Slot<StrategicAssetMargaretReactionTable>("margaretReactions").Get<IDictionary>("_entries")[medkit] =
                Line("Narration", "Medkit", "Medkit incoming!");
            var postProcess = Slot<SpecialActionPostProcess>("strategicAssetPostProcess").Set("_postProcessors", new[]
            {
                One("HealTargetSaPostProcessor").Set("_ability", medical).Set("_heal", MedkitHeal),
            });

            // The user of a strategic asset: a unit of the scene that no party holds.
            var dummyObject = Scene.Object("StrategicAssetDummy", _sceneRoot);
            var dummy = AddDummy(dummyObject);
            dummy.Set("_controller", dummyObject.Add("CharacterInstanceController").Set("_trigger", dummyObject.Add<Rentetor.Tools.Controls.CustomEventTrigger>()));

            var state = State("StrategicAsset", "StrategicAssetController", flowRoot, false);
            state.Set("_selectedStrategicAsset", selected);
            var idle = _mission.States["Idle"];
            var check = _mission.States["Check"];
            var activators = Child(flowRoot, "Activators");

            var toAsset = Activator(activators, "StrategicAssetActivator", state, idle).Set("_selectedStrategicAsset", selected);
            Transition(toAsset, "PrepareStrategicAsset").Set("_selectedStrategicAsset", selected).Set("_dummy", dummy);
            var perform = Activator(activators, "ExitMission", check, state);
            perform.name = "PerformStrategicAsset";
            Transition(perform, "PerformStrategicAsset").Set("_selectedStrategicAsset", selected).Set("_postProcess", postProcess);
            Transition(perform, "FlowPostProcessTransition").Set("_postProcess", Slot<FlowPostProcess>("afterAction"));
            Activator(activators, "IdleActivator", idle, state).Set("_selectedStrategicAsset", selected);

            // The bar: one item per strategic asset, with its name; the first is also picked by its input action.
            var itemPrefab = UiObject("StrategicAssetItem", _prefabs);
            var name = UiObject("Name", itemPrefab.transform);
            name.Add("SpecialActionNameView").Set("_useSADisplayName", true).Set("_link", false).Set("_text", name.Add<Rentetor.Tools.RentetorText>());
            var itemView = itemPrefab.Add<SpecialActionUI>();
            _emptySlots.Add((itemView, "_reference"));
            var item = itemPrefab.Add<SpecialActionSelectorItem>()
                .Set("_button", itemPrefab.Add<LButton>())
                .Set("_view", itemView);
            _emptySlots.Add((item, "_selectedCharacter"));

            var actions = ScriptableObject.CreateInstance<ListValue<InputAction>>();
            actions.name = "Strategic asset actions";
            var pick = Action("StrategicAsset1").GetValue;
            pick.Enable();
            actions.Set(new List<InputAction> { pick });
            var bar = UiObject("StrategicAssets", _mission.Ui);
            var selector = bar.Add<SpecialActionSelector>()
                .Set("_availableSpecialActions", allStrategicAssets)
                .Set("_reference", selected)
                .Set("_inputActions", actions);
            _emptySlots.Add((selector, "_selectedCharacter"));
            selector.Get("_pooler").Set("_prefab", item).Set("_root", bar.transform);
        }

        #endregion

        #region Admin window

        /// <summary>
        /// The admin window (the engine's immediate-mode GUI): opened with its input action, it draws the debug-mode
        /// switch and the cheats, which also have their own input actions. Each unit has the debug button that kills
        /// it, drawn while the entities' debug UI is shown.
        /// </summary>
        private void BuildAdminInterface(Transform flowRoot)
        {
            var statuses = Slot<Rentetor.ValleLia.TacticMap.Statuses.StatusList>("allStatus");
            var shielded = Slot<Status>("shielded");
            shielded.name = "Shielded";
            statuses.Set(new List<Status> { shielded });
            Scene.Object("AdminInterface", _sceneRoot).Add<TacticMapAdminInterface>()
                .Set("_title", "Admin")
                .Set("_toggleAction", ActionRef("Admin"))
                .Set("_victoryActivator", FlowActivator("VictoryActivator"))
                .Set("_defeatActivator", FlowActivator("DefeatActivator"))
                .Set("_victoryAction", ActionRef("Victory"))
                .Set("_defeatAction", ActionRef("Defeat"))
                .Set("_adrenalineShotAction", ActionRef("AdrenalineShot"))
                .Set("_surgeShotAction", ActionRef("SurgeShot"))
                .Set("_actionPointsAction", ActionRef("ActionPoints"))
                .Set("_rewindsAction", ActionRef("Rewinds"))
                .Set("_removeActionPoints", ActionRef("RemoveActionPoints"))
                .Set("_allStrategicAssets", Slot<SpecialActionProxyList>("allStrategicAssets"))
                .Set("_abilityUsesCount", Slot<Rentetor.ValleLia.TacticMap.Characters.AbilityUsesCount>("abilityUsesCountTable"))
                .Set("_allStatus", statuses);

            var unit = Child(_prefabs, "CharacterInstance").gameObject;
            unit.Add<CharacterInstanceDebugUI>().Set("_instance", unit.GetComponent<CharacterInstance>()).Set("_view", unit.GetComponent<CharacterInstanceView>());
        }

        #endregion
    }
}
