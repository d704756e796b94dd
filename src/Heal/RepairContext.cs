/*
 * A plain holder for a pending vehicle repair's target and amount. HealManager reads both, and
 * Reset() clears them to null and zero.
 */
namespace Rentetor.ValleLia.TacticMap.Heal
{
    public class RepairContext
    {
        public int RepairAmount { get; private set; }
        public VehicleInstance Target { get; private set; }
        
        public void Reset()
        {
            Target = null;
            RepairAmount = 0;
        }
        
        public void Reset(VehicleInstance target, int repairAmount)
        {
            Target = target;
            RepairAmount = repairAmount;
        }
    }
}
