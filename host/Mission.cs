using System.Collections.Generic;
using Rentetor.Tools.GUI;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Flow;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace TacticMap.Host
{
    /// <summary>
    /// Handles to the main objects of a built mission: what the host (or a test) drives and reads.
    /// </summary>
    public class Mission
    {
        public TacticMapFlowManager Flow;
        public TilemapGraph TilemapGraph;
        public Grid Grid;
        public Camera Camera;
        public CharacterParty PlayerParty;
        public CharacterParty EnemyParty;
        public CharacterInstanceReference SelectedCharacter;
        public MissionObjectiveEvaluator Evaluator;
        public Rentetor.ValleLia.Missions.UI.MissionObjectiveFormatter ObjectiveFormatter;
        public GameObject RoomPrefab;

        /// <summary>The root of the interface: the canvas objects the `ui` command walks.</summary>
        public Transform Ui;

        /// <summary>The vehicles and the prisoners the map spawned.</summary>
        public VehicleInstanceList Vehicles;
        public PrisonerInstanceList Prisoners;

        /// <summary>The miners the map spawned.</summary>
        public MinerInstanceList Miners;

        /// <summary>The damage the aimed attack would deal, as the attack preview holds it.</summary>
        public AttackDamagePreview AttackPreview;

        /// <summary>The node under the pointer, as the node selector resolved it.</summary>
        public Rentetor.ValleLia.Pathfinding.NodeReference HoveredNode;

        /// <summary>The path the selected unit would walk (shown while moving).</summary>
        public Rentetor.ValleLia.TacticMap.PathContextReference PathReference;

        /// <summary>The view's painters of the selected unit's movement range.</summary>
        public readonly List<Component> RangePainters = new List<Component>();

        /// <summary>The view's painters of the attack's range and area.</summary>
        public readonly List<Component> AttackPainters = new List<Component>();

        /// <summary>The view's painter of the selected special action's range.</summary>
        public readonly List<Component> ActionPainters = new List<Component>();

        /// <summary>The named input actions the scripts read (submit, cancel, point, attack...).</summary>
        public readonly Dictionary<string, InputAction> Actions = new Dictionary<string, InputAction>();

        /// <summary>The buttons of the interface the host can click (start, end turn...).</summary>
        public readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();
        public readonly Dictionary<string, LButton> LButtons = new Dictionary<string, LButton>();

        /// <summary>The flow's states, by name.</summary>
        public readonly Dictionary<string, Rentetor.Tools.FSM.StateController> States = new Dictionary<string, Rentetor.Tools.FSM.StateController>();
    }
}
