/*
 * Shows a volume sprite in front of the main camera for three seconds after the Volume of an added
 * AndroidHeadphoneDetector changes, and hides it otherwise. Each frame, Update hands the camera to
 * UpdatePosition, which tracks the level, picks the sprite and places the popup.
 */
using UnityEngine;

public class VolumeController : MonoBehaviour {
    private const float showPopupTime = 3f;
    private const float popupOffsetY = 0.128f;
         
    public float popupDepth = 1.8f;

    public bool dontDestroyOnLoad = false;

    public Sprite[] sprites;

    private Transform myTransform;
    private SpriteRenderer myRenderer;
    private Transform cameraTransform;

    private AndroidHeadphoneDetector headphoneDetector;

    private double lastVolumeChange = double.NegativeInfinity;
    private float prevVolumeLevel = -1f;

    void Start() {
        if (dontDestroyOnLoad) {
            DontDestroyOnLoad(gameObject);
        }

        myTransform = transform;
        myRenderer = GetComponent<SpriteRenderer>();
        myRenderer.enabled = false;

        Material mat = new Material(myRenderer.material);
        // Render queue 5000 draws the popup after anything on lower queues.
        mat.renderQueue = 5000;
        myRenderer.material = mat;

        headphoneDetector = gameObject.AddComponent<AndroidHeadphoneDetector>();
    }


    private void Update() {
        if (cameraTransform == null) {
            cameraTransform = Camera.main.transform;
        }

        UpdatePosition(cameraTransform);
    }

    private float VolumeLevel {
        get { return headphoneDetector.Volume; }
    }

    public virtual void UpdatePosition(Transform cameraTransform) {
        // A value of -1 means no reading yet, so the first level is taken without counting as a
        // change. Because lastVolumeChange starts at negative infinity, the elapsed time is
        // infinite and the popup stays hidden.
        if (prevVolumeLevel == -1f) {
            prevVolumeLevel = VolumeLevel;
        }

        if (prevVolumeLevel != VolumeLevel) {
            prevVolumeLevel = VolumeLevel;
            lastVolumeChange = Time.time;
        }

        if (Time.time - lastVolumeChange < showPopupTime) {
            myRenderer.enabled = true;
            // Rounds volume times 15 to the nearest index: 0.5 gives 8 and 1 gives 15. An index
            // outside sprites keeps the current sprite.
            int spriteIndex = (int)(VolumeLevel * 15 + .5f);
            if (spriteIndex >= 0 && spriteIndex < sprites.Length) {
                myRenderer.sprite = sprites[spriteIndex];
            }

            if (myTransform != null && cameraTransform != null) {
                // The rotation is set first so forward and up are the camera's when the position
                // is computed.
                myTransform.rotation = cameraTransform.rotation;
                myTransform.position = cameraTransform.position + myTransform.forward * popupDepth + myTransform.up * popupOffsetY;
            }
        } else {
            GetComponent<Renderer>().enabled = false;
        }
    }
}
