using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rentetor.ValleLia.TacticMap;
using TMPro;
using UnityEngine;

namespace TacticMap.Host
{
    /// <summary>
    /// The miners as the report and the map show them: their cells and hit points.
    /// </summary>
    public partial class ConsoleDriver
    {
        /// <summary>The miners the map spawned, in their list's order.</summary>
        private List<MinerInstance> Miners() => _mission.Miners != null ? _mission.Miners.GetValue.Where(m => m != null).ToList() : new List<MinerInstance>();

        /// <summary>A miner's name: its place in the list (the miners share their game object's name).</summary>
        private string MinerName(MinerInstance miner) => $"Miner {Miners().IndexOf(miner) + 1}";

        /// <summary>Each miner's line of the report: its cell and its hit points, or that it is lost.</summary>
        private void ReportMiners(StringBuilder text)
        {
            foreach (var miner in Miners())
            {
                text.AppendLine($"{MinerName(miner)} at {CellText(miner.CurrentNode)} {(miner.Alive ? $"HP {miner.HP}/{miner.MaxHP}" : "lost")}");
            }
        }

        private readonly Dictionary<TMP_Text, string> _linesShown = new Dictionary<TMP_Text, string>();
        private Transform _speechBubbles;
        private bool _speechBubblesLooked;

        /// <summary>
        /// Prints each line a speech bubble shows as it appears, with the unit it shows over: the narrator's lines play
        /// while the flow runs on, and are gone once the game waits for the player.
        /// </summary>
        private void WatchSpeech()
        {
            // The bubbles' root is a scene object: looked up once, not on every frame.
            if (!_speechBubblesLooked)
            {
                _speechBubbles = _mission.Ui.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == "SpeechBubbles");
                _speechBubblesLooked = true;
            }

            if (_speechBubbles == null)
            {
                return;
            }

            foreach (var line in _speechBubbles.GetComponentsInChildren<TMP_Text>(true).Where(t => t.name == "Line"))
            {
                var text = line.gameObject.activeInHierarchy ? line.text ?? "" : "";
                _linesShown.TryGetValue(line, out var shown);
                if (text != (shown ?? ""))
                {
                    _linesShown[line] = text;
                    if (text.Length > 0)
                    {
                        var speaker = line.transform.parent.GetComponentsInChildren<TMP_Text>(true).First(t => t.transform.parent.name == "Unit" || t.name == "Unit");
                        _output.WriteLine($"Speech over {speaker.text}: \"{text}\"");
                    }
                }
            }
        }

        /// <summary>Marks the living miners' cells W (w once lost, unless a mummy stands there).</summary>
        private void MarkMiners(Dictionary<Vector2Int, char> marks)
        {
            foreach (var miner in Miners().Where(m => m.CurrentNode != null))
            {
                marks[new Vector2Int(miner.CurrentNode.Coordinates.x, miner.CurrentNode.Coordinates.y)] = miner.Alive ? 'W' : 'w';
            }
        }
    }
}
