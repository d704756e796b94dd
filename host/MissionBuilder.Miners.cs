using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI.Popups;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Narration;
using Rentetor.ValleLia.Weapons;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Ability = Rentetor.ValleLia.Abilities.Ability;

namespace TacticMap.Host
{
    /// <summary>
    /// The miners mission (--miners): miners stand in the yard, a mummy replaces one of its Grunts, and the main objective
    /// is to keep enough miners alive for a number of turns. The mummy's bandages mummify what they hit (a miner becomes
    /// a mummy), and a miner in a living mummy's area is warned of at each player turn's start.
    /// </summary>
    public partial class MissionBuilder
    {
        /// <summary>The cells of the miners' spawn points, and the hit points each miner gets.</summary>
        public static readonly Vector2Int[] MinerCells = { new Vector2Int(4, 6), new Vector2Int(2, 4) };
        public const int MinerHealth = 5;

        /// <summary>The miners to keep alive, and the turns to keep them.</summary>
        public const int MinersToProtect = 2;
        public const int MinersTurns = 2;

        /// <summary>The mummy stands on the second enemy spawn point; its health.</summary>
        public static readonly Vector2Int MummyCell = EnemySpawnCells[1];
        public const int MummyHealth = 6;

        private bool WithMiners => Has("--miners");

        /// <summary>
        /// The miners' factory (its prefab, their hit points and the shared list), in every mission; with --miners the
        /// yard's miners and mummy, the mummy's rules, the warning, the objective and the miners' items.
        /// </summary>
        private void BuildMiners()
        {
            var miner = Scene.Object("Miner", _prefabs);
            miner.Add<MinerInstance>().Set("_view", AddCharacterView(miner));
            Addressables.Register("Miner prefab", miner);
            One("MinerFactory")
                .Set("_minersHP", MinerHealth)
                .Set("_minerPrefabRef", new AssetReferenceGameObject("Miner prefab"))
                .Set("_minerList", Slot<MinerInstanceList>("minerList"));
            _mission.Miners = Slot<MinerInstanceList>("minerList");
            if (!WithMiners)
            {
                return;
            }

            foreach (var cell in MinerCells)
            {
                Spawn<MinerSpawn>(_mission.RoomPrefab, $"MinerSpawn {cell.x},{cell.y}", cell);
            }

            RegisterAnimations("miner", "idle", "idleNormal", "hit", "death", "normalToAfraid", "lookaroundAfraid", "idleAfraid");
            var mummy = BuildMummy();
            foreach (var spawn in _mission.RoomPrefab.GetComponentsInChildren<EnemySpawnPoint>(true))
            {
                if (spawn.transform.position == CellCenter(MummyCell.x, MummyCell.y))
                {
                    spawn.enemySheet = mummy;
                }
            }

            BuildMinersRules(mummy);
            var objective = Objective("Protect the miners", "protectMinersMinimum",
                (Slot<Characteristic>("minersToProtect"), MinersToProtect), (Slot<Characteristic>("turnsCount"), MinersTurns));
            Slot<MissionSheetReference>("mission").Object.Set("_objectives", new List<MissionObjective> { objective });
            BuildSpeechBubbles();
            BuildMinerItems(_mission.Ui);
        }

        /// <summary>
        /// The mummy: a slow enemy whose bandages mummify what they hit; its animations, and the miner's and the squad's
        /// once mummified.
        /// </summary>
        private EnemySheet BuildMummy()
        {
            var bandages = Weapon("Bandages", 2, 1, 1)
                .Set("_abilities", new List<Ability> { Slot<Ability>("mummify") });
            var sheet = Scene.Asset<CharacterSheet>("Mummy").Set("_prefix", "Mummy");
            SetValues(sheet, (Slot<Characteristic>("health"), MummyHealth), (Slot<Characteristic>("movement"), 2),
                (Slot<Characteristic>("movementAction"), 1), (Slot<Characteristic>("attackAction"), 1), (Slot<Characteristic>("maxVerticalClimb"), 2));
            var mummy = Scene.Asset<EnemySheet>("Mummy");
            var level = new EnemySheet.Level().Set("_sheet", sheet).Set("_weapons", new List<WeaponSheet> { bandages });
            mummy.Set("_levels", new List<EnemySheet.Level> { level });
            One<EnemySheetsTable>().Get<List<EnemySheet>>("_sheets").Add(mummy);
            var animations = new[] { "idle", "move", "jump", "hit", "death", "attack", "fire", "Victory", "revive" };
            RegisterAnimations("Mummy", animations);
            RegisterAnimations("minerMummy", animations);
            RegisterAnimations("RangerMummy", animations);
            RegisterAnimations("GunnerMummy", animations);
            return mummy;
        }

        /// <summary>
        /// What the mummy adds to the attacks (a hit mummifies, with its effects over and under the unit: a miner becomes
        /// a mummy; miners scared by a mummified unit's attack) and to the player turn's start (a miner in a living mummy's
        /// area: the narrator's line once, the camera on it and its mummies, a callout over them).
        /// </summary>
        private void BuildMinersRules(EnemySheet mummy)
        {
            var narration = Slot("CharacterNarrationFactory", "narrationFactory");
            var status = Slot<Status>("mummy");
            var mummified = new MummyAttackPostProcessor.StatusByAbility
            {
                Ability = Slot<Ability>("mummify"),
                Status = status,
                FeedbackText = "MUMMIFIED",
                ExcludeTargetWith = new List<Ability>(),
                ExcludedSheets = new List<CharacterSheet>(),
            };
            var reaction = Scene.Asset<MargaretExtraCoinReaction>("Mummified reaction")
                .Set("_lines", new List<Rentetor.Tools.Localization.LocalizedStringHandler> { Line("Narration", "Mummified", "That miner is one of them now!") });
            var mummyAttack = One<MummyAttackPostProcessor>()
                .Set("_mummySheet", mummy)
                .Set("_abilities", new List<MummyAttackPostProcessor.StatusByAbility> { mummified })
                .Set("_narration", narration)
                .Set("_reaction", reaction)
                .Set("_fx", new Rentetor.ValleLia.Fx.FxHandle().Set("_anim", "mummify"))
                .Set("_fxUL", new Rentetor.ValleLia.Fx.FxHandle().Set("_anim", "mummifyUL"));
            AddEffects("mummify fx", "mummify", "mummifyUL");
            var scare = One("ScareMinersAttackPostProcessor").Set("_mummy", status);
            BeforeAfterAttack(mummyAttack, scare);

            var danger = Scene.Asset<MargaretExtraCoinReaction>("Miner in danger reaction")
                .Set("_lines", new List<Rentetor.Tools.Localization.LocalizedStringHandler> { Line("Narration", "MinerInDanger", "Watch out, a miner is within that mummy's reach!") });
            var warning = One("MinerInDangerFlowPostProcessor")
                .Set("_mummies", new List<EnemySheet> { mummy })
                .Set("_narration", narration)
                .Set("_reaction", danger)
                .Set("_feedback", Line("Feedback", "MinerInDanger", "IN DANGER"))
                .Set("_mummyIcon", NewSprite("mummy icon"));
            AddPostProcessor(Slot<FlowPostProcess>("turnStart"), warning);
        }

        /// <summary>
        /// The protect-the-miners computer, which the evaluator holds in every mission: it fails once fewer miners than
        /// its objective asks are alive, and completes once its turns are over.
        /// </summary>
        private void AddMinersComputers(List<ScriptableObject> computers)
        {
            computers.Add(Scene.Asset("ProtectMinersObjectiveComputer", "ProtectMinersObjectiveComputer")
                .Set("_protectMinersMinimum", Slot<MissionObjectiveType>("protectMinersMinimum"))
                .Set("_minersToProtect", Slot<Characteristic>("minersToProtect"))
                .Set("_turnsCount", Slot<Characteristic>("turnsCount"))
                .Set("_localizedDescription", Line(Texts, "ProtectMiners", "Keep {count} miner(s) alive for {turns} turns"))
                .Set("_localizedDetails", Line(Texts, "ProtectMinersDetails", "{turnsLeft} of {turns} turn(s) left"))
                .Set("_countDescription", Slot("LocalizeVariableDescription", "countDescription").Set("_smartKey", "count"))
                .Set("_turnsDescription", Slot("LocalizeVariableDescription", "turnsDescription").Set("_smartKey", "turns"))
                .Set("_turnsLeftDescription", Slot("LocalizeVariableDescription", "turnsLeftDescription").Set("_smartKey", "turnsLeft")));
        }

        /// <summary>
        /// One world-space item per miner (the miners' list), pinned over its miner: its HP and HP bar, the damage the
        /// aimed attack would deal it, whether it is there, hovered or targeted; hovered, it names itself the popup's
        /// miner.
        /// </summary>
        private void BuildMinerItems(Transform ui)
        {
            var prefab = UiObject("MinerItem", _prefabs);
            var view = prefab.Add("MinerInstanceUI");
            Unbound(view, "_reference");
            prefab.Add("MinerInstanceUIControllerItem").Set("_ui", view);
            prefab.Add("MinerTargetTransformView").Set("_target", prefab.transform);
            prefab.Add("MinerInstanceIsNotNullView").Set("_isNotNull", Flag("IsNotNull", prefab.transform));
            var health = Text("Health", prefab.transform);
            var maxHealth = Text("MaxHealth", prefab.transform);
            prefab.Add("MinerHealthView")
                .Set("_health", health.gameObject.Add<IntTarget>().Set("_text", health))
                .Set("_maxHealth", maxHealth.gameObject.Add<IntTarget>().Set("_text", maxHealth));
            prefab.Add("MinerHealthbarView").Set("_ratioBar", Bar("HealthBar", prefab.transform));

            // The aimed attack's preview: the part of the bar it takes and the damage, shown while it hits the miner.
            var preview = UiObject("DamagePreview", prefab.transform);
            var damage = UiObject("Damage", preview.transform);
            var amount = Text("Amount", preview.transform);
            damage.SetActive(false);
            amount.gameObject.SetActive(false);
            var previewView = preview.Add("DamagePreviewView")
                .Set("_hasDamage", preview.Add<BoolTarget>().Set("_activeWhenTrue", new List<GameObject> { damage, amount.gameObject }))
                .Set("_ratioDamageBar", damage.transform)
                .Set("_damage", amount.gameObject.Add<IntTarget>().Set("_text", amount));
            prefab.Add("MinerHealthbarDamageView").Set("_view", previewView);

            var hovered = UiObject("Hovered", prefab.transform).Add<BoolTargetGetter>();
            prefab.Add("IsHoveredMinerInstanceView").Set("_isHover", hovered).Set("_hoveredNode", Slot<NodeReference>("hoveredNode"));
            var targeted = Flag("Targeted", prefab.transform);
            prefab.Add("IsTargetedMinerInstanceView").Set("_target", targeted);
            prefab.Add("MinerPopupActivationView")
                .Set("_trigger", prefab.Add<PopupTrigger>().Set("_isHovered", hovered))
                .Set("_isHovered", hovered)
                .Set("_rect", prefab.transform)
                .Set("_popupRect", Slot<RectTransformReference>("popupRect"))
                .Set("_popupMiner", Slot<MinerInstanceReference>("popupMiner"));

            var controller = UiObject("MinerItems", ui).Add("MinerInstanceUIController")
                .Set("_availableMiners", Slot<MinerInstanceList>("minerList"));
            controller.Get("_pooler").Set("_prefab", prefab.GetComponent(Scene.FindType("MinerInstanceUIControllerItem"))).Set("_root", controller.transform);
        }
    }
}
