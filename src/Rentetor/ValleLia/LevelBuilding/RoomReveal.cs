using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// How a room appears: its layers come into place the way the room is entered, then the units
    /// put in it drop onto their spots from above, the vehicles and the boss after them. Listeners hear every room reveal
    /// and every reveal of units, whichever room it is (UseWaterFx tells whether the last revealed
    /// room has the water effect).
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/RoomReveal")]
    public class RoomReveal : MonoBehaviour
    {
        private static Action _onReveal;
        private static Action _onRevealUnits;

        [SerializeField] private bool _useWaterFx;
        [SerializeField] private float _dropHeight = 3f;
        [SerializeField] private float _tilemapsDropDuration = 0.4f;
        [SerializeField] private float _unitsDropDuration = 0.25f;

        private readonly List<GameObject> _characters = new List<GameObject>();
        private readonly List<GameObject> _vehicles = new List<GameObject>();
        private GameObject _boss;

        public static bool UseWaterFx { get; private set; }

        public static void ListenReveal(Action callback, bool toggle)
        {
            _onReveal -= callback;
            if (toggle)
            {
                _onReveal += callback;
            }
        }

        public static void ListenRevealUnits(Action callback, bool toggle)
        {
            _onRevealUnits -= callback;
            if (toggle)
            {
                _onRevealUnits += callback;
            }
        }

        public void AddCharacter(GameObject character)
        {
            if (!_characters.Contains(character))
            {
                _characters.Add(character);
            }
        }

        public void AddVehicle(GameObject vehicle)
        {
            if (!_vehicles.Contains(vehicle))
            {
                _vehicles.Add(vehicle);
            }
        }

        public void SetBoss(GameObject boss)
        {
            _boss = boss;
        }

        /// <summary>
        /// Shows the room; with dropTilemaps and not instant, its layers then come into place along
        /// the direction it is entered in (ArrivalStep).
        /// </summary>
        public IEnumerator Reveal(Room room, EDirection direction, bool dropTilemaps, bool instant)
        {
            UseWaterFx = _useWaterFx;
            _onReveal?.Invoke();
            room.SetAlpha(1f);

            if (!dropTilemaps || instant)
            {
                yield break;
            }

            var layers = new List<GameObject>(room.AllTilemaps.Count);
            foreach (var tilemap in room.AllTilemaps)
            {
                layers.Add(tilemap.gameObject);
            }

            yield return Drop(layers, _tilemapsDropDuration, ArrivalStep(room, direction));
        }

        public IEnumerator RevealCharacters()
        {
            return RevealUnits(_characters);
        }

        /// <summary>
        /// The vehicles drop with the boss, if the room has one.
        /// </summary>
        public IEnumerator RevealVehicles()
        {
            var units = new List<GameObject>(_vehicles);
            if (_boss != null)
            {
                units.Add(_boss);
            }

            return RevealUnits(units);
        }

        /// <summary>
        /// Drops one vehicle that arrives during the fight, then runs onTouchGround (when given).
        /// </summary>
        public IEnumerator RevealVehicle(GameObject vehicle, IEnumerator onTouchGround)
        {
            AddVehicle(vehicle);
            yield return Drop(new List<GameObject> { vehicle }, _unitsDropDuration, Vector3.down);
            if (onTouchGround != null)
            {
                yield return onTouchGround;
            }
        }

        private IEnumerator RevealUnits(List<GameObject> units)
        {
            units.RemoveAll(unit => unit == null);
            if (units.Count == 0)
            {
                yield break;
            }

            _onRevealUnits?.Invoke();
            yield return Drop(units, _unitsDropDuration, Vector3.down);
        }

        /// <summary>
        /// The way a room's layers move into place: the world step of the direction the room is
        /// entered in on its grid, so that Down, the first room's, drops them from above on the
        /// right; straight down with no direction.
        /// </summary>
        private static Vector3 ArrivalStep(Room room, EDirection direction)
        {
            Vector3Int offset = TilemapGraphComputer.GetCoordinatesOffset(direction);
            if (offset == Vector3Int.zero || room.AllTilemaps.Count == 0)
            {
                return Vector3.down;
            }

            var tilemap = room.AllTilemaps[0].Tilemap;
            return (tilemap.CellToWorld(offset) - tilemap.CellToWorld(Vector3Int.zero)).normalized;
        }

        /// <summary>
        /// Moves every object from _dropHeight back against the step to its place over the
        /// duration; each ends exactly on its place.
        /// </summary>
        private IEnumerator Drop(List<GameObject> objects, float duration, Vector3 step)
        {
            var targets = new List<Vector3>(objects.Count);
            foreach (var item in objects)
            {
                targets.Add(item.transform.position);
            }

            for (float time = 0f; time < duration; time += Time.deltaTime)
            {
                float height = _dropHeight * (1f - time / duration);
                for (int i = 0; i < objects.Count; i++)
                {
                    if (objects[i] != null)
                    {
                        objects[i].transform.position = targets[i] - step * height;
                    }
                }

                yield return null;
            }

            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i] != null)
                {
                    objects[i].transform.position = targets[i];
                }
            }
        }
    }
}
