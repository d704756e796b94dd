using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap.Props
{
    /// <summary>
    /// This class is responsible for the DeathRaySplitter props beheavior and informations.
    /// </summary>
    public class DeathRaySplitter : PropModule
    {
        private List<Node> _coveredNodes;

        /// <summary>
        /// Donne la liste des nodes couvertes par le DeathRaySplitter
        /// </summary>
        public DeathRaySplitter(List<Node> covered)
        {
            // The list is kept by reference, not copied, so later changes by the caller show up
            // here.
            _coveredNodes = covered;
        }

        /// <summary>
        /// Est-ce que la node candidate est couverte par le DeathRaySplitter ?
        /// </summary>
        /// <param name="candidate"></param>
        /// <returns></returns>
        public bool IsCovered(Node candidate)
        {
            // A linear search over the covered list; a null or empty list means no tile is
            // covered.
            return _coveredNodes.Contains(candidate);
        }

        /// <summary>
        /// Renvoie les nodes couvertes par le DeathRaySplitter
        /// </summary>
        /// <param name="nodes"></param>
        public void FillCoveredNodes(List<Node> nodes)
        {
            // Appends without clearing, so the caller's list keeps whatever it already held.
            nodes.AddRange(_coveredNodes);
        }

        /// <summary>
        /// Renvoies une copie de la liste des nodes couvertes par le DeathRaySplitter
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public PoolableList<Node> PoolCoveredNodes(out List<Node> nodes)
        {
            // The returned poolable must be disposed by the caller to give the pooled copy back.
            return _coveredNodes.Pool(out nodes);
        }

        /// <summary>
        /// Recréé le contenu de la liste des nodes couvertes avec les nodes de la liste newCovered
        /// </summary>
        /// <param name="newCovered"></param>
        internal void ResetCoveredNodes(List<Node> newCovered)
        {
            // Changes the shared list in place, so anyone holding it from the constructor sees the
            // new nodes.
            _coveredNodes.Synchronize(newCovered);
        }

        public override string ToString()
        {
            return "Death Ray Splitter";
        }
    }
}
