/*
 * Declares only serialized and private fields: an input action with canvas groups and objects, a
 * second action with path objects, a three-value state, and a path visibility flag that starts
 * true.
 */
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.Tools.Inputs;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap {
    internal class TrailerCaptureHidePlaceholderVisuals : MonoBehaviour {
        private enum EState { Base, HideAll, ShowPath }

        public InputActionValueRef action;

        public List<CanvasGroup> groups;
        public List<GameObject> gameobjects;
        public List<GameObject> pathGameobjectsToHide;

        public InputActionValueRef pathAtion;
        public List<GameObject> paths;

        private EState _state;
        private bool _pathVisible = true;
    }
}
