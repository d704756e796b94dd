/*
 * Keeps the factory's player party locked for the life of a using block. Pool sets LockPlayerParty
 * to true. ResetElement sets it back to false and drops the factory reference, and Dispose hands
 * the scope back to StaticPooler.
 */
using System;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
    public class LockPlayerPartyScope : IDisposable, IPoolable
    {
        public CharacterInstanceFactory Factory { get; set; }

        public static LockPlayerPartyScope Pool(CharacterInstanceFactory factory)
        {
            LockPlayerPartyScope scope = StaticPooler<LockPlayerPartyScope>.Get();
            scope.Factory = factory;
            factory.LockPlayerParty = true;
            return scope;
        }
        
        public void Prepare() { }

        public void ResetElement()
        {
            Factory.LockPlayerParty = false;
            Factory = null;
        }

        public void Dispose()
        {
            StaticPooler.Free(this);
        }
    }
}
