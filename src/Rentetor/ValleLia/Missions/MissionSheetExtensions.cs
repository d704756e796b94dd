namespace Rentetor.ValleLia.Missions
{
    public static class MissionSheetExtensions
    {
        /// <summary>
        /// GetFirstRoomId for callers holding the pool id in a variable they pass by reference.
        /// </summary>
        public static string GetFirstRoomId(this MissionSheet mission, ref string poolId)
        {
            return mission.GetFirstRoomId(out poolId);
        }
    }
}
