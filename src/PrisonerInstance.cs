/*
 * Represents one prisoner on the map: it holds its sheet, drives a CharacterInstanceView for
 * placement and animation, and tracks whether it has been rescued or killed. Every state change
 * invokes the registered update callbacks, which is how listeners learn of it. Callers hand it its
 * instantiate handle, then run Init, then SetNode or Restore; Rescue and KillImmediate end its
 * part in pathfinding. The file also holds PrisonerData, a serializable snapshot of a prisoner
 * that Restore reads back, PropData, a snapshot of a prop and its modules, and the
 * PrisonerInstanceList asset type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Reinforcement;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.Vehicles;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap
{
    public class PrisonerInstance : MonoBehaviour, ILockableUpdateable, IEntity
    {
        /// <summary>
        /// Multicast delegate built by RegisterUpdateCallback; null while no listener is
        /// registered.
        /// </summary>
        private System.Action _onUpdatedCallback;

        [SerializeField] PrisonerSheet _sheet = null;
        public PrisonerSheet Sheet { get => _sheet; private set => _sheet = value; }

        [SerializeField] CharacterInstanceView _view = null;

        public bool Rescued { get; private set; }

        bool _killed = false;
        /// <summary>
        /// True only while the prisoner stands on a node and is neither rescued nor killed; a
        /// rescued prisoner stops blocking as soon as Rescue starts, before its animations play.
        /// </summary>
        public bool BlockPathfinding => !Rescued && !_killed && CurrentNode != null;

        public Node CurrentNode => _view.CurrentNode;

        /// <summary>
        /// Same condition as BlockPathfinding, so a prisoner with no node counts as not alive.
        /// </summary>
        public bool Alive => BlockPathfinding;

        private void OnDestroy()
        {
            // Releases the Addressables instance handle if one is still held.
            ReleasePrefab();
        }

        bool _hasPrefabInstantiateOperation = false;

        UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> _prefabInstantiateOperation;

        public void SetPrefabInstantiateOperation(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> asyncOp)
        {
            // Releases any earlier handle first, so at most one instance handle is held at a time.
            ReleasePrefab();
            _hasPrefabInstantiateOperation = true;
            _prefabInstantiateOperation = asyncOp;
        }

        public IEnumerator Init(PrisonerSheet sheet)
        {
            // Hides the view and clears Rescued, but leaves _killed as it was.
            Hide();
            Sheet = sheet;
            Rescued = false;
            // Waits for the view to load the animations named by the sheet's prefix before
            // notifying listeners.
            yield return _view.SetPrisoner(_sheet.AnimationPrefix);
            CallUpdateCallback();
        }

        public IEnumerator Rescue(EDirection direction, Rentetor.Tools.Audio.AudioPlayer audioPlayer, 
            Rentetor.Tools.Audio.AudioEvent teleportSfx)
        {
            // Rescued is set and announced before any animation, so pathfinding and listeners
            // treat the prisoner as gone while the sequence still plays.
            Rescued = true;
            CallUpdateCallback();
            Rentetor.Tools.Audio.AudioEvent rescueSfx = _sheet.RescueSfx;
            audioPlayer.Play(rescueSfx, transform);
            // Plays liberation, salute and teleport in that order, each one awaited, with the
            // teleport sound started just before the last.
            yield return _view.PlayAnimRoutine("liberation", direction);
            yield return _view.PlayAnimRoutine("salute", direction);
            audioPlayer.Play(teleportSfx, transform);
            yield return _view.PlayAnimRoutine("teleport", direction);
            _view.Hide();
        }

        public void SetNode(Node node)
        {
            _view.SetNode(node);
            CallUpdateCallback();
        }

        public void Show()
        {
            // A rescued prisoner stays hidden; killed is not checked here.
            if (Rescued)
            {
                return;
            }

            _view.Show();
            CallUpdateCallback();
        }

        public void Hide()
        {
            _view.Hide();
            CallUpdateCallback();
        }

        public void Restore(TacticMapGraph graph, PrisonerData data)
        {
            // If this lookup yields null for any reason, such as the int.MinValue coordinates
            // saved for a prisoner without a node, the branch below marks the prisoner killed
            // unless it was rescued.
            Node node = graph.GetNodeByCoordinates(data.node);
            SetNode(node);
            Rescued = data.rescued;
            // Rescued takes precedence over killed: a rescued prisoner is only deactivated and
            // _killed stays false, while Alive is still false through Rescued.
            if (Rescued)
            {
                gameObject.SetActive(false);
            }
            else if (data.killed || node == null)
            {
                _killed = true;
                gameObject.SetActive(false);
            }
            CallUpdateCallback();
        }

        public void KillImmediate()
        {
            // Hide already notifies listeners, so they are called twice here.
            _killed = true;
            Hide();
            CallUpdateCallback();
        }

        public override string ToString()
            => $"{name} {CurrentNode} Rescued: {Rescued}";

        #region Release
        private void ReleasePrefab()
        {
            // The flag stops the same handle from being released twice, since both OnDestroy and
            // SetPrefabInstantiateOperation come here.
            if (!_hasPrefabInstantiateOperation)
            {
                return;
            }
            UnityEngine.AddressableAssets.Addressables.ReleaseInstance(_prefabInstantiateOperation);
            _hasPrefabInstantiateOperation = false;
        }
        #endregion

        #region Interfaces
        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            // true subscribes and false unsubscribes; removing a callback that was never added
            // leaves the delegate unchanged.
            if (toggle)
            {
                _onUpdatedCallback += callback;
            }
            else
            {
                _onUpdatedCallback -= callback;
            }
        }

        public void CallUpdateCallback() => _onUpdatedCallback?.Invoke();

        public string Details() => ToString();

        /// <summary>
        /// The GameObject name serves as the id, so it is unique only if names differ.
        /// </summary>
        public string UniqueId => name;
        Transform IEntity.transform => transform;
        #endregion
    }

    /// <summary>
    /// List asset that PrisonerFactory fills with every spawned or restored prisoner and empties in
    /// Prepare.
    /// </summary>
    [CreateAssetMenu(fileName = nameof(PrisonerInstanceList), menuName = "ValleLia/TacticMap/Prisoners/PrisonerInstanceList")]
    public class PrisonerInstanceList : Values.ListValue<PrisonerInstance>
    {
    }

    [Serializable]
    public struct PrisonerData
    {
        /// <summary>
        /// Can be null when the instance had no sheet.
        /// </summary>
        public string prisonerSheetId;
        public bool rescued;
        public bool killed;
        public Vector3Int node;

        public PrisonerData(PrisonerInstance instance)
        {
            prisonerSheetId = instance.Sheet.Safe()?.UniqueId;
            rescued = instance.Rescued;
            killed = false;
            // Example: a prisoner without a node that was not rescued is saved with killed true
            // and node (int.MinValue, int.MinValue, int.MinValue); a rescued one without a node
            // keeps killed false.
            if (instance.CurrentNode == null)
            {
                if (!rescued)
                {
                    killed = true;
                }
                node = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);
                return;
            }
            node = instance.CurrentNode.BaseCoordinates;
        }
    }

    [Serializable]
    public struct PropData
    {
        public string uniqueId;
        public bool active;
        public int fallbacksCount;
        public Vector3Int[] nodes;
        public DestructibleData destructibleData;
        public SnakeBasketData snakeBasketData;
        public FlameData flameData;
        public HolyFireData holyFireData;
        public LandMineData landMineData;
        public QuicksandData quicksandData;
        public ExplorerCristalData explorerCristalData;
        public IncubatorData incubatorData;
        public TrampolineData trampolineData;
        public NanitesCloudData nanitesCloudData;

        public PropData(Prop instance)
        {
            uniqueId = instance.UniqueId;
            active = instance.Active;
            // Holes that are not level-design holes are saved as inactive even while active.
            if (active && instance.HasModule<Hole>() && !instance.IsLevelDesignHole())
            {
                active = false;
            }
            fallbacksCount = instance.FallbacksCount;
            nodes = new Vector3Int[instance.Nodes.Count];
            for (int i = 0, count = instance.Nodes.Count; i < count; i++)
            {
                nodes[i] = instance.Nodes[i].BaseCoordinates;
            }
            // Each module field starts at default, so a prop without that module saves an empty
            // entry and the struct constructor assigns all fields as C# requires.
            destructibleData = default;
            snakeBasketData = default;
            flameData = default;
            holyFireData = default;
            landMineData = default;
            quicksandData = default;
            explorerCristalData = default;
            incubatorData = default;
            trampolineData = default;
            nanitesCloudData = default;
            foreach (PropModule module in instance.Modules)
            {
                switch (module)
                {
                    // A snake basket fills both its own data and destructibleData; if a prop holds
                    // two modules of one kind, the later one in Modules overwrites the earlier.
                    case SnakeBasket snake:
                        snakeBasketData = new SnakeBasketData(snake);
                        destructibleData = new DestructibleData(snake);
                        break;
                    case Destructible destructible:
                        destructibleData = new DestructibleData(destructible);
                        break;
                    case Flame flame:
                        flameData = new FlameData(flame);
                        break;
                    case HolyFire holyFire:
                        holyFireData = new HolyFireData(holyFire);
                        break;
                    case LandMine landMine:
                        landMineData = new LandMineData(landMine);
                        break;
                    case Quicksand quicksand:
                        quicksandData = new QuicksandData(quicksand);
                        break;
                    case ExplorerCristal explorerCristal:
                        explorerCristalData = new ExplorerCristalData(explorerCristal);
                        break;
                    case Incubator incubator:
                        // These three modules expose ready-made data, which is copied as is.
                        incubatorData = incubator.Data;
                        break;
                    case Trampoline trampoline:
                        trampolineData = trampoline.Data;
                        break;
                    case NanitesCloud nanitesCloud:
                        nanitesCloudData = nanitesCloud.Data;
                        break;
                }
            }
        }

        public override string ToString()
            => uniqueId;
    }
}
