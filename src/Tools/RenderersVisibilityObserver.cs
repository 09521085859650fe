/*
 * Attaches an RdrObs observer in Awake to every Renderer found in the scene. Each observer builds
 * its object's full hierarchy path in Start and reports visibility changes to this host. The host
 * shows the latest renderer to appear and the latest to disappear in a TextMesh, sized over a
 * background. Renderers created after Awake get no observer. It can also disable every Animation
 * and Animator found at Awake.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

using Galtenor.Primitives;

namespace Galtenor.Tools
{
    public class RenderersVisibilityObserver : MonoBehaviour
    {
        public TextMesh logText;
        public Transform background;

        public bool disableAllAnimations;

        private Renderer logTextRdr;

        /// <summary>
        /// Slot 0 holds the name of the last renderer that became visible, and slot 1 the last that
        /// became invisible.
        /// </summary>
        private string[] lastRdrs = new string[2];

        void Awake()
        {
            Renderer[] rdrs = GameObject.FindObjectsOfType<Renderer>();
            foreach (Renderer rdr in rdrs)
            {
                rdr.gameObject.AddComponent<RdrObs>().host = this;
            }

            logTextRdr = logText.GetComponent<Renderer>();
            
            if (disableAllAnimations)
            {
                Animation[] anims = FindObjectsOfType<Animation>();
                foreach (Animation anim in anims)
                {
                    anim.enabled = false;
                }
                
                Animator[] anims2 = FindObjectsOfType<Animator>();
                foreach (Animator anim2 in anims2)
                {
                    anim2.enabled = false;
                }
            }
        }

        void OnVisibilityChanged(RdrObs rdrObs, string name, bool visible)
        {
            int which = visible ? 0 : 1;
            lastRdrs[which] = name;
            logText.text = string.Format("+ {0}\n- {1}", lastRdrs[0], lastRdrs[1]);
            // World rotation is reset before reading bounds, so the bounds size matches the text's
            // own width and height.
            logText.transform.rotation = Quaternion.identity;

            Vector3 size = logTextRdr.bounds.size;
            // The background is stretched on X and Y to the text's world-space bounds size.
            background.localScale = new Vector3(size.x, size.y, 1.0f);
            logText.transform.localRotation = Quaternion.identity;
        }

        class RdrObs : MonoBehaviour
        {
            void Start()
            {
                // These buffers are static and shared by every observer. They are cleared here
                // before each use.
                list.Clear();
                sb.Length = 0;
                for (Transform cur = transform; cur != null; cur = cur.parent)
                {
                    list.Add(cur.name);
                }
                // The parents were collected leaf first, so this walks them in reverse to produce
                // a root-first path such as Root/Child/Leaf.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    sb.Append(list[i]);
                    sb.Append("/");
                }
                // Removes the trailing slash. The loop always adds at least this object's own
                // name, so there is one to remove.
                sb.Length--;
                hierarchyName = sb.ToString();

                rdr = GetComponent<Renderer>();
            }

            void OnBecameVisible()
            {
                // Events from disabled renderers, or from an observer with no host, are ignored.
                if (rdr.enabled && host != null)
                {
                    host.OnVisibilityChanged(this, hierarchyName, true);
                }
            }

            void OnBecameInvisible()
            {
                if (rdr.enabled && host != null)
                {
                    host.OnVisibilityChanged(this, hierarchyName, false);
                }
            }

            public RenderersVisibilityObserver host;
            private string hierarchyName;
            private Renderer rdr;

            private static StringBuilder sb = new StringBuilder(1024);
            private static FastList<string> list = new FastList<string>(16);
        }
    }
}
