/*
 * Shows a smoothed frame time and frame rate, plus OVRPlugin battery temperature and CPU and GPU
 * levels. The text goes to a UI Text or a TextMesh on GUI_FPS, whichever it has, and is refreshed
 * every updateInterval seconds.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{

	float deltaTime = 0.0f;
	public float updateInterval = 0.3f;
	public GameObject GUI_FPS;//GUI component of your choice
	private UnityEngine.UI.Text fpsUiText;
	private TextMesh fpsMeshText;
	private float timer;

	void Start()
	{
		fpsUiText = GUI_FPS.GetComponent<UnityEngine.UI.Text>();
		fpsMeshText = GUI_FPS.GetComponent<TextMesh>();

		GUI_FPS.SetActive(true);
	}

	void Update()
	{
		// Moves 10% toward the latest frame time: a smoothed 0.016 followed by a 0.026 frame gives
		// 0.017.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
		timer += Time.deltaTime;
		if (timer > updateInterval)
		{
			// Subtracting instead of zeroing keeps the leftover time, so refreshes average one per
			// interval.
			timer -= updateInterval;
			float msec = deltaTime * 1000.0f;
			float fps = 1.0f / deltaTime;

			string guitext = string.Format("{0:0.0} ms ({1:0.} fps)\nTemp: {2} CPU: {3} GPU: {4}", msec, fps, OVRPlugin.batteryTemperature, OVRPlugin.cpuLevel, OVRPlugin.gpuLevel);
			if (fpsUiText != null)
			{
				fpsUiText.text = guitext;
			}
			if (fpsMeshText != null)
			{
				fpsMeshText.text = guitext;
			}

		}
	}
}
