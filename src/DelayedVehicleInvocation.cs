/*
 * Shows a placeholder for a vehicle that will drop onto a map node after some turns, then spawns
 * it. Init places the preview, loads its icon through Addressables, registers the object in the
 * map's delayed-vehicle list and tries to spawn at once. Each later DecreaseTimer call lowers the
 * counter and redraws the digit, and TrySpawn spawns once the counter is zero or below. On spawn,
 * a character or vehicle standing on the node is destroyed. Addressables handles held here are
 * released in OnDestroy.
 */
using System.Collections;
using Rentetor.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.ValleLia.Vehicles;
using Rentetor.Tools.GUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
    public class DelayedVehicleInvocation : MonoBehaviour
    {
        [SerializeField] private TacticMapFactory _factory;
        [SerializeField] private SpriteRenderer _preview;
        [SerializeField] private SpriteRenderer _turns;
        [SerializeField] private SpriteFont _font;
        
        /// <summary>
        /// Needed because the handle is a struct with no null state; ReleasePrefab only releases
        /// when this flag is set.
        /// </summary>
        private bool _hasPrefabInstantiateOperation;
        private AsyncOperationHandle<GameObject> _prefabInstantiateOperation;
        private AsyncOperationHandle<Sprite> _iconLoadOperation;
        private Sprite _icon;
        
        public CharacterInstance User { get; private set; }
        public VehicleSheet Sheet { get; private set; }
        public Node Node { get; private set; }
        public int TurnsBeforeSpawn { get; private set; }

        public void SetPrefabInstantiateOperation(AsyncOperationHandle<GameObject> prefabLoadOperation)
        {
            _prefabInstantiateOperation = prefabLoadOperation;
            _hasPrefabInstantiateOperation = true;
        }

        public IEnumerator Init(TacticMapGraph tacticMap, CharacterInstance user, VehicleSheet sheet, Node node, int delay)
        {
            User = user;
            Sheet = sheet;
            Node = node;
            
            // The offset is zeroed only long enough to read ElevatedPosition, so the preview sits
            // at the node's base height, then restored so the node itself stays unchanged until
            // spawn.
            int offset = node.VerticalOffset;
            node.SetVerticalOffset(0);
            transform.position = node.ElevatedPosition;
            node.SetVerticalOffset(offset);
            
            TurnsBeforeSpawn = delay;
            yield return LoadIcon(sheet);
            _preview.sprite = _icon;
            
            tacticMap.AddDelayedVehicle(this);

            // With a delay of zero the turn digit is never drawn and the TrySpawn call below
            // spawns right away.
            if (delay > 0)
            {
                yield return SetTurnsView();
            }
            
            yield return TrySpawn(tacticMap);
        }

        public IEnumerator DecreaseTimer(TacticMapCamera camera)
        {
            --TurnsBeforeSpawn;

            if (camera != null)
            {
                yield return camera.FocusNode(Node);
            }
            
            yield return SetTurnsView();
        }

        public IEnumerator TrySpawn(TacticMapGraph tacticMap)
        {
            // On a deactivated node the placeholder is hidden without spawning and is not removed
            // from DelayedVehicles.
            if (Node.Deactivated)
            {
                gameObject.SafeSetGameobjectActive(false);
                yield break;
            }
            
            if (TurnsBeforeSpawn > 0)
            {
                yield break;
            }

            float fadeDuration = 0.2f;
            // Both fades are started before either is awaited, so they run together and take 0.2
            // seconds in total rather than 0.4.
            WaitForRentetorCoroutine fadePreview = CoroutineHelper.StartCoroutine(_preview.Lerp(_preview.color.SetAlpha(0), fadeDuration));
            WaitForRentetorCoroutine fadeTurns = CoroutineHelper.StartCoroutine(_turns.Lerp(_turns.color.SetAlpha(0), fadeDuration));

            yield return fadePreview;
            yield return fadeTurns;
            
            gameObject.SafeSetGameobjectActive(false);
            tacticMap.DelayedVehicles.Remove(this);
            Node.SetVerticalOffset(0);
            
            yield return _factory.SpawnAndRevealVehicle(tacticMap, Sheet, Node, OnInvokedVehicleDropped(tacticMap));
            
            yield return new RentetorWaitForSeconds(1);
        }

        private void OnDestroy()
        {
            ReleaseIcon();
            ReleasePrefab();
        }
        
        private void ReleasePrefab()
        {
            if (_hasPrefabInstantiateOperation)
            {
                Addressables.ReleaseInstance(_prefabInstantiateOperation);
                _hasPrefabInstantiateOperation = false;
            }
        }

        private IEnumerator LoadIcon(VehicleSheet sheet)
        {
            // Any previously loaded icon is released first so a reload does not hold two handles.
            ReleaseIcon();
            
            _iconLoadOperation = Addressables.LoadAssetAsync<Sprite>(sheet.IconRef);
            yield return _iconLoadOperation;

            _icon = _iconLoadOperation.Result;
        }

        private void ReleaseIcon()
        {
            if (_icon != null)
            {
                // Release is keyed on _icon, which LoadIcon sets only after the load has
                // completed.
                Addressables.Release(_iconLoadOperation);
                _icon = null;
            }
        }

        private IEnumerator SetTurnsView()
        {
            // The current tint is captured so the digit flashes to white, swaps sprite while white
            // and fades back to the same tint, roughly 1.2 seconds in all.
            Color baseColor = _turns.color;
            float duration = 0.5f;
            
            yield return _turns.Lerp(Color.white, duration);
            
            // Only the first character of the count is looked up in the sprite font, so a count of
            // 12 shows as 1.
            Sprite turnsSprite = _font.GetSprite(TurnsBeforeSpawn.ToString()[0]);
            _turns.sprite = turnsSprite;
            yield return new RentetorWaitForSeconds(0.1f);
            yield return _turns.Lerp(baseColor, duration);
            
            yield return new RentetorWaitForSeconds(0.1f);
        }
        
        private IEnumerator OnInvokedVehicleDropped(TacticMapGraph tacticMap)
        {
            if (tacticMap.TryFindCharacterOnNode(Node, out CharacterInstance chr))
            {
                // Deals ten times the occupant's current HP, e.g. 240 for 24 HP, then plays its
                // death.
                chr.TakeDamage(chr.HP * 10);
                yield return chr.Die();
            }
            
            if (tacticMap.TryFindVehicleOnNode(Node, out VehicleInstance vehicle))
            {
                AttackContext context = new();
                context.TryReset(tacticMap, User, Node, Node);
                
                // A vehicle on the landing node takes ten times its current armor as damage and
                // dies with no chance of revival.
                vehicle.TakeDamage(vehicle.CurrentArmor * 10);
                yield return vehicle.PlayDeath(ECanRevive.CannotRevive);
            }
            
            yield return null;
        }
    }
}
