/*
 * Each frame, renders through a hidden 10×10 camera at the main camera's position using a
 * replacement shader, reads the result back to the CPU, decodes the center pixel into a number and
 * writes it to depthText. Awake builds the render texture, the readback texture and the camera,
 * and must succeed before OnPreRender can work. OnPreRender publishes the decode factors as global
 * shader vectors, renders, reads back and decodes.
 */
using UnityEngine;

namespace Galtenor.Tools
{
    public class DepthAnalyzer : MonoBehaviour
    {
        public Shader replacementShader;
        public TextMesh depthText;

        private int depthCamWidth = 10;
        private int depthCamHeight = 10;
        private int readPixelIndex;
        /// <summary>
        /// These are successive powers of 255 (255² = 65025, 255³ = 16581375); Awake scales them by
        /// 0.01 and stores their reciprocals in fracsInv.
        /// </summary>
        private Vector4 fracs = new Vector4(1f, 255, 65025, 16581375.0f);
        private Vector4 fracsInv;

        private Camera depthCamera;
        private RenderTexture renderTexture;
        private Texture2D readTexture;
        private Rect readRect;


        void Awake()
        {
            var depthCamSize = new Vector2(depthCamWidth, depthCamHeight);
            readRect = new Rect(Vector2.zero, depthCamSize);
            // With a 10×10 target this is 10 * 5 + 5 = 55, the pixel at row 5, column 5, near the
            // center.
            readPixelIndex = depthCamWidth * (depthCamHeight / 2) + depthCamWidth / 2;

            fracs *= 0.01f;
            // After scaling, fracs is (0.01, 2.55, 650.25, 165813.75), so fracsInv is about (100,
            // 0.392, 0.00154, 0.00000603).
            fracsInv = new Vector4(1f / fracs.x, 1f / fracs.y, 1f / fracs.z, 1f / fracs.w);

            renderTexture = new RenderTexture(depthCamWidth, depthCamHeight, 16, RenderTextureFormat.ARGB32);
            // On failure the component disables itself and returns before the readback texture and
            // camera exist.
            if (!renderTexture.Create())
            {
                Debug.LogError("[DepthAnalyzer] Can't create RenderTexture of desired format / size");
                enabled = false;
                return;
            }

            readTexture = new Texture2D(depthCamWidth, depthCamHeight, TextureFormat.ARGB32, false);

            var mainCam = Camera.main;
            var depthCamObject = new GameObject("DepthCam");
            depthCamObject.transform.SetParent(mainCam.transform, false);
            depthCamObject.transform.localPosition = Vector3.zero;
            depthCamObject.transform.localRotation = Quaternion.identity;
            depthCamera = depthCamObject.AddComponent<Camera>();
            // The camera is not enabled, so it draws only when RenderWithShader runs in
            // OnPreRender.
            depthCamera.enabled = false;
            depthCamera.CopyFrom(mainCam);
            var screenSize = mainCam.pixelRect.size;
            // Centers the 10×10 rect on the main camera's viewport; on a 1920×1080 view its corner
            // lands at (955, 535).
            depthCamera.pixelRect = new Rect((screenSize - depthCamSize) * 0.5f, depthCamSize);
            depthCamera.targetTexture = renderTexture;
            // Only depth is cleared, so any color the replacement shader does not write stays from
            // the previous render.
            depthCamera.clearFlags = CameraClearFlags.Depth;
        }


        void OnPreRender()
        {
            Shader.SetGlobalVector("_Fracs", fracs);
            Shader.SetGlobalVector("_Fracs_Inv", fracsInv);
            depthCamera.RenderWithShader(replacementShader, null);
            RenderTexture.active = renderTexture;
            // ReadPixels copies from RenderTexture.active, which is why active is swapped around
            // this call. GetPixels32 then reads the CPU copy that ReadPixels filled, so no Apply
            // is needed.
            readTexture.ReadPixels(readRect, 0, 0);
            RenderTexture.active = null;
            var pixels = readTexture.GetPixels32();
            // A pixel with r = 255 and g, b, a = 0 decodes to 1 * 100 = 100, and one step of g
            // adds 0.392 / 255, about 0.0015.
            var encodedDepthPixel = pixels[readPixelIndex];
            // Color32 channels are 0..255 bytes, not 0..1, so they are scaled to 0..1 before the
            // dot product with fracsInv.
            var unity_depth = Vector4.Dot(new Vector4(encodedDepthPixel.r, encodedDepthPixel.g, encodedDepthPixel.b, encodedDepthPixel.a) / 255f, fracsInv) * 1;

            depthText.text = "Depth: " + unity_depth;
        }
    }
}
