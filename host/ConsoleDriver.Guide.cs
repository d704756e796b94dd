using System.Linq;
using System.Text;
using UnityEngine;

namespace TacticMap.Host
{
    /// <summary>
    /// The engine's immediate-mode GUI as the player would use it: what the last frame drew (the admin window, the
    /// debug labels and buttons over the units), and a click on a control by its label.
    /// </summary>
    public partial class ConsoleDriver
    {
        /// <summary>
        /// 'gui' lists the controls the last frame drew; 'gui LABEL' clicks the control with that label (the rest of the
        /// line), 'gui LABEL #N' the N-th of the controls that have it.
        /// </summary>
        private void Gui(string line)
        {
            var label = line.Trim().Substring(3).Trim();
            if (label.Length == 0)
            {
                _output.Write(Gui());
                return;
            }

            var index = 1;
            var hash = label.LastIndexOf(" #");
            if (hash > 0 && int.TryParse(label.Substring(hash + 2), out var n))
            {
                index = n;
                label = label.Substring(0, hash).TrimEnd();
            }

            GUIEvents.QueueClick(label, index);
            RunFrames(1);
            if (!GUIEvents.LastClickTaken)
            {
                _output.WriteLine($"(no control labelled '{label}'{(index > 1 ? $" #{index}" : "")} was drawn; 'gui' lists them)");
                return;
            }

            Settle();
            _output.Write(Report());
        }

        /// <summary>
        /// The controls of the last GUI pass, a window's content indented under it: a toggle's state, the cell a control
        /// drawn over the map stands over, a repeated label's number.
        /// </summary>
        public string Gui()
        {
            var text = new StringBuilder();
            var controls = GUIEvents.LastFrame;
            for (var i = 0; i < controls.Count; i++)
            {
                var control = controls[i];
                var shown = (control.Text ?? "").Replace("\n", " | ");
                text.Append(' ', 2 * control.Depth).Append(control.Kind).Append(" \"").Append(shown).Append('"');
                if (control.Value != null)
                {
                    text.Append(' ').Append(control.Value);
                }

                if (control.Position is Rect rect)
                {
                    var world = _mission.Camera.ScreenToWorldPoint(new Vector3((rect.xMin + rect.xMax) / 2f, Screen.height - (rect.yMin + rect.yMax) / 2f, 0f));
                    var cell = _mission.Grid.WorldToCell(new Vector3(world.x, world.y, 0f));
                    text.Append($" over ({cell.x},{cell.y})");
                }

                var same = controls.Take(i).Count(c => c.Text == control.Text);
                if (same > 0 || controls.Skip(i + 1).Any(c => c.Text == control.Text))
                {
                    text.Append(" #").Append(same + 1);
                }

                text.AppendLine();
            }

            return text.Length > 0 ? text.ToString() : "(nothing drawn)" + System.Environment.NewLine;
        }
    }
}
