/*
 * Draws the same area-of-effect preview as NanitesCloudAoePreview, with no changes.
 */
namespace Rentetor.ValleLia.TacticMap
{
    internal class VigilanceAoePreview : NanitesCloudAoePreview
    {
    }
}
