using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rentetor.Tools.GUI;
using Rentetor.ValleLia.TacticMap.Cameras;
using UnityEngine;
using UnityEngine.UI;

namespace TacticMap.Host
{
    /// <summary>
    /// The camera as the player moves it (the scroll wheel's zoom, the stick's pan) and where it looks; and the banners
    /// the player sees come and go while frames run.
    /// </summary>
    public partial class ConsoleDriver
    {
        /// <summary>How long a pan holds the camera stick: a second.</summary>
        private const int PanFrames = 60;

        private readonly Dictionary<SpriteText, string> _bannersShown = new Dictionary<SpriteText, string>();
        private List<SpriteText> _banners;

        private TacticMapCamera Rig => _mission.TilemapGraph.Camera;

        /// <summary>The commands of the camera: zoom in|out, pan DX DY, camera.</summary>
        private void CameraCommand(string command, string[] words)
        {
            switch (command)
            {
                case "zoom":
                    if (words.Length < 2 || words[1] != "in" && words[1] != "out")
                    {
                        _output.WriteLine("zoom needs a way: zoom in|out");
                        return;
                    }
                    Zoom(words[1] == "in");
                    break;
                case "pan":
                    if (words.Length < 3 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dx)
                        || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var dy))
                    {
                        _output.WriteLine("pan needs a move: pan DX DY");
                        return;
                    }
                    Pan(new Vector2(dx, dy));
                    break;
            }

            _output.WriteLine(CameraReport());
        }

        /// <summary>
        /// The rig's position (and the map cell under it), where it is heading when it moves, and the pixels per unit.
        /// </summary>
        public string CameraReport()
        {
            var rig = Rig;
            string At(Vector3 position)
            {
                var cell = _mission.Grid.WorldToCell(position);
                return $"({position.x:0.##},{position.y:0.##}) over cell ({cell.x},{cell.y})";
            }

            var target = rig.HasMoveTarget ? "heading to " + At(Internal<Vector3>(rig, "TargetPosition")) : "at rest";
            return $"Camera: rig at {At(rig.transform.position)}, {target}; {rig.CurrentPPU} pixels per unit";
        }

        /// <summary>One notch of the scroll wheel (the camera's zoom action), then the frames until the zoom is done.</summary>
        public void Zoom(bool zoomIn)
        {
            var scroll = _mission.Actions["ScrollZoom"];
            scroll.SetValue(zoomIn ? 1f : -1f);
            RunFrames(1);
            scroll.SetValue(0f);
            SettleCamera();
        }

        /// <summary>Holds the camera's move stick at the direction for a second, then lets the camera come to rest.</summary>
        public void Pan(Vector2 move)
        {
            var stick = _mission.Actions["CameraMove"];
            stick.SetValue(move);
            RunFrames(PanFrames);
            stick.SetValue(Vector2.zero);
            SettleCamera();
        }

        /// <summary>Runs frames until the camera has reached its target: no move pending and the zoom at its step.</summary>
        public void SettleCamera()
        {
            var rig = Rig;
            for (int i = 0; i < MaxSettleFrames && (rig.HasMoveTarget || rig.CurrentPPU != rig.Get<int>("_targetPPU")); i++)
            {
                Aim();
                EngineLoop.RunFrame();
                WatchBanners();
            }
        }

        /// <summary>
        /// Prints each banner as it appears (a turn's, the mission's end): a banner shows only while the flow runs on,
        /// and is gone once the game waits for the player.
        /// </summary>
        private void WatchBanners()
        {
            if (_mission.Ui == null)
            {
                return;
            }

            // The banners are scene objects under the UI; the pooled texts (damage numbers...) are not among them.
            WatchSpeech();
            _banners ??= _mission.Ui.GetComponentsInChildren<SpriteText>(true).ToList();
            foreach (var banner in _banners)
            {
                var glyphs = banner.transform.Cast<Transform>().Where(g => g.gameObject.activeSelf).Select(g => g.GetComponent<Image>()).ToList();
                var text = banner.gameObject.activeInHierarchy
                    ? new string(glyphs.Select(g => g.enabled && g.sprite != null ? g.sprite.name[0] : ' ').ToArray())
                    : "";
                _bannersShown.TryGetValue(banner, out var shown);
                if (text != (shown ?? ""))
                {
                    _bannersShown[banner] = text;
                    if (text.Length > 0)
                    {
                        _output.WriteLine($"Banner: \"{text}\"");
                    }
                }
            }
        }
    }
}
