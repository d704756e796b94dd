using System.Collections.Generic;
using System.Linq;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Values;

namespace TacticMap.Host
{
    /// <summary>
    /// What the player sees over the map and around it: the overlays of props, vehicles and prisoners, the exit
    /// squares' markers, the status lists, the floating damage numbers and callouts, the turn banners, the undo,
    /// interaction and exit-vehicle buttons, and the camera's zoom and pan inputs. Each pooled element is a prefab under
    /// the inactive Prefabs root, which the project's pooler instantiates under its list's root.
    /// </summary>
    public partial class MissionBuilder
    {
        private const string PlayerTurnText = "PLAYER TURN";
        private const string EnemyTurnText = "ENEMY TURN";

        /// <summary>The camera's zoom steps in pixels per unit, from zoomed out to zoomed in; the default is 68.</summary>
        public static readonly int[] CameraPpus = { 34, 51, 68, 85, 102 };

        /// <summary>The characters of the host's sprite font: one sprite each, named after it.</summary>
        private const string FontCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789+-!";

        /// <summary>
        /// The views of pooled items: each shows the item its list hands it, so the shared reference the default-asset
        /// filler would give it is taken away again once the filler has run.
        /// </summary>
        private readonly List<Component> _overlayItemViews = new List<Component>();

        private void BuildOverlays()
        {
            var ui = _mission.Ui;
            BuildFont();
            BuildPropOverlays(ui);
            BuildVehicleOverlays(ui);
            BuildPrisonerOverlays(ui);
            BuildExitMarkers(ui);
            BuildUnitStatuses(ui);
            BuildDamageNumbers(ui);
            BuildCallouts(ui);
            BuildTurnBanners(ui);
            BuildActionButtons(ui);
            BuildCameraInputs();
        }

        /// <summary>Empties the references of the pooled items' views, which the default-asset filler has filled.</summary>
        private void ClearOverlayItemReferences()
        {
            foreach (var view in _overlayItemViews)
            {
                view.Set("_reference", null);
            }
        }

        #region Elements

        private static RectTransform OverlayRect(string name, Transform parent) => (RectTransform)UiObject(name, parent).transform;

        private static IntTarget OverlayNumber(string name, Transform parent)
        {
            var text = UiText(name, parent);
            return text.gameObject.Add<IntTarget>().Set("_text", text);
        }

        private static SpriteTarget OverlaySprite(string name, Transform parent)
        {
            var image = OverlayRect(name, parent).gameObject.Add<Image>();
            image.enabled = false;
            return image.gameObject.Add<SpriteTarget>().Set("_image", image);
        }

        /// <summary>A pooled list's pooler: the item prefab, instantiated under the list's own object.</summary>
        private static void OverlayPooler(Component owner, string poolerField, Component prefab)
        {
            owner.Get(poolerField).Set("_prefab", prefab).Set("_root", owner.transform);
        }

        /// <summary>
        /// A pooled item of a list: its object (a rect the target transform view places over the map), the view that
        /// shows the item and the list's item component that hands it over.
        /// </summary>
        private RectTransform OverlayItem(string name, string uiType, string itemType, out Component item)
        {
            var rect = OverlayRect(name, _prefabs);
            var view = rect.gameObject.Add(uiType);
            _overlayItemViews.Add(view);
            item = rect.gameObject.Add(itemType).Set("_ui", view);
            return rect;
        }

        /// <summary>A list of the given controller type under the UI, showing the list asset, with its item prefab.</summary>
        private static void OverlayList(Transform ui, string name, string controllerType, string listField, ScriptableObject list, Component itemPrefab)
        {
            var controller = OverlayRect(name, ui).gameObject.Add(controllerType);
            if (listField != null)
            {
                controller.Set(listField, list);
            }

            OverlayPooler(controller, "_pooler", itemPrefab);
        }

        #endregion

        #region Overlays

        /// <summary>One overlay per prop of the map: its tile's sprite, whether the pointer is over it and whether the
        /// selected unit can use it.</summary>
        private void BuildPropOverlays(Transform ui)
        {
            var rect = OverlayItem("PropOverlay", "PropUI", "PropUIControllerItem", out var item);
            rect.gameObject.Add("PropTargetTransformView").Set("_target", rect);
            // The props' icons: the lever's is its tile's sprite.
            var icons = Scene.Asset<Rentetor.ValleLia.TacticMap.UI.TileSpriteTable>("Prop icons");
            var lever = _mission.RoomPrefab.GetComponentsInChildren<UnityEngine.Tilemaps.Tilemap>(true)[0].GetTile<Rentetor.ValleLia.LevelBuilding.MsTile>(new Vector3Int(LeverCell.x, LeverCell.y, 0));
            icons.Get<System.Collections.IDictionary>("_entries")[lever] = lever.sprite;
            rect.gameObject.Add("PropSpriteView").Set("_table", icons).Set("_target", OverlaySprite("Icon", rect));
            rect.gameObject.Add("IsHoveredPropView").Set("_target", Flag("Hovered", rect));
            rect.gameObject.Add("CanUseInteractibleView")
                .Set("_canUseInteractible", Slot("CanUseInteractible", "canInteract"))
                .Set("_canUseInteractibleTarget", Flag("CanUse", rect));
            OverlayList(ui, "PropOverlays", "PropUIController", "_availableProps", Slot<PropList>("propList"), item);
        }

        /// <summary>One overlay per vehicle: its name, armour bar and fuel, whether it is taken, whether the selected
        /// unit can enter it, and the statuses of its driver.</summary>
        private void BuildVehicleOverlays(Transform ui)
        {
            var rect = OverlayItem("VehicleOverlay", "VehicleInstanceUI", "VehicleInstanceUIControllerItem", out var item);
            rect.gameObject.Add("VehicleTargetTransformView").Set("_target", rect);
            rect.gameObject.Add("VehicleNameView").Set("_text", UiText("Name", rect));
            rect.gameObject.Add("ArmorbarView").Set("_ratioBar", Bar("Armor", rect));
            rect.gameObject.Add("FuelView").Set("_fuel", Slot<Characteristic>("fuel")).Set("_currentFuel", OverlayNumber("Fuel", rect));
            rect.gameObject.Add("VehicleIsOccupiedView").Set("_canEnterTarget", Flag("Occupied", rect));
            rect.gameObject.Add("CharacterCanEnterVehicleView")
                .Set("_canEnterVehicle", Slot("CanEnterVehicle", "canEnterVehicle"))
                .Set("_canEnterTarget", Flag("CanEnter", rect));
            rect.gameObject.Add("VehicleStatusView").Set("_controller", StatusList(rect));
            OverlayList(ui, "VehicleOverlays", "VehicleInstanceUIController", "_availableVehicles", Slot<VehicleInstanceList>("vehicleList"), item);
        }

        /// <summary>One overlay per prisoner: whether the pointer is over it and whether the selected unit can free it.</summary>
        private void BuildPrisonerOverlays(Transform ui)
        {
            var rect = OverlayItem("PrisonerOverlay", "PrisonerInstanceUI", "PrisonerInstanceUIControllerItem", out var item);
            rect.gameObject.Add("PrisonerTargetTransformView").Set("_target", rect);
            rect.gameObject.Add("IsHoveredPrisonerInstanceView").Set("_isHover", Flag("Hovered", rect));
            rect.gameObject.Add("CanBeRescuePrisonerInstanceView")
                .Set("_canRescue", Slot("CanRescuePrisoner", "canRescuePrisoner"))
                .Set("_canBeRescueTarget", Flag("CanRescue", rect));
            OverlayList(ui, "PrisonerOverlays", "PrisonerInstanceUIController", "_availablePrisoners", Slot<PrisonerInstanceList>("prisonerList"), item);
        }

        /// <summary>
        /// A marker over each group of exit squares, from the ranges the exit-zone computer gives at each turn's start
        /// and after a room's reveal (which joins the next room and its exits, and drops the exits left behind): an arrow
        /// (the "go" sheet, or the "exit" sheet on the mission's final exit) and whether the pointer is over it.
        /// </summary>
        private void BuildExitMarkers(Transform ui)
        {
            var ranges = Slot<NodeRangeList>("exitZoneRanges");
            var computer = One("ExitZoneRangeComputer").Set("_exitZoneRanges", ranges);
            AddPostProcessor(Slot<FlowPostProcess>("turnStart"), computer);
            AddPostProcessor(Slot<FlowPostProcess>("revealRoomFlow"), computer);

            var rect = OverlayItem("ExitMarker", "NodeRangeUI", "NodeRangeUIControllerItem", out var item);
            rect.gameObject.Add("NodeRangeTargetTransformView").Set("_target", rect);
            rect.gameObject.Add("IsHoveredNodeRangeView").Set("_target", Flag("Hovered", rect));
            var arrow = OverlayRect("Arrow", rect).gameObject;
            var anim = arrow.Add("AnimSprite").Set("_image", arrow.Add<Image>());
            rect.gameObject.Add("ExitZoneTypeUiAnim")
                .Set("_anim", anim)
                .Set("_exit", new List<Sprite> { NewSprite("exit 0"), NewSprite("exit 1") })
                .Set("_go", new List<Sprite> { NewSprite("go 0"), NewSprite("go 1") });
            OverlayList(ui, "ExitMarkers", "NodeRangeUIController", "_availableNodeRanges", ranges, item);
        }

        /// <summary>
        /// The post-processor added at the end of the post-process's list (a list other slots may share).
        /// </summary>
        private static void AddPostProcessor(ScriptableObject postProcess, ScriptableObject processor)
        {
            postProcess.Get<System.Collections.IList>("_postProcessors").Add(processor);
        }

        /// <summary>Puts the processors first in what follows every attack (the three lists the attacks read).</summary>
        private void BeforeAfterAttack(params ScriptableObject[] processors)
        {
            var afterAttack = new List<ScriptableObject>(processors);
            afterAttack.AddRange(Slot<AttackPostProcess>("afterAttack").Get<IEnumerable<ScriptableObject>>("_postProcessors"));
            foreach (var slot in new[] { "afterAttack", "postProcess", "attackPostProcess" })
            {
                Slot<AttackPostProcess>(slot).Set("_postProcessors", afterAttack);
            }
        }

        #endregion

        #region Statuses

        /// <summary>
        /// A status list: one item per status (its icon and name), separated by a pooled separator.
        /// </summary>
        private Component StatusList(Transform parent)
        {
            var rect = OverlayItem("Status", "StatusUI", "StatusControllerItem", out var item);
            var icon = rect.gameObject.Add<Image>();
            icon.enabled = false;
            rect.gameObject.Add("StatusSpriteView").Set("_sprite", rect.gameObject.Add<SpriteTarget>().Set("_image", icon));
            var name = UiText("Name", rect);
            rect.gameObject.Add("StatusTextView").Set("_target", name.gameObject.Add<Rentetor.Tools.Localization.LocalizeStringValueTarget>().Set("_text", name));

            var list = OverlayRect("Statuses", parent).gameObject.Add("StatusListController");
            OverlayPooler(list, "_pooler", item);
            OverlayPooler(list, "_separatorPooler", OverlayRect("StatusSeparator", _prefabs).gameObject.Add<Rentetor.Tools.PoolableTransform>());
            return list;
        }

        /// <summary>
        /// The selected unit's statuses: their list (icon and name) and their icons in a row.
        /// </summary>
        private void BuildUnitStatuses(Transform ui)
        {
            var panel = OverlayRect("UnitStatuses", ui).gameObject;
            panel.Add("CharacterInstanceUI").Set("_reference", SelectedCharacter);
            panel.Add("StatusesView").Set("_controller", StatusList(panel.transform));
            var icons = panel.Add("StatusesIconView");
            var row = OverlayRect("StatusIcons", panel.transform);
            var iconPrefab = OverlaySprite("StatusIcon", _prefabs);
            icons.Get("_pooler").Set("_prefab", iconPrefab).Set("_root", row);
        }

        #endregion

        #region Feedback

        private static CurveValueRef Curve(float duration, float from, float to) =>
            new CurveValueRef(new AnimationCurve(new Keyframe(0f, from), new Keyframe(duration, to)));

        /// <summary>
        /// The floating damage numbers: a number rises from the target while the hit plays (the flow waits for it),
        /// then flies off and shrinks for two seconds before its item goes back to the pool.
        /// </summary>
        private void BuildDamageNumbers(Transform ui)
        {
            var rect = OverlayRect("DamageNumber", _prefabs);
            var item = rect.gameObject.Add("DamageFeedbackControllerItem")
                .Set("_rect", rect)
                .Set("_tmp", rect.gameObject.Add<TextMeshProUGUI>())
                .Set("_spriteText", OverlaySpriteText("Digits", rect))
                .Set("_useSpriteText", false)
                .Set("_cumulVerticalCurve", Curve(0.5f, 0f, 0.3f))
                .Set("_cumulDistanceCurve", Curve(0.5f, 0f, 0.1f))
                .Set("_cumulScaleCurve", Curve(0.5f, 1f, 1f))
                .Set("_verticalCurve", Curve(2f, 0.3f, 1f))
                .Set("_distanceCurve", Curve(2f, 0.1f, 0.5f))
                .Set("_scaleCurve", Curve(2f, 1f, 0.5f));
            OverlayList(ui, "DamageNumbers", "DamageFeedbackController", null, null, item);
        }

        /// <summary>
        /// The callouts over units (an ability or a status taking effect): an icon and a text that fade out.
        /// </summary>
        private void BuildCallouts(Transform ui)
        {
            var rect = OverlayRect("Callout", _prefabs);
            var text = UiText("Text", rect);
            var icon = OverlaySprite("Icon", rect);
            var item = rect.gameObject.Add("CharacterFeedbackItem")
                .Set("_rect", rect)
                .Set("_iconTarget", icon)
                .Set("_stringTarget", text.gameObject.Add<StringTarget>().Set("_text", text))
                .Set("_colorTarget", rect.gameObject.Add<ColorTarget>().Set("_graphics", new List<Graphic> { text, icon.GetComponent<Image>() }))
                .Set("_tmp", text)
                .Set("_spriteText", OverlaySpriteText("Glyphs", rect))
                .Set("_gradient", Scene.Asset<TMP_ColorGradient>("Callout gradient"))
                .Set("_useSpriteText", false);
            OverlayList(ui, "Callouts", "CharacterFeedback", null, null, item);
        }

        #endregion

        #region Banners

        /// <summary>A text of the host's sprite font, its glyphs made from a glyph prefab.</summary>
        private SpriteText OverlaySpriteText(string name, Transform parent)
        {
            var glyph = OverlayRect("FontGlyph", _prefabs).gameObject.Add<Image>();
            return OverlayRect(name, parent).gameObject.Add<SpriteText>().Set("_glyphPrefab", glyph);
        }

        /// <summary>The sprite font every sprite text of the host uses: one sprite per character, named after it.</summary>
        private void BuildFont()
        {
            Slot<SpriteFont>("font")
                .Set("_characters", FontCharacters)
                .Set("_sprites", FontCharacters.Select(c => NewSprite(c.ToString())).ToList());
        }

        /// <summary>
        /// The turn banners, shown by the same banner as the mission's end: the player's turn when a player turn starts
        /// (the mission's start and each new turn), the enemy's turn when the player ends the turn.
        /// </summary>
        private void BuildTurnBanners(Transform ui)
        {
            var banner = ui.GetComponentsInChildren<SpriteText>(true).First(t => t.name == "Banner");
            void TurnBanner(string activatorName, string text)
            {
                var activator = FlowActivator(activatorName);
                var transition = (TransitionView)activator.gameObject.Add("SpriteTextTransition");
                transition.Set("_text", text).Set("_spriteText", banner);
                var transitions = activator.Get<List<TransitionView>>("_transitions");
                var newTurn = transitions.FindIndex(t => t.GetType().Name == "NewTurn");
                transitions.Insert(newTurn + 1, transition);
            }

            TurnBanner("StartMissionActivator", PlayerTurnText);
            TurnBanner("EndPartyTurnActivator", PlayerTurnText);
            TurnBanner("EndTurnActivator", EnemyTurnText);
        }

        private StateActivator FlowActivator(string name) =>
            _sceneRoot.GetComponentsInChildren<StateActivator>(true).Single(a => a.name == name);

        #endregion

        #region Buttons

        /// <summary>
        /// The buttons that lead out of the player's states: undo the latest move, interact with the prop next to the
        /// selected unit, leave its vehicle. Each is interactable only while its activator can lead on.
        /// </summary>
        private void BuildActionButtons(Transform ui)
        {
            var activators = FlowActivator("StartMissionActivator").transform.parent;
            var idle = _mission.States["Idle"];
            var movement = _mission.States["Movement"];
            var attack = _mission.States["Attack"];

            LButton Button(string name, out SpriteTarget icon)
            {
                var button = OverlayRect(name, ui);
                icon = OverlaySprite("Icon", button);
                return button.gameObject.Add<LButton>();
            }

            // The undo: the move is taken back as it leaves the state, then the units' ranges are computed again; the
            // flow rests in idle, as after any action (a unit selected then may be picked again or act).
            var undo = Activator(activators, "UndoActionActivator", idle, idle, movement, attack)
                .Set("_button", Button("UndoButton", out _));
            Transition(undo, "FlowPostProcessTransition").Set("_postProcess", Slot<FlowPostProcess>("afterAction"));

            Activator(activators, "InteractionActivator", _mission.States["Interact"], idle, movement)
                .Set("_button", Button("InteractButton", out var interactIcon))
                .Set("_icon", interactIcon);
            Activator(activators, "ExitVehicleActivator", _mission.States["ExitVehicle"], idle, movement)
                .Set("_button", Button("ExitVehicleButton", out var exitIcon))
                .Set("_icon", exitIcon);
        }

        #endregion

        #region Camera

        /// <summary>
        /// The camera's player inputs (the scroll wheel's zoom and the stick's move), enabled as the scene's action map
        /// is, and its zoom steps.
        /// </summary>
        private void BuildCameraInputs()
        {
            var camera = _mission.TilemapGraph.Camera;
            camera.Set("_scrollZoom", ActionRef("ScrollZoom")).Set("_cameraMove", ActionRef("CameraMove"));
            _mission.Actions["ScrollZoom"].Enable();
            _mission.Actions["CameraMove"].Enable();
            Slot("TacticMapCameraConfiguration", "configuration").Set("_validPpus", CameraPpus);

            // Each player turn starts with the camera on the squad's first unit.
            AddPostProcessor(Slot<FlowPostProcess>("turnStart"), One("CameraFocusFirstUnitFlowPostProcessor"));
        }

        #endregion
    }
}
