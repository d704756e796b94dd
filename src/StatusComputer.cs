/*
 * Base for assets that react when a status is added to or removed from a character. Callers use
 * the public AddStatus and RemoveStatus, which forward unchanged to the protected Add and Remove
 * each subclass implements. Each subclass decides for itself which statuses it handles.
 */
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public abstract class StatusComputer : RentetorScriptableObject
    {
        public void AddStatus(CharacterInstance characterInstance, Status status)
        {
            Add(characterInstance, status);
        }

        public void RemoveStatus(CharacterInstance characterInstance, Status status)
        {
            Remove(characterInstance, status);
        }

        protected abstract void Add(CharacterInstance characterInstance, Status status);
        protected abstract void Remove(CharacterInstance characterInstance, Status status);
    }
}
