using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TacticMap.Host
{
    /// <summary>
    /// The interface as the player would read it: what each active object of the UI shows, and its buttons clicked by
    /// name.
    /// </summary>
    public partial class ConsoleDriver
    {
        private static readonly Regex Tags = new Regex("</?(link|style)[^>]*>");

        /// <summary>
        /// Each active object of the UI that shows something, indented under its parents: its text, its image's sprite,
        /// a button's state, a bool target's value, a bar's fill, a world-space item's viewport position, a group's
        /// opacity, a banner's text.
        /// </summary>
        public string Ui()
        {
            var text = new StringBuilder();
            if (_mission.Ui != null)
            {
                WriteUi(_mission.Ui, 0, text);
            }

            return text.Length > 0 ? text.ToString() : "(nothing shown)" + System.Environment.NewLine;
        }

        private static bool WriteUi(Transform transform, int depth, StringBuilder text)
        {
            if (!transform.gameObject.activeInHierarchy)
            {
                return false;
            }

            var children = new StringBuilder();
            foreach (Transform child in transform)
            {
                WriteUi(child, depth + 1, children);
            }

            var shown = Shown(transform);
            if (shown.Count == 0 && children.Length == 0)
            {
                return false;
            }

            text.Append(' ', 2 * depth).Append(transform.name);
            if (shown.Count > 0)
            {
                text.Append(": ").Append(string.Join(", ", shown));
            }

            text.AppendLine().Append(children);
            return true;
        }

        /// <summary>What the object shows by itself.</summary>
        private static List<string> Shown(Transform transform)
        {
            var shown = new List<string>();
            var gameObject = transform.gameObject;
            var label = gameObject.GetComponent<TMP_Text>();
            if (label != null && label.enabled)
            {
                // A text of several lines is kept on the object's line, its breaks written \n.
                shown.Add($"\"{Tags.Replace(label.text ?? "", "").Replace("\n", "\\n")}\"");
            }

            var image = gameObject.GetComponent<Image>();
            if (image != null && image.enabled && image.sprite != null && (transform.parent == null || transform.parent.GetComponent<SpriteText>() == null))
            {
                shown.Add("image " + image.sprite.name);
            }

            var button = gameObject.GetComponent<Button>();
            if (button != null)
            {
                shown.Add(button.IsInteractable() ? "button on" : "button off");
            }

            var lButton = gameObject.GetComponent<LButton>();
            if (lButton != null)
            {
                shown.Add(lButton.Interactable ? "button on" : "button off");
            }

            var boolTarget = gameObject.GetComponent<BoolTarget>();
            if (boolTarget != null)
            {
                shown.Add("bool " + boolTarget.GetValue().ToString().ToLowerInvariant());
            }

            if (transform is RectTransform rect)
            {
                // A bar fills its parent from the left edge (a segment of it, from further right); a world-space item is
                // anchored at its viewport point.
                if (rect.anchorMin == Vector2.zero && rect.anchorMax.y == 1f && rect.anchorMax.x < 1f)
                {
                    shown.Add($"fill {rect.anchorMax.x:0.##}");
                }
                else if (rect.anchorMin.y == 0f && rect.anchorMax.y == 1f && rect.anchorMin.x > 0f && rect.anchorMin.x < rect.anchorMax.x)
                {
                    shown.Add($"fill {rect.anchorMin.x:0.##}-{rect.anchorMax.x:0.##}");
                }
                else if (rect.anchorMin == rect.anchorMax && rect.anchorMin != new Vector2(0.5f, 0.5f))
                {
                    shown.Add($"at viewport ({rect.anchorMin.x:0.##},{rect.anchorMin.y:0.##})");
                }
            }

            var group = gameObject.GetComponent<CanvasGroup>();
            if (group != null)
            {
                shown.Add($"alpha {group.alpha:0.##}");
            }

            var banner = gameObject.GetComponent<SpriteText>();
            if (banner != null)
            {
                var glyphs = transform.Cast<Transform>().Where(g => g.gameObject.activeSelf).Select(g => g.GetComponent<Image>()).ToList();
                if (glyphs.Count > 0)
                {
                    shown.Add($"banner \"{new string(glyphs.Select(g => g.enabled && g.sprite != null ? g.sprite.name[0] : ' ').ToArray())}\"");
                }
            }

            return shown;
        }

        /// <summary>
        /// Clicks the first active button of the UI whose object has the name, as the pointer would.
        /// </summary>
        public void UiClick(string name)
        {
            var target = _mission.Ui == null ? null : _mission.Ui.GetComponentsInChildren<Transform>()
                .FirstOrDefault(t => t.name == name && (t.GetComponent<Button>() != null || t.GetComponent<LButton>() != null));
            if (target == null)
            {
                _output.WriteLine($"No active button named '{name}' in the UI.");
                return;
            }

            var button = target.GetComponent<Button>();
            if (button != null)
            {
                button.OnPointerClick(new PointerEventData());
            }
            else
            {
                target.GetComponent<LButton>().Click();
            }

            RunFrames(InputFrames);
        }
    }
}
