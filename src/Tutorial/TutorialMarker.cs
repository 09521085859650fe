/*
 * Describes where the tutorial ring marker should go: either a fixed position and rotation, or the
 * live marker position and rotation of a single highlight.
 */
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Tutorial {

    public struct TutorialMarker {

        private readonly Vector3 position;
        private readonly Quaternion rotation;
        private readonly bool trackHighlight;

        /// <summary>
        /// The default arguments give a zero scale and an all-zero quaternion, not identity. The
        /// rings then shrink toward zero scale when no scale is passed.
        /// </summary>
        public TutorialMarker(TutorialHighlight[] highlights, Vector3 position, Vector3 scale = new Vector3(), Quaternion rotation = new Quaternion()) {
            this.position = position;
            this.rotation = rotation;
            trackHighlight = false;

            Scale = scale;
            Highlights = highlights;
        }

        /// <summary>
        /// Follows the given highlight: Position and Rotation read Highlights[0] instead of the
        /// stored fields.
        /// </summary>
        public TutorialMarker(TutorialHighlight highlight, Vector3 scale = new Vector3()) {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            trackHighlight = false;
            
            Scale = scale;
            Highlights = new[] { highlight };
            this.trackHighlight = true;
        }

        public Vector3 Scale { get; private set; }

        public TutorialHighlight[] Highlights { get; private set; }

        /// <summary>
        /// Read on every access, so a moving highlight is followed frame by frame.
        /// </summary>
        public Vector3 Position {
            get { return trackHighlight ? Highlights[0].MarkerPosition : position; }
        }

        public Quaternion Rotation {
            get { return trackHighlight ? Highlights[0].MarkerRotation : rotation; }
        }
    }
}
