using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// Turns a list of abilities into ability contexts (available, outside any chain, typed from
    /// the descriptions table) and shows them in the list controller.
    /// </summary>
    [AddComponentMenu("ValleLia/Abilities/AbilityListContextView")]
    public class AbilityListContextView : MonoBehaviour
    {
        [SerializeField] private AbilityDescriptionsTable _descriptionsTable;
        [SerializeField] private AbilityListUIController _listController;

        private List<AbilityContext> _contexts;
        private List<AbilityContext> Contexts => _contexts ??= new List<AbilityContext>();

        /// <summary>
        /// The contexts of the previous call go back to the pool, after the controller has let go
        /// of them; an empty list clears the view.
        /// </summary>
        public void SetItems(List<Ability> abilities)
        {
            var contexts = Contexts;
            _listController.OverrideItems(null);
            foreach (var context in contexts)
            {
                StaticPooler.Free(context);
            }
            contexts.Clear();

            foreach (var ability in abilities)
            {
                var context = AbilityContext.Get();
                context.ability = ability;
                context.available = true;
                context.requirement = null;
                context.chainType = EChainType.None;
                context.type = _descriptionsTable.GetTypeDescription(ability);
                contexts.Add(context);
            }

            _listController.OverrideItems(contexts);
        }

    }
}
