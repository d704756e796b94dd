/*
 * Looks up a status duration bonus from the table for the given user, returning 0 when the table
 * reference is missing, so callers need no null check.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public static class ApplyStatusDurationBonusTableExtensions
    {
        public static int GetDurationBonus(this ApplyStatusDurationBonusTable bonusTable, CharacterInstance user, Status status)
        {
            if (bonusTable.IsNull())
            {
                return 0;
            }

            return bonusTable.GetBonus(user, status);
        }
    }
}
