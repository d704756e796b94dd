/*
 * Pooled per-step state for walking one straight path line: the start and next nodes, jump flags,
 * step duration, and jump height data. It is filled by GetWalkLineContext, and Dispose returns it
 * to the static pool.
 */
using System;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class WalkLineContext : IPoolable, IDisposable
    {
        public CharacterInstance owner;
        public PathContext path;
        public StraightLine line;
        public Node current;
        public Node nextNode;
        public bool jump;
        public bool jumpOver;
        public bool lastJump;
        public float duration;
        public AnimationCurve heightCurve;
        public int delta;
        public WaitForRentetorCoroutine beforeJump;
        public int waitAfterJumpEnd;
        
        public TacticMapGraph Graph => path?.Graph;
        public EDirection Direction => line?.direction ?? EDirection.None;
        /// <summary>
        /// A step counts as a jump up only when it is a jump and the next node's z is higher than
        /// the current one.
        /// </summary>
        public bool JumpUp => jump && (current.z < nextNode.z);

        /// <summary>
        /// Interpolates height between the two nodes; for example, z 2 to z 4 at lerp 0.5 gives 3.
        /// </summary>
        public float LerpElevation(float lerp)
        {
            return Mathf.Lerp(current.z, nextNode.z, lerp);
        }

        public override string ToString()
        {
            return $"{owner} {current} -> {nextNode}";
        }

        public void Prepare()
        {
            
        }

        /// <summary>
        /// Clears the per-step data so a reused instance starts without the previous step's nodes,
        /// curve or wait state.
        /// </summary>
        public void ResetElement()
        {
            path = null;
            line = null;
            current = null;
            nextNode = null;
            jump = false;
            jumpOver = false;
            lastJump = false;
            duration = 0;
            heightCurve = null;
            delta = 0;
            beforeJump = null;
            waitAfterJumpEnd = 0;
        }

        /// <summary>
        /// Disposing returns the instance to the static pool, so it must not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            StaticPooler.Free(this);
        }
    }
}
