/*
 * Draws an IMGUI "Kill" button at a character's rendered position while admin debug mode is on,
 * and kills that character immediately when it is pressed; the button is skipped for missing, dead
 * or vehicle-riding characters.
 */
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class CharacterInstanceDebugUI : MonoBehaviour
    {
        [SerializeField] CharacterInstance _instance = default;
        [SerializeField] CharacterInstanceView _view = default;

        private void OnGUI()
        {
            if (!TacticMapAdminInterface.IsDebugActive ||
                _instance.IsNull() ||
                _instance.Vehicle.IsNotNull() ||
                !_instance.Alive)
                return;

            if (IMGUIUtility.GUIButton(_view.RendererPosition, "Kill", CameraUtility.main))
                _instance.KillImmediate(true);
        }
    }
}
