using System;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.ValleLia.Abilities.Descriptions;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// An ability as an ability view shows it: its type, its place in a dependency chain and
    /// whether it is available. Pooled through Get; views are told of changes through
    /// CallUpdateCallback.
    /// </summary>
    public class AbilityContext : IPoolable, IUpdateable, IUpdateable<Action>
    {
        public Ability ability;
        public bool available;
        /// <summary>
        /// The ability that has to be had first, if any.
        /// </summary>
        public Ability requirement;
        public EChainType chainType;
        public AbilityType type;

        private Action _onUpdatedCallback;

        /// <summary>
        /// A context from the pool; give it back with StaticPooler.Free.
        /// </summary>
        public static AbilityContext Get() => StaticPooler<AbilityContext>.Get();

        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            if (toggle)
            {
                _onUpdatedCallback += callback;
            }
            else
            {
                _onUpdatedCallback -= callback;
            }
        }

        public void CallUpdateCallback()
        {
            _onUpdatedCallback?.Invoke();
        }

        public override string ToString() => ability != null ? ability.ToString() : "No ability";

        #region IPoolable

        public void Prepare()
        {
        }

        public void ResetElement()
        {
            ability = null;
            available = false;
            requirement = null;
            chainType = default;
            type = null;
            _onUpdatedCallback = null;
        }

        #endregion
    }
}
