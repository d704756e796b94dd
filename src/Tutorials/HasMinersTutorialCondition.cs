/*
 * Tutorial condition whose Compute publishes a reusable nested provider through a shared rect
 * provider reference; that provider frames one living miner on screen. The reference is cleared at
 * the start of each evaluation and set again only on success, so a failed evaluation leaves it
 * empty.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Tutorials;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Tutorials
{
    [CreateAssetMenu(fileName = "HasMinersTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/HasMinersTutorialCondition")]
    internal class HasMinersTutorialCondition : TutorialCondition
    {
        [SerializeField] private Flow.TacticMapFlowManager _flow;
        [SerializeField] private RectProviderReference _rectProvider;
        
        private MinersRectProvider _provider;
        private MinersRectProvider Provider => _provider ?? (_provider = new MinersRectProvider());

        /// <summary>
        /// Picks among the alive miners the one whose elevated node position is farthest from the
        /// barycentre of all graph nodes, then publishes its rect.
        /// </summary>
        protected override bool Compute()
        {
            _rectProvider.SetObject(null);
            TacticMapGraph map = _flow?.TacticMap;
            if (map == null || map.Miners.IsNullOrEmpty())
                return false;

            // Squared distances are compared, which keeps the same order as real distances without
            // square roots. Example: with miners at squared distances 9 and 16 from the
            // barycentre, the one at 16 wins. On a tie the earlier miner in the list is kept,
            // because the comparison is strict.
            Vector3 barycentre = map.NavigationGraph.Nodes.Barycentre();
            // Starts at float.MinValue so the first alive miner is always taken.
            float maxDinstanceSqr = float.MinValue;
            MinerInstance mostExternalMiner = null;

            foreach (MinerInstance miner in map.Miners)
                if (miner.Alive)
                {
                    Vector3 directionToBarycenter = miner.CurrentNode.ElevatedPosition - barycentre;
                    float distanceSqr = directionToBarycenter.sqrMagnitude;
                    if (distanceSqr > maxDinstanceSqr)
                    {
                        maxDinstanceSqr = distanceSqr;
                        mostExternalMiner = miner;
                    }
                }

            // Still null when every miner is dead, since only living miners are considered.
            if (mostExternalMiner.IsNull())
                return false;

            Provider.Miner = mostExternalMiner;
            _rectProvider.SetObject(Provider);

            return true;
        }

        /// <summary>
        /// Computes the chosen miner's screen rect from its current node. The screen area comes
        /// from the ScreenRect provider when one is set and succeeds, otherwise from the device
        /// safe area. A dead or missing miner gives Rect.zero and false, so a miner that dies after
        /// being published stops being framed.
        /// </summary>
        private class MinersRectProvider : IRectProvider
        {
            [SerializeField] private IRectProvider _screen;
            [SerializeField] private MinerInstance _miner;

            public IRectProvider ScreenRect { get => _screen; set => _screen = value; }
            public MinerInstance Miner { get => _miner; set => _miner = value; }

            public bool TryGetWorldRect(out Rect rect)
            {
                if (_miner == null || !_miner.Alive)
                {
                    rect = Rect.zero;
                    return false;
                }

                Rect screen;
                if (ScreenRect is null || !ScreenRect.TryGetWorldRect(out screen))
                    screen = Screen.safeArea;

                Camera camera = CameraUtility.main;
                rect = Miner.CurrentNode.GetScreenPositionRect(camera, screen);
                return true;
            }
        }
    }
}
