using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Weapons.Descriptions
{
    /// <summary>
    /// Writes weapon systems into description texts, each as a link keyed by its id, so the text can open the
    /// system's tooltip.
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponSystemDescriptor", menuName = "ValleLia/Weapons/Descriptions/WeaponSystemDescriptor")]
    public class WeaponSystemDescriptor : RentetorScriptableObject
    {
        /// <summary>
        /// [ID] becomes the system id, [NAME] its display name.
        /// </summary>
        [SerializeField, ContextualizedText] private string _format = "<link=\"[ID]\">[NAME]</link>";

        /// <summary>
        /// The systems, in order, joined with the separator; null systems are skipped.
        /// </summary>
        public string Contextualize(IEnumerable<WeaponSystem> systems, string separator)
        {
            using (PoolableList<string>.Pool(out var texts))
            {
                if (systems != null)
                {
                    foreach (var system in systems)
                    {
                        if (system != null)
                        {
                            texts.Add(_format.Replace("[ID]", system.UniqueId).Replace("[NAME]", system.DisplayName));
                        }
                    }
                }
                return string.Join(separator, texts);
            }
        }
    }
}
