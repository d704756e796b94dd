/*
 * Wraps one Status value in a struct marked as serializable.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    [System.Serializable]
    struct SStatus
    {
        public Status status;
    }
}
