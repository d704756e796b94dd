/*
 * Plays an animal's spawn animation while no map entity is near it, and its escape animation once
 * one comes within the sheet's hiding distance. Start loads an animation table through
 * Addressables and picks the clips. It then either starts hidden or plays spawn followed by idle.
 * Update polls MustHide each frame and starts Play whenever the result changes, and _busy blocks
 * new transitions until the running clip gives way. OnDestroy releases the table handle and stops
 * the player's tick.
 */
#region

using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.TacticMap.Flow;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

#endregion

namespace Rentetor.ValleLia.TacticMap
{
	public class AnimalInstance : MonoBehaviour
	{
		[SerializeField] private AnimalSpawnPoint   _spawnPoint;
		[SerializeField] private CharacterAnimPlayer _player;
		[SerializeField] private TacticMapFlowManager _flow;
		
		private CharacterAnimationsTable              _animsTable;
		private AsyncOperationHandle<CharacterAnimationsTable> _animsTableLoadOperation;

		private const string Idle    = "idle";
		private const string AltIdle = "altIdle";
		private const string Escape  = "escape";
		private const string Spawn   = "spawn";

		private OrientedMsAnimation _idle;
		private OrientedMsAnimation _altIdle;
		private OrientedMsAnimation _escape;
		private OrientedMsAnimation _spawn;

		private bool _hidden;
		private bool _busy;

		private  enum                    EState { Hidden, Idle, Spawning, Escaping }
		private EState State { get; set; }
		
		/// <summary>
		/// One scratch buffer, shared by every instance for MustHide, created on first use with
		/// room for 500 positions.
		/// </summary>
		private static List<Vector3> _occupiedPositions;
		private static List<Vector3> OccupiedPositions => _occupiedPositions ?? ( _occupiedPositions = new List<Vector3>( 500 ) );

		private IEnumerator Start()
		{
			_animsTableLoadOperation = CharacterAnimationsTable.LoadAsync( _spawnPoint.sheet.AnimPrefix );

			yield return _animsTableLoadOperation;
			
			_animsTable = _animsTableLoadOperation.Result;
			
			// With no table, every animation field stays null, _hidden stays false and _busy stays
			// false; Update does nothing while no table is loaded.
			if ( _animsTable == null )
			{
				Debug.LogWarning( $"Cannot retrieve animation table \"{_spawnPoint.sheet.AnimPrefix}\"" );
				yield break;
			}

			// Only the first oriented clip is used, and a name the table doesn't contain leaves
			// the field null through the ?. chain.
			_idle    = _animsTable.GetAnim( Idle   )?.OrientedAnims.SafeGet( 0 );
			_altIdle = _animsTable.GetAnim( AltIdle)?.OrientedAnims.SafeGet( 0 );
			_escape  = _animsTable.GetAnim( Escape )?.OrientedAnims.SafeGet( 0 );
			_spawn   = _animsTable.GetAnim( Spawn  )?.OrientedAnims.SafeGet( 0 );

			_player.InitTick();

			if ( MustHide() )
			{
				_hidden = true;
			}
			else
			{
				yield return Play( _spawn, _idle );
				_hidden = false;
			}
		}

		private void Update()
		{
			if ( _busy || _animsTable == null )
				return;

			bool mustHide = MustHide();
			
			if ( mustHide == _hidden )
				return;

			// Raising _busy here as well as in Play makes later frames return early at once.
			// _hidden takes the target state now, so a later MustHide result that differs reverses
			// it once this clip ends.
			_busy   = true;
			_hidden = mustHide;
			
			if ( mustHide )
			{
				CoroutineHelper.StartCoroutine( Play( _escape, null ) );
			}
			else
			{
				CoroutineHelper.StartCoroutine( Play( _spawn, _idle ) );
			}

		}

		private void OnDestroy()
		{
			if ( _animsTable != null )
			{
				Addressables.Release( _animsTableLoadOperation );
				_animsTable = null;
			}

			_player.StopTick();
		}
		
		private bool MustHide()
		{
			// Cleared first because the static buffer still holds the previous caller's positions.
			// The test is strict: with HidingDistance 3, an entity 2.5 away hides the animal and
			// one exactly 3 away does not.
			OccupiedPositions.Clear();
			_flow.TacticMap.FillEntityPositions( OccupiedPositions );

			foreach ( Vector3 pos in OccupiedPositions )
			{
				if ( Vector3.Distance( pos, this.transform.position ) < _spawnPoint.sheet.HidingDistance )
					return true;
			}

			return false;
		}

		private IEnumerator Play( OrientedMsAnimation anim, OrientedMsAnimation loop )
		{
			if ( loop == null )
			{
				_player.CancelLoop();
			}
			else
			{
				_player.SetFallback( loop );
			}
			
			_busy = true;
			
			_player.PlayOnce( anim, false );
			
			// _busy stays true until the player's current animation is no longer anim, which is
			// what gates Update.
			yield return _player.WaitForCurrentChange( anim );
			
			_busy = false;
		}
	}
}
