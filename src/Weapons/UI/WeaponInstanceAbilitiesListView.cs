/*
 * Fills an ability list controller with one pooled ability context per ability of a weapon, taken
 * from the instance or from its sheet alone. The contexts list lives across calls and is released
 * before each rebuild, so the controller is emptied first.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Abilities.Descriptions;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstanceAbilitiesListView : WeaponInstanceUiElement
    {
        [SerializeField] private AbilityDescriptionsTable _descriptionsTable;
        [SerializeField] private AbilityListUIController _listController;

        [SerializeField] private bool _includeMod;

        /// <summary>
        /// Created lazily and reused, so each setup recycles the same list.
        /// </summary>
        private List<AbilityContext> Contexts => _contexts ??= new List<AbilityContext>();
        private List<AbilityContext> _contexts;

        protected override void SetUp(WeaponInstance instance)
        {
            var contexts = Contexts;

            // The controller lets go of the contexts before they are freed, so it never holds
            // contexts returned to the pool.
            _listController.OverrideItems(null);
            contexts.FreeAndClear();

            // A null weapon leaves the list empty.
            if (instance == null) return;
            using (PoolableList<Ability>.Pool(out List<Ability> list))
            {
                // _includeMod picks the instance's ability set over the sheet's.
                if (_includeMod)
                    instance.FillAbilities(list);
                else
                    instance.Sheet.FillAbilities(list);

                foreach (var ability in list)
                {
                    var context = GetContext(ability);
                    contexts.Add(context);
                }


                _listController.OverrideItems(contexts);
            }
        }

        private AbilityContext GetContext(Ability ability)
        {
            AbilityType type = _descriptionsTable.GetTypeDescription(ability);

            // Each context is marked available with no requirement and no chain before use.
            AbilityContext context = AbilityContext.Get();
            context.available = true;
            context.requirement = null;
            context.chainType = EChainType.None;
            context.ability = ability;
            context.type = type;
            // The update callback runs after every field is set, so listeners see the finished
            // context.
            context.CallUpdateCallback();

            return context;
        }
    }
}
