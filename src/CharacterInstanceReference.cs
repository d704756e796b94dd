/*
 * Defines a Unity asset that holds a CharacterInstance and forwards assignment to the base
 * Reference.
 */
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "CharacterInstanceReference", menuName = "ValleLia/TacticMap/Characters/CharacterInstanceReference")]
    public class CharacterInstanceReference : Reference<CharacterInstance>
    {
        //---------------Other methods-------------------------
        public override void SetObject(CharacterInstance obj = null)
        {
            base.SetObject(obj);
        }

        /// <summary>
        /// Runs the base InvokeOnChanged without reassigning the object, such as after the held
        /// CharacterInstance is edited in place.
        /// </summary>
        public void CallUpdateCallback()
        {
            this.InvokeOnChanged();
        }
    }
}
