/*
 * Holds the HP and board node of one miner, drives its view's animations, and notifies listeners
 * through an update callback after most state changes. HP and node are captured into a
 * serializable MinerData and rebuilt later by Restore, which resolves the saved coordinates back
 * to a graph node. The addressable handle set by the spawner is kept so that destroying the object
 * releases the instance once; setting a new handle releases the previous one first. Damage is
 * split between TakeDamage, which only changes HP, and PlayHit or PlayDeath, which play the view's
 * reaction.
 */
using System;
using System.Collections;
using DTTools;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.GUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
	[Serializable]
	public struct MinerData
	{
		public MinerData(MinerInstance instance)
		{
			hp = instance.HP;
			// Only the node's base coordinates are saved; Restore turns them back into a node
			// through the graph.
			node = instance.CurrentNode.BaseCoordinates;
		}

		public int hp;
		public Vector3Int node;
	}
	
	public class MinerInstance : MonoBehaviour, ILockableUpdateable, IEntity
	{
		[SerializeField] private CharacterInstanceView _view;
		[SerializeField] private string _animationPrefix = "miner";
		
		public Node CurrentNode => _view.CurrentNode;
		public CharacterInstanceView View => _view;
		
		public bool Alive => HP > 0;
		
		public int MaxHP { get; private set; }
		public int HP { get; protected set; }
		
		private Action _onUpdatedCallback;
		
		/// <summary>
		/// Tracks whether _prefabLoadOperation holds a handle still to release, so the release runs
		/// at most once per handle.
		/// </summary>
		private bool _hasPrefabLoadOperation;
		private AsyncOperationHandle<GameObject> _prefabLoadOperation;
		/// <summary>
		/// When true, PlayDeath hides the view after the death animation; SetHideAfterDeath changes
		/// it.
		/// </summary>
		private bool _hideAfterDeath = true;

		private void OnDestroy()
		{
			ReleasePrefabLoadOperation();
		}
		
		private void ReleasePrefabLoadOperation()
		{
			if (!_hasPrefabLoadOperation) return;
			Addressables.ReleaseInstance(_prefabLoadOperation);
			_hasPrefabLoadOperation = false;
		}
		
		public void SetPrefabLoadOperation(AsyncOperationHandle<GameObject> prefabLoadOperation)
		{
			ReleasePrefabLoadOperation();
			_hasPrefabLoadOperation = true;
			_prefabLoadOperation = prefabLoadOperation;
		}
		
		public IEnumerator Init(int hp)
		{
			HP = hp;
			MaxHP = hp;
			
			yield return _view.SetMiner(_animationPrefix);
			
			_view.PlayLoop("idleNormal", _view.CurrentDirection);
			CallUpdateCallback();
		}
		
		public void SetNode(Node node)
		{
			_view.SetNode(node, true);
			CallUpdateCallback();
		}
		
		public void Show()
		{
			_view.Show();
			CallUpdateCallback();
		}

		public void Hide()
		{
			_view.Hide();
			CallUpdateCallback();
		}
		
		public void KillImmediate()
		{
			// Sets HP to zero with no animation; Hide already notifies listeners, and the callback
			// then runs a second time.
			HP = 0;
			Hide();
			CallUpdateCallback();
		}
		
		/// <summary>
		/// Computes the resulting damage before effects are done, and check if the attack leaves us alive like that.
		/// </summary>
		/// <param name="damage">The incomming damage we could sustain from the attack</param>
		/// <returns>If we are still alive after the incomming damage</returns>
		public bool IsAliveAfterDamage(int damage) => HP - damage > 0;

		public void TakeDamage(int damage)
		{
			// HP is clamped at zero, e.g. HP 2 with damage 5 gives 0, so Alive turns false;
			// listeners are not notified here, PlayHit does that before its animation.
			HP = Mathf.Max(0, HP - damage);
			Debug.Log($"<color={"red"}>Miner {name} takes damage {damage}</color>", gameObject);
		}

		public IEnumerator PlayHit(EDirection direction, AttackContext attack)
		{
			CallUpdateCallback();
			yield return _view.TakeDamage(direction, attack.AttackWeaponSuffix);
		}
		
		public IEnumerator PlayDeath(EDirection direction, AttackContext context)
		{
			yield return _view.Die(direction, context.AttackWeaponSuffix);
			if (_hideAfterDeath)
			{
				Hide();
			}
		}
		
		public void SetHideAfterDeath(bool toggle)
		{
			_hideAfterDeath = toggle;
		}

		/// <summary>
		/// The node is placed before the view loads. MaxHP is the factory's, as the save holds only HP.
		/// </summary>
		public IEnumerator Restore(TacticMapGraph graph, MinerData data, int maxHP)
		{
			Node node = graph.GetNodeByCoordinates(data.node);
			SetNode(node);
			
			HP = data.hp;
			MaxHP = maxHP;
			yield return _view.SetMiner(_animationPrefix);
			
			// Init and Restore both end in the idle loop, facing the view's current direction.
			_view.PlayLoop("idleNormal", _view.CurrentDirection);
			CallUpdateCallback();
		}

		public override string ToString()
		{
			return $"{name} {CurrentNode} HP: {HP}/{MaxHP}";
		}
		
		public void RegisterUpdateCallback(Action callback, bool toggle)
		{
			// Delegate arithmetic applies: adding the same callback twice makes it run twice, and
			// each removal takes off one copy.
			if (toggle) _onUpdatedCallback += callback;
			else _onUpdatedCallback -= callback;
		}
		
		public void CallUpdateCallback()
		{
			_onUpdatedCallback?.Invoke();
		}
		
		Transform IEntity.transform => transform;
		public string Details() => ToString();
		/// <summary>
		/// UniqueId and ToString both rely on the GameObject name.
		/// </summary>
		public string UniqueId => name;

	}
}
