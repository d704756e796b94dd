/*
 * Adds nothing to VehicleInstance; every behaviour is inherited unchanged.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public class ValleLiaVehicleInstance : VehicleInstance
    {
    }
}
