/*
 * Damage computer asset for targets that are destructibles with a communications tent module. It
 * counts the props on the map that use the activated antenna tile. It then sets the Surge damage
 * reduction to that count multiplied by the per-antenna bonus.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.TacticMap.Props;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    [CreateAssetMenu(fileName = nameof(CommunicationsTentSurgeDamageComputer), menuName = "ValleLia/TacticMap/Damage/" + nameof(CommunicationsTentSurgeDamageComputer))]
    internal class CommunicationsTentSurgeDamageComputer : DamageComputer
    {
        [SerializeField]
        private int _surgeBonusByActivatedAntenna = 1;
        [SerializeField]
        private AssetReferenceT<MsTile> _activatedAntennaRef;

        protected override void Compute(DamageContext context)
        {
            var target = context.CurrentTarget;

            if(target.Destructible != null && target.Destructible.TryGetModule(out CommunicationsTent tent))
            {
                // The tile asset is loaded synchronously and released after counting. Example:
                // three activated antennas with the default bonus of 1 give a surge of 3.
                var activatedAntenna = Addressables.LoadAssetAsync<MsTile>(_activatedAntennaRef);
                activatedAntenna.WaitForCompletion();
                using (context.TacticMap.PoolPropsWithTile(activatedAntenna.Result, out var activeAntennaList))
                {
                    int surge = activeAntennaList.Count * _surgeBonusByActivatedAntenna;
                    context.SetDamageReduction(EDamageReductionType.Surge, surge);
                }
                Addressables.Release(activatedAntenna);
            }
        }
    }
}
