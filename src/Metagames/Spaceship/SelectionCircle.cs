/*
 * Animates a selection marker. Show enables the renderer and grows it from zero to the scale
 * captured in Awake, and Hide shrinks it back, disabling the renderer when the shrink ends or at
 * once when instant. Update spins it around its local forward axis only while the renderer is
 * enabled.
 */
using System.Collections;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship
{
public class SelectionCircle : MonoBehaviour
{
	public MeshRenderer Renderer;
	public float RoationSpeed = 50f;
	public float ScaleChangeTime = .1f;
	private Vector3 InitScale;
	private WaitForEndOfFrame waitEndOfFrame;
    void Awake()
	{
		InitScale = transform.localScale;
		waitEndOfFrame = new WaitForEndOfFrame();
	}

    void Update()
	{
		if (!Renderer.enabled)
			return;

		transform.Rotate(Vector3.forward * Time.deltaTime * RoationSpeed);
	}

	public void Show()
	{
		Renderer.enabled = true;
		StartCoroutine(Scale(Vector3.zero, InitScale));
	}

	public void Hide(bool instant = false)
	{
        // Coroutines cannot be started on an inactive GameObject, so Hide does nothing there.
        if (!gameObject.activeInHierarchy || !gameObject.activeSelf)
            return;
		if (instant)
		{
			StopAllCoroutines();
			Renderer.enabled = false;
			return;
		}

		StartCoroutine(Scale(InitScale, Vector3.zero, true));
	}

	IEnumerator Scale(Vector3 from, Vector3 to, bool hide = false)
	{
		float elapsed = 0f;
		while (elapsed < ScaleChangeTime)
		{
			elapsed += Time.deltaTime;
			transform.localScale = Vector3.Lerp(from, to, Mathf.Clamp01(elapsed / ScaleChangeTime));
			yield return waitEndOfFrame;
		}

		Renderer.enabled = !hide;
	}
}
}
