/*
 * Measures frames per second into a ring buffer and draws it as an immediate-mode GL chart after
 * the attached camera renders. Every measureInterval seconds of real time, Update stores the rate
 * at bufferOffset and advances it, so bufferOffset names the slot written next, which holds the
 * oldest sample. OnPostRender reads the buffer from that oldest sample forward. It draws an
 * optional background quad, the axes, ticks at 30 and 60 fps and a line coloured per sample. The
 * chart is drawn either in screen pixels or in 3D space, optionally following the camera.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class FpsChart: MonoBehaviour
{
    const float drawZ = 0.0f;
    [Header("Layout 3d")]
    public bool drawIn3d;
    [Header("Size")]
    public Vector2 pixelSize = new Vector2(200, 100);
    public float markHalfSize = 2.5f;
    [Header("Layout 2d")]
    public Vector2 screenPosition = new Vector2(10, 10);
    public Vector3 position3d = new Vector3(0, 0, 10);
    public Vector3 scale3d = new Vector2(0.1f, 0.1f);
    public bool alwaysInFront=true;
    public float maxFpsLine = 65f;
    [Header("Appearance")]
    public bool transparent;
    [Header("Colors")]
    public Color axisColor = Color.white;
    public Color colorMore60Fps = Color.green;
    public Color colorLess60Fps = Color.yellow;
    public Color colorLess30Fps = Color.red;
    [Header("Background")]
    public bool drawBackground=true;
    public Color backGroundColor = new Color(0.2f, 0.2f, 0.2f, 0.5f);
    public float backgroundPadding = 5f;
    [Header("Measurement")]
    public float measureInterval = 0.2f;
    public int bufferSize = 50;
    [Header("Shaders")]
    public Shader shaderOpaque;
    public Shader shaderTransparent;

    float[] valuesBuffer;
    int bufferOffset;
    float lastTime;
    int numFrames;
    bool firstUpdate = true;
    Material material;
    private Transform myTransform;

    void Awake()
    {
        valuesBuffer = new float[bufferSize];
        for (int i = 0; i < bufferSize; i++)
            valuesBuffer[i] = 0;

        myTransform = this.transform;

        Shader shader;
        if (transparent)
        {

            if (!TryGetShader(ref shaderTransparent, "Hidden/FpsChart/VertexColorTransparent"))
            {
                return;
            }
            shader = shaderTransparent;
        }
        else
        {
            if (!TryGetShader(ref shaderOpaque, "Hidden/FpsChart/VertexColorOpaque"))
            {
                return;
            }
            shader = shaderOpaque;
        }

        material = new Material(shader);
    }

    void OnValidate()
    {
        TryGetShader(ref shaderTransparent, "Hidden/FpsChart/VertexColorTransparent");
        TryGetShader(ref shaderOpaque, "Hidden/FpsChart/VertexColorOpaque");
    }

    /// <summary>
    /// Keeps a shader already assigned in the inspector and falls back to Shader.Find by name only
    /// when the field is empty; the found shader is written back through ref.
    /// </summary>
    bool TryGetShader(ref Shader shader, string shaderName)
    {
        if (shader == null)
        {
            shader = Shader.Find(shaderName);
            if (shader == null)
            {
                ErrorNoShader(shaderName);
                return false;
            }
        }

        return true;
    }

    void ErrorNoShader(string shaderName)
    {
        Debug.LogErrorFormat("FpsChart : Shader '{0}' not found!", shaderName);
        enabled = false;
    }

    void Update()
    {
        // The first frame only records the start time and counts no frames.
        if (firstUpdate)
        {
            lastTime = Time.realtimeSinceStartup;
            firstUpdate = false;
            numFrames = 0;
        }
        else
        {
            float time = Time.realtimeSinceStartup;
            float timePassed = time - lastTime;

            numFrames++;
            if (timePassed >= measureInterval)
            {
                // For example, 12 frames counted over 0.2 seconds stores 60; the time is real
                // time, so the time scale does not affect it.
                valuesBuffer[bufferOffset] = numFrames / timePassed;
                ++bufferOffset;
                if (bufferOffset >= bufferSize)
                    bufferOffset = 0;
                numFrames = 0;
                lastTime = time;
            }
        }
    }

    void SetColor(float val)
    {
        // Thresholds are 29 and 59 rather than 30 and 60, so a measured 59.5 already falls in the
        // top band.
        if (val < 29)
            GL.Color(colorLess30Fps);
        else
            if (val < 59)
            GL.Color(colorLess60Fps);
        else
            GL.Color(colorMore60Fps);
    }

    /// <summary>
    /// Clamps to maxFpsLine and scales to chart height; with maxFpsLine 65 and a height of 100, 30
    /// fps maps to about 46 and 80 fps to 100.
    /// </summary>
    float transformVal(float val)
    {
        if (val > maxFpsLine)
            val = maxFpsLine;
        val *= pixelSize.y / maxFpsLine;
        return val;
    }

    /// <summary>
    /// Builds a matrix that scales x and y by scale3d, leaves z unscaled and translates by
    /// position3d.
    /// </summary>
    private Matrix4x4 Translate3dMatrix()
    {
        var translateMatrix = Matrix4x4.identity;

        var translateV = (Vector4)position3d;
        translateV.w = 1f;

        translateMatrix.m00 = scale3d.x;
        translateMatrix.m11 = scale3d.y;
        translateMatrix.SetColumn(3, translateV);

        return translateMatrix;
    }

    void OnPostRender()
    {
        if (material == null)
        {
            Debug.LogError("Material is undefined");
            enabled = false;
            return;
        }
        GL.InvalidateState();
        material.SetPass(0);

        float x, y;
        Vector2 position;

        if (drawIn3d)
        {
            GL.PushMatrix();
            var m = Translate3dMatrix();
            // When set, the chart matrix is multiplied by the camera's transform, so position3d is
            // relative to the camera and the chart follows it; otherwise position3d is in world
            // space.
            if (alwaysInFront)
                m = myTransform.localToWorldMatrix*m;
           GL.MultMatrix(m);


            position = -0.5f * pixelSize;


        }
        else
        {
            GL.PushMatrix();
            // Pixel coordinates with the origin at the bottom-left of the screen, so
            // screenPosition is measured from there.
            GL.LoadPixelMatrix();
            position = screenPosition;
        }

        if (drawBackground)
        {
            GL.Begin(GL.QUADS);
            GL.Color(backGroundColor);
            x = position.x - backgroundPadding;
            y = position.y - backgroundPadding;
            float backgroundXb = position.x + pixelSize.x + backgroundPadding;
            float backgroundYb = position.y + pixelSize.y + backgroundPadding;



            GL.Vertex3(x, y, drawZ);
            GL.Vertex3(backgroundXb, y, drawZ);
            GL.Vertex3(backgroundXb, backgroundYb, drawZ);
            GL.Vertex3(x, backgroundYb, drawZ);
           
            GL.End();
        }

        GL.Begin(GL.LINES);

        GL.Color(axisColor);
        GL.Vertex3(position.x, position.y + pixelSize.y, drawZ);
        GL.Vertex3(position.x, position.y, drawZ);

        GL.Vertex3(position.x, position.y, drawZ);
        GL.Vertex3(position.x + pixelSize.x, position.y, drawZ);

        GL.Color(colorMore60Fps);
        // Short ticks at 60 and 30 fps on the vertical axis, scaled the same way as the samples.
        y = position.y + pixelSize.y * 60 / maxFpsLine;
        GL.Vertex3(position.x - markHalfSize, y, drawZ);
        GL.Vertex3(position.x + markHalfSize, y, drawZ);

        GL.Color(colorLess60Fps);
        y = position.y + pixelSize.y * 30 / maxFpsLine;
        GL.Vertex3(position.x - markHalfSize, y, drawZ);
        GL.Vertex3(position.x + markHalfSize, y, drawZ);

        float h = 0;
        float val = valuesBuffer[bufferOffset];

        float  prevH = transformVal(val);
        float offsetX = 0;

        float stepW = pixelSize.x / bufferSize;

        SetColor(val);

        // The loop runs from the slot after the oldest to the one before it, wrapping at the end;
        // with 50 slots and bufferOffset 10 it visits 11 to 49, then 0 to 9, drawing 49 segments.
        int currentIndex = bufferOffset + 1;

        int lastIndex = bufferOffset;

        if (currentIndex >= bufferSize)
        {
            currentIndex = 0;
            lastIndex = bufferSize-1;
        }

        x = position.x;
        y = position.y + prevH;

        while (currentIndex != lastIndex)
        {
            val = valuesBuffer[currentIndex];

            h = transformVal(val);

            offsetX += stepW;

            // GL.LINES takes vertex pairs, so each segment repeats the previous point before the
            // new one.
            GL.Vertex3(x, y, drawZ);

            x = position.x + offsetX;
            y = position.y + h;
            GL.Vertex3(x, y, drawZ);

            // The colour set here applies to the next segment's vertices, so each segment is
            // coloured by the sample it starts from.
            SetColor(val);

            prevH = h;

            ++currentIndex;

            if (currentIndex >= bufferSize)
                currentIndex = 0;
        }


        GL.End();

        GL.PopMatrix();

        GL.InvalidateState();
    }
}
