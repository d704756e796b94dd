/*
 * Tracks revealed tactic map rooms, pairing each room with its mission path entry and with the
 * room it was added from. Add and Remove keep these collections in step, and removing a room also
 * undoes the from room's unlock and transition toward it.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Missions;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class RevealedRoomsContext
    {
        private List<TacticMapRoom> _revealedRooms;
        private List<MissionPathEntry> _rooms;
        private Dictionary<TacticMapRoom, MissionPathEntry> _entries;
        private Dictionary<TacticMapRoom, TacticMapRoom> _froms;
        
        /// <summary>
        /// Each collection is created lazily on first access, with capacity 10.
        /// </summary>
        public List<TacticMapRoom> RevealedRooms => _revealedRooms ?? (_revealedRooms = new List<TacticMapRoom>(10));
        public List<MissionPathEntry> Rooms => _rooms ?? (_rooms = new List<MissionPathEntry>(10));
        public Dictionary<TacticMapRoom, MissionPathEntry> Entries => _entries ?? (_entries = new Dictionary<TacticMapRoom, MissionPathEntry>(10));
        private Dictionary<TacticMapRoom, TacticMapRoom> Froms => _froms ?? (_froms = new Dictionary<TacticMapRoom, TacticMapRoom>(10));

        public void Clear()
        {
            // Each room is reset while it is still listed; clearing the list first would leave
            // nothing to iterate.
            foreach (TacticMapRoom room in RevealedRooms)
            {
                room.Clear();
            }

            RevealedRooms.Clear();
            Rooms.Clear();
            Entries.Clear();
            Froms.Clear();
        }

        public void Add(TacticMapRoom room, MissionPathEntry entry, TacticMapRoom from)
        {
            // A duplicate is logged with the room as context and ignored, so its first entry and
            // from room stay in place.
            if (RevealedRooms.Contains(room))
            {
                Debug.LogError("Duplicated room! " + room.Id, room);
                return;
            }
            
            RevealedRooms.Add(room);
            Rooms.Add(entry);

            Entries[room] = entry;
            Froms[room] = from;
        }

        public void Remove(TacticMapRoom room)
        {
            RevealedRooms.Remove(room);
            // Only a room with an entry is unwound: the entry is flagged removed, and a non-null
            // from room cancels the unlock in the entry's direction and drops that transition from
            // its own entry.
            if (Entries.TryGetValue(room, out MissionPathEntry entry))
            {
                entry.removed = true;
                Entries.Remove(room);
                if (Froms.TryGetValue(room, out TacticMapRoom mom) && mom != null)
                {
                    mom.CancelUnlock(entry.direction);

                    if (Entries.TryGetValue(mom, out MissionPathEntry momEntry) && momEntry is { })
                    {
                        momEntry.RemoveTransition(entry.direction);
                    }
                }
                Froms.Remove(room);
            }
        }
        
        
        public TacticMapRoom GetRoom(MissionPathEntry entry)
        {
            // This is a linear scan of Entries using ==, which returns the first matching room, or
            // null if none matches.
            foreach (KeyValuePair<TacticMapRoom, MissionPathEntry> kv in Entries)
            {
                if (kv.Value == entry)
                    return kv.Key;
            }
            return null;
        }

        public bool TryGetRoom(MissionPathEntry entry, out TacticMapRoom room)
        {
            room = GetRoom(entry);
            return room.IsNotNull();
        }

        public bool TryGetEntry(TacticMapRoom room, out MissionPathEntry entry)
        {
            return Entries.TryGetValue(room, out entry);
        }
    }
}
