/*
 * Places an electric mine after a move. First Boom puts it at the path's target while the owner
 * has its status. Otherwise Aftershock puts it at the path's origin when the owner has that
 * ability. Neither places a mine on a node that already holds a land mine. Both use Spawn, which
 * asks the hypertension attack post-processor for the mine and then records it or ties it to the
 * owner's latest path for cancelling.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "FirstBoomPathPostProcessor", menuName = nameof(ValleLia) + "/" + nameof(TacticMap) + "/PathPostProcess" + "/" + nameof(FirstBoomPathPostProcessor))]
	public class FirstBoomPathPostProcessor : PathPostProcessor
	{
		[System.Serializable]
		private struct SFirstBoom
		{
			public Status status;
			public string feedback;
			public bool removeStatus;
			public bool cancellable;
		}

		[System.Serializable]
		private struct SAftershock
		{
			public Ability ability;
			public string feedback;
			public bool cancellable;
		}
		
		[SerializeField]
		[Header("First Boom")]
		private SFirstBoom _firstBoom;
		[SerializeField]
		[Header("Aftershock")]
		private SAftershock _aftershock;
		
		[SerializeField]
		private HypertensionAttackPostProcessor _hypertension;

		protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
		{
			// First Boom takes priority. When it applies, Aftershock is not considered for the
			// same path.
			if (path.Owner.HasStatus(_firstBoom.status) && !path.Graph.TryFindPropModule<LandMine>(path.Target, out _))
			{
				postProcess = FirstBoom(path);
				return true;
			}

			if (path.Owner.HasAbility(_aftershock.ability) && !path.Graph.TryFindPropModule<LandMine>(path.Origin, out _))
			{
				postProcess = Aftershock(path);
				return true;
			}

			postProcess = null;
			return false;
		}

		IEnumerator FirstBoom(PathContext path)
		{
			CharacterInstance owner = path.Owner;
			yield return Spawn(path, path.Target, _firstBoom.status, _firstBoom.cancellable);
			yield return CharacterFeedback.FeedbackStatus(_firstBoom.feedback, owner, _firstBoom.status);
			
			// With removeStatus off, the status stays on the owner, so First Boom fires on each
			// later qualifying move.
			if (_firstBoom.removeStatus)
				owner.AddStatus(_firstBoom.status, false);
		}
		
		IEnumerator Aftershock(PathContext path)
		{
			// Aftershock comes from an ability, not a status, so null is passed as the status for
			// the path record.
			yield return Spawn(path, path.Origin, null, _aftershock.cancellable);
			yield return CharacterFeedback.FeedbackAbility(_aftershock.feedback, path.Owner, _aftershock.ability);
		}

		IEnumerator Spawn(PathContext path, Node target, Status status, bool cancellable)
		{
			CharacterInstance owner = path.Owner;
			
			yield return _hypertension.SpawnMine(path.Graph, owner, target, false, true);
			// Looks up the mine just placed at the target so a cancellable path can keep hold of
			// it.
			path.Graph.TryFindPropModule(target, out ElectricMine electricMine);
			
			if (!cancellable)
				path.Graph.RecordMisc();
			else if (!path.Graph.TrySetLatestPathFirstBoom(owner, status, electricMine))
				Debug.LogError($"{name} couldn't find path for {owner}", this);
		}
	}
}
