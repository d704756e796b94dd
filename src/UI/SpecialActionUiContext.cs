/*
 * Pairs a special action with the character that owns it, as the unit of data the special action
 * UI displays and selects. It relays update subscriptions to both parts and writes the action's
 * name into localized text. Instances are recycled through a static pool: Get or Pool take one,
 * and Free or Dispose give it back.
 */
using System;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [Serializable]
    public class SpecialActionUiContext : ISelectable, IUpdateable, IUpdateable<Action>, IPoolable, IDisposable, ILocalizable
    {
        [SerializeField] private SpecialActionProxy _sa;
        [SerializeField] private CharacterInstance _owner;

        /// <summary>
        /// Null when no action is set.
        /// </summary>
        public Sprite Sprite => _sa.Safe()?.Sprite;

        public string DisplayName => _sa.Safe()?.DisplayName;

        public SpecialActionProxy SA
        {
            get => _sa;
            set => _sa = value;
        }

        public CharacterInstance Owner
        {
            get => _owner;
            set => _owner = value;
        }

        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            // Either part may be missing, and only the parts present are subscribed, so a change
            // to either one refreshes the view.
            SA?.RegisterUpdateCallback(callback, toggle);
            Owner?.RegisterUpdateCallback(callback, toggle);
        }

        public void WriteLocalization(IFormattingInfo formattingInfo)
        {
            formattingInfo.WriteFormat(SA.Safe(), "{DisplayName}");
        }

        #region pool

        public static SpecialActionUiContext Get(out SpecialActionUiContext context)
        {
            context = StaticPooler<SpecialActionUiContext>.Get();
            return context;
        }
        
        public static SpecialActionUiContext Get()
        {
            SpecialActionUiContext context;
            return Get(out context);
        }

        /// <summary>
        /// Copies both references into a fresh pooled instance, so the copy can be freed without
        /// touching the source.
        /// </summary>
        public static SpecialActionUiContext Pool(SpecialActionUiContext source,out SpecialActionUiContext context)
        {
            Get(out context);
            context._sa = source._sa;
            context._owner = source._owner;
            return context;
        }
        
        public SpecialActionUiContext Pool(out SpecialActionUiContext context) => Pool(this, out context);
        
        public void Free() => StaticPooler.Free(this);

        public void Dispose() => Free();

        /// <summary>
        /// Clears both references so a recycled context carries nothing over from its last use.
        /// </summary>
        public void ResetElement()
        {
            _sa = null;
            _owner = null;
        }

        public void Prepare()
        {}
        
        #endregion

    }
}
