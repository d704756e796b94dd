/*
 * Contract for playing a list of sprites as a coroutine animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public interface IPropAnimPlayer
    {
        IEnumerator PlayAnim(List<Sprite> animation);
    }
}
