/*
 * Delegate type that gives an attack context an integer score.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public delegate int AttackScorer(AttackContext attack);
}
