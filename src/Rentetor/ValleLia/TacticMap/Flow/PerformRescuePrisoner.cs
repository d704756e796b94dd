using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    /// <summary>
    /// Frees the prisoner on the selected node: the selected unit spends its interaction and turns to the prisoner,
    /// which is rescued at once (it no longer blocks its node and counts as freed), then plays its liberation and
    /// teleports away.
    /// </summary>
    public class PerformRescuePrisoner : BasePerformRescuePrisoner
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private NodeReference _selectedNode;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private Values.BoolValue _consumeActionPoint;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _teleportSfx;

        /// <summary>
        /// With unitAnims, the unit plays its interaction animation alongside the rescue.
        /// </summary>
        public override IEnumerator Run(CharacterInstance unit, PrisonerInstance prisoner, bool unitAnims)
        {
            EDirection direction = unit.CurrentNode.DirectionToNotAligned(prisoner.CurrentNode);
            if (_consumeActionPoint.GetValue)
            {
                unit.ConsumeInteract();
            }

            WaitForRentetorCoroutine unitAnimation = unitAnims ? CoroutineHelper.StartCoroutine(unit.View.ActivateInteractible(direction)) : null;
            yield return prisoner.Rescue(direction.Reverse(), _audioPlayer, _teleportSfx);
            yield return unitAnimation;
        }

        protected override IEnumerator GetRun()
        {
            CharacterInstance unit = _selectedCharacter.Object;
            Node node = _selectedNode.SafeGetObject();
            _selectedNode.SafeSetObject(null);
            if (!_flow.TacticMap.TryFindPrisoner(node, out PrisonerInstance prisoner))
            {
                Debug.LogError($"Cannot find a prisoner on the node {node} for \"{this}\".", this);
                yield break;
            }

            yield return Run(unit, prisoner, true);
        }
    }
}
