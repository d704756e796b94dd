/*
 * Records which character used the crystal last: Run sets the owner and returns a null enumerator.
 * Only the owner's unique id is saved, and Restore looks that id up on the graph to get the
 * character back.
 */
using System;
using System.Collections;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [Serializable]
    public struct ExplorerCristalData
    {
        public string owner;
        
        public ExplorerCristalData(ExplorerCristal explorerCristal)
        {
            this.owner = explorerCristal.Owner?.UniqueId;
        }
    }
    
    public class ExplorerCristal : PropModule, IInteractible
    {
        private CharacterInstance _owner;
        
        public CharacterInstance Owner => _owner;

        public IEnumerator Run(InteractibleContext context)
        {
            _owner = context.User;
            return null;
        }
        public void Restore(TacticMapGraph graph, ExplorerCristalData explorerCristal)
        {
            graph.TryGetCharacter(explorerCristal.owner, out _owner);
        }
        public override string ToString() => $"ExplorerCristal";

        protected override void OnFallback(Prop fallbackProp)
        {
            // This module is added to the prop's fallback unless the fallback already carries this
            // same instance, so ownership outlives the prop's replacement.
            if(fallbackProp.TryGetModule(out ExplorerCristal cristal) == false || cristal != this)
            {
                _prop.Fallback.AddModule(this);
            }
        }
    }
}
