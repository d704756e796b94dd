using System.Collections.Generic;
using Rentetor.ValleLia.TacticMap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace TacticMap.Host
{
    public partial class MissionBuilder
    {
        /// <summary>The sorting layer the units draw on, over the ground's (Default).</summary>
        private const string UnitsSortingLayer = "Characters";

        /// <summary>
        /// The scene's event system, which sends pointer events to what the pointer is over: its module reads the pointer
        /// and takes the submit action as the pointer's left button (both are the mouse's left button); the camera's 2D
        /// raycaster finds the colliders under the pointer. A unit's sprite carries its hit box, the middle of the cell
        /// it stands on (half the cell's diamond, so that it covers no other cell's centre), and draws on the units'
        /// layer, over the ground, so the pointer over it points at the unit.
        /// </summary>
        private void BuildEventSystem()
        {
            var eventSystem = Scene.Object("EventSystem", _sceneRoot);
            eventSystem.Add<EventSystem>();
            eventSystem.Add<InputSystemUIInputModule>().leftClick = InputActionReference.Create(Action("Submit").GetValue);
            _mission.Camera.gameObject.Add<Physics2DRaycaster>();

            foreach (var controller in _prefabs.GetComponentsInChildren<CharacterInstanceController>(true))
            {
                var view = controller.GetComponent<CharacterInstanceView>();
                view.Renderer.sortingLayerName = UnitsSortingLayer;
                view.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingLayerName = UnitsSortingLayer;
                var hitBox = view.Renderer.gameObject.Add<PolygonCollider2D>();
                hitBox.pathCount = 1;
                hitBox.SetPath(0, new List<Vector2>
                {
                    new Vector2(-0.25f, 0f), new Vector2(0f, -0.125f), new Vector2(0.25f, 0f), new Vector2(0f, 0.125f),
                });
            }
        }
    }
}
