using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace Rentetor.Tools.GUI.Popups
{
    /// <summary>
    /// The tooltip that shows a description. Each override that knows the description adds its section (a pooled
    /// view of the described object); then the description's items are shown in order: titles, texts and the
    /// description's own text as lines of the text, separators as empty lines, and any other kind by the first module
    /// pooler that shows it. Hiding gives every pooled section and module back.
    /// </summary>
    [AddComponentMenu("Rentetor/GUI/Popups/DescriptionPopup")]
    public class DescriptionPopup : MonoBehaviour
    {
        [SerializeField] private List<DescriptionOverridePooler> _overrides = new List<DescriptionOverridePooler>();
        [SerializeField] private List<DescriptionModulePooler> _modules = new List<DescriptionModulePooler>();
        [SerializeField] private Transform _content;
        [SerializeField] private TMP_Text _text;

        private readonly List<(DescriptionOverridePooler pooler, Component item)> _shownOverrides =
            new List<(DescriptionOverridePooler, Component)>();
        private readonly List<(DescriptionModulePooler pooler, DescriptionModule module)> _shownModules =
            new List<(DescriptionModulePooler, DescriptionModule)>();

        public void Show(Description description)
        {
            Clear();
            foreach (var pooler in _overrides)
            {
                if (pooler != null && pooler.TryShow(this, description, _content, out var item))
                {
                    _shownOverrides.Add((pooler, item));
                }
            }

            var text = new StringBuilder();
            foreach (var item in description.Items)
            {
                switch (item.type)
                {
                    case EItemType.Title:
                    case EItemType.Description:
                    case EItemType.Text:
                        AppendLine(text, item.content);
                        break;
                    case EItemType.Separator:
                        AppendLine(text, string.Empty);
                        break;
                    default:
                        ShowModule(item);
                        break;
                }
            }
            if (_text != null)
            {
                _text.text = text.ToString();
            }
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            Clear();
            gameObject.SetActive(false);
        }

        private static void AppendLine(StringBuilder text, string line)
        {
            if (text.Length > 0)
            {
                text.Append('\n');
            }
            text.Append(line);
        }

        private void ShowModule(DescriptionItem item)
        {
            foreach (var pooler in _modules)
            {
                if (pooler != null && pooler.TryShow(item, _content, out var module))
                {
                    _shownModules.Add((pooler, module));
                    return;
                }
            }
        }

        private void Clear()
        {
            foreach (var (pooler, item) in _shownOverrides)
            {
                pooler.Free(item);
            }
            _shownOverrides.Clear();
            foreach (var (pooler, module) in _shownModules)
            {
                pooler.Free(module);
            }
            _shownModules.Clear();
            if (_text != null)
            {
                _text.text = string.Empty;
            }
        }
    }
}
