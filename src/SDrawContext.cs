/*
 * Bundles the four flags that tell tactic map painters which kind of preview is being drawn, with
 * shared presets for the common combinations.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public struct SDrawContext
    {
        //=====Fields=====
        public bool isPath;
        public bool isAttack;
        public bool isSpecialAction;
        /// <summary>
        /// clearAttack is not part of IsIdle, so Null still counts as idle while asking for attacks
        /// to be cleared.
        /// </summary>
        public bool clearAttack;

        public static SDrawContext Null = new SDrawContext(false, false, false, true);
        public static SDrawContext BasePath = new SDrawContext(true, false, false, true);
        public static SDrawContext BaseAttack = new SDrawContext(false, true, false, true);
        public static SDrawContext SpecialAction = new SDrawContext(false, false, true, true);
        public static SDrawContext SpecialActionPath = new SDrawContext(true, false, true, true);
        public static SDrawContext SpecialActionAttack = new SDrawContext(false, true, true, true);
        /// <summary>
        /// This preset matches SpecialActionAttack except that clearAttack is false; TacticMapView
        /// picks it when the attack preview must be kept.
        /// </summary>
        public static SDrawContext SpecialActionAttackNoClear = new SDrawContext(false, true, true, false);

        //=====Properties=====
        public bool IsIdle => !isPath && !isAttack && !isSpecialAction;

        //=====Methods=====
        public SDrawContext(bool path, bool attack, bool specialAction, bool clearAttack)
        {
            isPath = path;
            isAttack = attack;
            isSpecialAction = specialAction;
            this.clearAttack = clearAttack;
        }
    }
}
