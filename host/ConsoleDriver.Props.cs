using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Props;

namespace TacticMap.Host
{
    /// <summary>
    /// What `state` and `map` tell of props, statuses, adrenaline and the aimed attack's preview.
    /// </summary>
    public partial class ConsoleDriver
    {
        /// <summary>The unit's adrenaline and its statuses, with the turns left of a timed one.</summary>
        private static string Effects(CharacterInstance unit)
        {
            var text = $" ADR {unit.Adrenaline}";
            var statuses = new Dictionary<Status, int>();
            unit.Statuses?.FillStatuses(statuses);
            if (statuses.Count > 0)
            {
                text += " statuses: " + string.Join(", ", statuses.Select(s => s.Value < 0 ? s.Key.DisplayName : $"{s.Key.DisplayName} ({s.Value} turn{(s.Value == 1 ? "" : "s")} left)"));
            }

            return text;
        }

        /// <summary>
        /// The map's mark of a prop, by what it does: an objective's prop by its tile (MapObjectiveMarks), C a
        /// destructible (the crate), M a land mine, F a flame, Q quicksand or goo, T a trampoline, o any other prop.
        /// </summary>
        private static char PropMark(Prop prop) =>
            MapObjectiveMarks.TryGetValue(prop.Tile?.name ?? "", out var mark) ? mark
            : prop.HasModule<Trampoline>() ? 'T'
            : prop.HasModule<Destructible>() ? 'C'
            : prop.HasModule<LandMine>() ? 'M'
            : prop.HasModule<Flame>() || prop.HasModule<HolyFire>() ? 'F'
            : prop.HasModule<Quicksand>() ? 'Q'
            : 'o';

        /// <summary>The marks of the objectives' props: D barrel, Y tower (y its ruins), X bomb (x defused), A antenna (a on), N tent, K crystal.</summary>
        private static readonly Dictionary<string, char> MapObjectiveMarks = new Dictionary<string, char>
        {
            { "Barrel", 'D' }, { "Tower", 'Y' }, { "Tower ruins", 'y' }, { "Bomb", 'X' }, { "Defused bomb", 'x' },
            { "Antenna", 'A' }, { "Antenna (on)", 'a' }, { "Tent", 'N' }, { "Crystal", 'K' },
        };

        /// <summary>A prop put down in play (a flame, goo, a trampoline), whose tile makes no prop of its own.</summary>
        private static bool IsTerrainAlteration(Prop prop) =>
            prop.TryGetModuleGeneric(out ITerrainAlteration _) || prop.HasModule<Trampoline>();

        /// <summary>What the prop's modules hold that changes in play (hit points, cover, turns left, a crystal's holder), as they tell it.</summary>
        private static string PropState(Prop prop)
        {
            var parts = prop.Label().Split('\n').Where(l => l.StartsWith("Cover") || l.Contains("Destructible") || l.StartsWith("Flame") || l.StartsWith("Quicksand"));
            if (prop.TryGetModule(out Trampoline trampoline))
            {
                var left = trampoline.Data.maxUses - trampoline.Data.usesCount;
                parts = parts.Append($"Trampoline: {left} use{(left == 1 ? "" : "s")} left");
            }

            if (prop.TryGetModule(out ExplorerCristal crystal) && crystal.Owner != null)
            {
                parts = parts.Append($"held by {crystal.Owner.UniqueId}");
            }

            var text = string.Join(", ", parts);
            return text.Length > 0 ? $" ({text})" : "";
        }

        /// <summary>
        /// The aimed attack's preview: each unit or destructible it would hit, the damage, what cover takes off and
        /// whether it dies.
        /// </summary>
        private string AttackPreview()
        {
            var preview = _mission.AttackPreview;
            var text = new StringBuilder();
            if (preview == null || preview.CurrentAttack == null || _mission.Flow.TacticMap == null)
            {
                return "";
            }

            void Line(string name, SEntity entity)
            {
                if (preview.IsTarget(entity) && (preview.TryGetDamage(entity, out var hit) || hit.isTarget))
                {
                    var cover = hit.damageReductionCover > 0 ? $" (cover -{hit.damageReductionCover})" : "";
                    text.AppendLine($"Preview: {name} takes {hit.damage}{cover}{(hit.willDie ? ", dies" : "")}");
                }
            }

            foreach (var unit in _mission.PlayerParty.AllInstances.Concat(_mission.EnemyParty.AllInstances).Where(u => u.Alive))
            {
                Line(unit.UniqueId, new SEntity(unit));
            }

            foreach (var miner in Miners().Where(m => m.Alive))
            {
                Line(MinerName(miner), miner);
            }

            foreach (var prop in Props())
            {
                if (prop.TryGetModule(out Destructible destructible) && destructible.CurrentHP > 0)
                {
                    Line($"{prop.Tile.name} at ({prop.Origin.Coordinates.x},{prop.Origin.Coordinates.y})", new SEntity(destructible));
                }
            }

            return text.ToString();
        }
    }
}
