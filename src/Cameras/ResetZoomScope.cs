/*
 * A pooled scope that saves the camera's current pixels-per-unit when Pool is called. ResetElement
 * sets the camera straight back to that saved value, so any zoom changes made in between are
 * undone.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Cameras
{
    public class ResetZoomScope : IPoolable
    {
        int PPU { get; set; }
        TacticMapCamera Camera { get; set; }
        public static ResetZoomScope Pool(TacticMapCamera camera)
        {
            var returned = StaticPooler<ResetZoomScope>.Get();
            returned.PPU = camera.CurrentPPU;
            returned.Camera = camera;
            return returned;
        }
        public void Prepare()
        {

        }
        public void ResetElement()
        {
            Camera.SetPPUImmediate(PPU, false);
        }
        public void Dispose()
        {
            StaticPooler.Free(this);
        }
    }
}
