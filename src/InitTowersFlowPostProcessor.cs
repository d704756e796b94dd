/*
 * Reveals every tower that is still hidden, one at a time. Before each reveal the camera focuses
 * on the tower, a rising sound plays at once and an opening sound plays after a delay. PostProcess
 * pools the tower list and returns false, freeing the pool, when every tower is already revealed.
 * Otherwise it hands the pool to the routine, which disposes it when done.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "InitTowersFlowPostProcessor", menuName = "ValleLia/TacticMap/FlowPostProcess/InitTowersFlowPostProcessor")]
    public class InitTowersFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private Vector2 _cameraOffset;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _upwardSfx;
        [SerializeField] private AudioEvent _openSfx;
        [SerializeField] private float _openSfxDelay;
        
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            PoolableList<Tower> towers = _flow.TacticMap.PoolPropModules<Tower>();
            postProcess = null;
            foreach (Tower tower in towers.List)
            {
                if (tower.Revealed == false)
                {
                    // The pool is not freed on this path. Ownership passes to the routine, whose
                    // using block releases it.
                    postProcess = PostProcess(towers);
                    return true;
                }
            }
            towers.Free();
            return false;
        }

        private IEnumerator PostProcess(PoolableList<Tower> towers)
        {
            using(towers)
            {
                foreach (Tower tower in towers.List)
                {
                    if (tower.Revealed == false)
                    {
                        yield return _flow.FocusNode(tower.Origin, _cameraOffset);
                        _audioPlayer.Play(_upwardSfx, tower.Origin.ElevatedPosition);
                        // The opening sound is scheduled with _openSfxDelay at the tower's
                        // elevated position, so it plays after the rising sound while the reveal
                        // runs.
                        _audioPlayer.Play(_openSfx, (Transform)null, tower.Origin.ElevatedPosition, _openSfxDelay, null);
                        yield return tower.Reveal();
                    }
                }
            }
        }
    }
}
