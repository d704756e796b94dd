/*
 * Runs unit placement before a map starts. One party member without a node is held as Current,
 * previewed over the targeted node and placed on a spawn point by click. Clicking a placed,
 * selectable party member on a spawn point picks that unit up again. Current stays in step with
 * the shared selected-instance value in both directions. Spawn directions are copied on Activate,
 * and CleanUp gives every party instance the pool id of the first revealed room.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class PlacePlayerUnitsController : BaseTacticMapController
    {
        #region Static readonly

        #endregion
        
        #region Serialized fields

        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private NodeListValue _spawnPoints;

        #endregion

        #region Constructor

        #endregion
        
        #region Fields

        // Cached
        private System.Collections.Generic.Dictionary<Node, EDirection> _spawnDirections;
        /// <summary>
        /// Cached through OnCharacterChangeCallback so registering and unregistering pass the same
        /// delegate instance.
        /// </summary>
        private System.Action _onCharacterChangeCallback;
        
        #endregion

        #region Properties

        /// <summary>
        /// The unit being placed. A unit held here has no CurrentNode while it is only a preview.
        /// </summary>
        private CharacterInstance Current { get; set; }

        // Cached
        private System.Collections.Generic.Dictionary<Node, EDirection> SpawnDirections => _spawnDirections ?? (_spawnDirections = new System.Collections.Generic.Dictionary<Node, EDirection>(10));
        private System.Action OnCharacterChangeCallback => _onCharacterChangeCallback ?? (_onCharacterChangeCallback = OnCharacterChange);
        /// <summary>
        /// Placement can begin with no selected instance, because SetCurrent picks one itself.
        /// </summary>
        protected override bool RequireSelectedInstance => false;

        #endregion
        
        #region Methods

        /// <summary>
        /// Adds a listener on selected-instance changes, added or removed together with the base
        /// registrations according to toggle.
        /// </summary>
        protected override void AdditionalRegister(bool toggle)
        {
            base.AdditionalRegister(toggle);
            _selectedCharacterInstance.Listen(this, OnCharacterChangeCallback, toggle);
        }

        /// <summary>
        /// Picks Current before anything else, then refills the reused spawn-direction cache so a
        /// previous activation's entries are dropped.
        /// </summary>
        protected override void Activate()
        {
            base.Activate();
            SetCurrent();
            
            SpawnDirections.Clear();
            
            using (_flow.TacticMap.PoolPlayerSpawnsDirections(out System.Collections.Generic.Dictionary<Node, EDirection> pooled))
            {
                foreach (var pair in pooled)
                {
                    SpawnDirections[pair.Key] = pair.Value;
                }
            }
            
            _view.Block(false);
            _view.Clear();
        }
        
        /// <summary>
        /// The view is redrawn for every target. The held unit's preview follows the target only
        /// while a unit is held.
        /// </summary>
        public override void UpdateController(Node target)
        {
            _view.Draw(target);

            if (Current.IsNull())
            {
                return;
            }
            
            SetPosition(Current, target);
        }

        /// <summary>
        /// Places the held unit on target, or swaps it with the unit already there. The occupant is
        /// looked up before Current is placed, so unit is the previous occupant, which is lifted
        /// off (node set to null) and becomes the new Current.
        /// </summary>
        protected override void PerformAction(Node target)
        {
            var unit = _flow.TacticMap.GetCharacterOnNode(target);

            if (Current.IsNotNull())
            {
                SetNode(Current, target);
                Show(Current);
                
                Current.CallUpdateCallback();
                Current = null;
                _selectedCharacterInstance.SafeSetObject(null);
            }
            
            if (unit != null)
            {
                SetNode(unit, null);
                Current = unit;
                
                _selectedCharacterInstance.SafeSetObject(unit);

                Current.CallUpdateCallback();
            }
            else
            {
                // When no unit was lifted, the next party member without a node, if any, becomes
                // Current.
                SetCurrent();
            }

            TryRequestNextState();
        }

        protected override void RightClick()
        {
            base.RightClick();
        }

        /// <summary>
        /// Only spawn points are clickable. A held unplaced unit may go on any spawn point.
        /// Otherwise the node must hold a placed party member that the party reports as selectable.
        /// </summary>
        protected override bool CanClick(Node target)
        {
            if (_spawnPoints.Contains(target) == false)
            {
                return false;
            }

            if (Current.IsNotNull() && Current.CurrentNode == null)
            {
                return true;
            }
            
            var unit = _flow.TacticMap.GetCharacterOnNode(target);

            if (unit.IsNotNull() && unit.CurrentNode != null && _playerParty.IsInParty(unit) && _playerParty.IsSelectable(unit))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// poolId comes from the first revealed room and is given to every party instance.
        /// </summary>
        protected override void CleanUp()
        {
            base.CleanUp();

            var poolId = _flow.TilemapGraph.RevealedRooms.SafeGet(0)?.PoolId;
            
            foreach (var instance in _playerParty.Instances)
            {
                instance.SetRoomPoolId(poolId);
            }
        }

        /// <summary>
        /// Reacts to selection changes made elsewhere. The old Current is hidden if it was never
        /// placed, or snapped back to its node and shown if it was only being previewed elsewhere.
        /// </summary>
        private void OnCharacterChange()
        {
            var instance = _selectedCharacterInstance.SafeGetObject();
            
            if (Current == instance)
            {
                return;
            }

            if (Current.IsNotNull())
            {
                if (Current.CurrentNode == null)
                {
                    Hide(Current);
                }
                else
                {
                    SetNode(Current, Current.CurrentNode);
                    Show(Current);
                }
                
                Current.CallUpdateCallback();
                Current = null;
            }
            
            if (instance.IsNull())
            {
                TryRequestNextState();
                return;
            }

            // Selecting an already placed unit does not make it Current. Current stays null and no
            // next state is requested.
            if (instance.CurrentNode != null)
            {
                return;
            }

            Current = instance;
            
            TryRequestNextState();
        }

        /// <summary>
        /// Prefers the selected instance if it has no node. Otherwise it takes the first party
        /// member without a node and selects it. If every member is placed, Current is left as it
        /// was.
        /// </summary>
        private void SetCurrent()
        {
            var instance = _selectedCharacterInstance.SafeGetObject();

            if (instance.IsNotNull() && instance.CurrentNode == null)
            {
                Current = instance;
                return;
            }
            
            foreach (var character in _playerParty.Instances)
            {
                if (character.CurrentNode == null)
                {
                    Current = character;
                    _selectedCharacterInstance.SafeSetObject(character);
                    return;
                }
            }
        }
        
        /// <summary>
        /// A vehicle is kept on the same node as its rider, including null when the unit is lifted.
        /// </summary>
        private void SetNode(CharacterInstance unit, Node node)
        {
            unit.SetNode(node);

            if (unit.Vehicle.IsNotNull())
            {
                unit.Vehicle.SetNode(node);
            }
        }
        
        /// <summary>
        /// A unit with a vehicle is put into it and the vehicle is shown. A unit without one is
        /// shown at full white.
        /// </summary>
        private void Show(CharacterInstance unit)
        {
            if (unit.Vehicle.IsNotNull())
            {
                unit.EnterImmediate(unit.Vehicle);
                unit.Vehicle.Show();
            }
            else
            {
                unit.View.Show(); 
                unit.View.ForceSetColor(Color.white);
                
                Current.Show();
            }
        }
        
        private void Hide(CharacterInstance unit)
        {
            unit.Hide();

            if (unit.Vehicle.IsNotNull())
            {
                unit.Vehicle.Hide();    
            }
        }
        
        private void SetColor(CharacterInstance unit, Color color)
        {
            GetView(unit).ForceSetColor(color);                
        }
        
        /// <summary>
        /// A null target clears the preview colour, which hides the preview. Otherwise it is tinted
        /// half-transparent white when the node is clickable and half-transparent red when not, and
        /// moved to the node's elevated position together with its vehicle.
        /// </summary>
        private void SetPosition(CharacterInstance unit, Node target)
        {
            if (target == null)
            {
                SetColor(unit, Color.clear);
                return;
            }
            
            var color = CanClick(target) ? Color.white.SetAlpha(.5f) : Color.red.SetAlpha(.5f);
            SetColor(unit, color);
            
            unit.transform.position = target.ElevatedPosition;
            
            if (unit.Vehicle.IsNotNull())
            {
                unit.Vehicle.transform.position = target.ElevatedPosition;
            }

            // A spawn node with a stored direction turns the preview to face it. ResetDirection
            // runs only when the direction differs.
            if (SpawnDirections.TryGetValue(target, out var spawnDirection))
            {
                if (spawnDirection != GetView(unit).CurrentDirection)
                {
                    GetView(unit).ResetDirection(spawnDirection);
                }
            }
        }

        /// <summary>
        /// When the unit rides a vehicle, the vehicle's view is the one coloured and turned.
        /// </summary>
        private CharacterInstanceView GetView(CharacterInstance unit)
        {
            if (unit.Vehicle.IsNotNull())
            {
                return unit.Vehicle.View;
            }

            return unit.View;
        }
        
        #endregion
    }
}
