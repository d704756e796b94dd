/*
 * Blocks the flow manager's reveal post-processing while a pooled scope is alive: Pool takes a
 * scope from StaticPooler and calls BlockRevealPostProcess(true), and Dispose puts it back and
 * calls BlockRevealPostProcess(false), so it fits a using block.
 */
using System;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class BlockRevealPostProcessScope : IPoolable, IDisposable
    {
        private TacticMapFlowManager Flow { get; set; }
        
        public static BlockRevealPostProcessScope Pool(TacticMapFlowManager flow)
        {
            var scope = StaticPooler<BlockRevealPostProcessScope>.Get();
            scope.Flow = flow;
            
            // A null flow is allowed: the scope is still handed out, but nothing is blocked or
            // unblocked.
            if (flow.IsNotNull())
                flow.BlockRevealPostProcess(true);
            
            return scope;
        }

        public void Prepare() { }
        public void ResetElement() { }
        public void Dispose()
        {
            StaticPooler.Free(this);
            
            if (Flow.IsNotNull())
                Flow.BlockRevealPostProcess(false);
        }
    }
}
