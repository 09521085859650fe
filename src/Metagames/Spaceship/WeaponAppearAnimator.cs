/*
 * Reveals or hides a weapon model with a sweep along world Z. Show and Hide put cut materials,
 * tinted with the appear or disappear color, on the renderers. OnUpdate moves the shader's _ZCut
 * across the model's bounds, and OnExit restores the normal materials. Awake works on copies of
 * the materials, so the edits stay off the assigned assets. In the editor, OnValidate fills in the
 * renderers and the bounds.
 */
using Galtenor.Animations;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship
{
	/// <summary>
	/// Зачем делать свой отдельный класс для этого?
	/// Можно сделать универсальный подход, но это вылезет боком при изменении мезанизма анимации.
	/// 
	/// OnValidate является немного небезопасным, так как мы автоматически подставляем значения в соответствующие поля.
	/// Но удобство того стоит
	/// </summary>
	public class WeaponAppearAnimator : SimpleAnimator
	{
		[Header("Weapon Appear Animator")]
		public bool			autoTakeRenderers	= true;
		public Renderer[]	renderers;
		/// <summary>
		/// Center is stored relative to transform.position, so the sweep follows the object as it
		/// moves.
		/// </summary>
		public Vector3		size;				//bounds size
		public Vector3		center;				//bounds center
		
		[Header("Colors")]
		public Color		colorAppear			= Color.white;
		public Color		colorDisappear		= Color.black;
		
		[Header("Materials")]
		public Material		matNormal;
		public Material		matZCut;
		
		[Header("Multi Materials")]
		public bool			useMultiMaterials;
		public Material[]	multiMatNormal;
		public Material[]	multiMatZCut;
		
		
		//shader id
		int					idZCut;
		int					idEnlightColor;
		
		//size
		float				halfSizeZ;
		/// <summary>
		/// The extra sweep length past the far end, read from the cut material's _EnlightDistance
		/// in Awake.
		/// </summary>
		float				overSizeZ;
		
		enum Direction
		{
			Show,
			Hide,
		}
		
		/// <summary>
		/// Show and Hide set this before playing; it decides whether the sweep runs forward or
		/// backward.
		/// </summary>
		Direction			dir 				= Direction.Hide;
		Material			currentMat;
		Material[]			currentMultiMat;
		
		void Awake()
		{
			idZCut			= Shader.PropertyToID("_ZCut");
			idEnlightColor	= Shader.PropertyToID("_EnlightColor");
			
			//copies to better handle destruction upon the end of the game
			if (useMultiMaterials)
			{
				multiMatNormal 	= System.Array.ConvertAll(multiMatNormal, m => new Material(m));
				multiMatZCut	= System.Array.ConvertAll(multiMatZCut, m => new Material(m));
				// Only the first cut material's distance is read, and an empty multiMatZCut throws
				// an index error here.
				overSizeZ		= multiMatZCut[0].GetFloat("_EnlightDistance");
			}
			else
			{
				matNormal		= new Material(matNormal);
				matZCut			= new Material(matZCut);
				overSizeZ		= matZCut.GetFloat("_EnlightDistance");
			}
			
			halfSizeZ			= size.z * 0.5f;
		}

		public void Show()
		{
			dir					= Direction.Show;
			ApplyMatCut(colorAppear);
			Play();
		}
		
		public void Hide()
		{
			dir					= Direction.Hide;
			ApplyMatCut(colorDisappear);
			Play();
		}

		void ApplyMatCut(Color enlightColor)
		{
			if (useMultiMaterials)
			{
				foreach(var mat in multiMatZCut)
					mat.SetColor(idEnlightColor, enlightColor);
				ApplyMaterial(multiMatZCut);
			}
			else
			{
				matZCut.SetColor(idEnlightColor, enlightColor);
				ApplyMaterial(matZCut);
			}
		}
		
		void ApplyMatNormal()
		{
			if (useMultiMaterials)
				ApplyMaterial(multiMatNormal);
			else
				ApplyMaterial(matNormal);
		}
		
		void ApplyMaterial(Material[] multiMat)
		{
			currentMultiMat = multiMat;
			foreach(var renderer in renderers)
			{
				renderer.sharedMaterial		= multiMat[0];
				renderer.sharedMaterials	= multiMat;
			}
		}
		
		void ApplyMaterial(Material mat)
		{
			currentMat = mat;
			foreach(var renderer in renderers)
			{
				// Sets only the first material slot; any other slots keep their materials.
				renderer.sharedMaterial = mat;
			}
		}

		protected override void OnUpdate(float progress)
		{
			base.OnUpdate(progress);
			
			// The sweep spans the bounds along Z plus overSizeZ. With position z 0, center.z 1,
			// size.z 4 and overSizeZ 0.5, zStart is -1 and zEnd is 3.5, and Hide runs from 3.5
			// back to -1.
			float zStart	= transform.position.z + center.z - halfSizeZ;
			float zEnd		= zStart + size.z + overSizeZ;
			
			float progressZ = dir == Direction.Show ? progress : (1 - progress);
			float zValue	= Mathf.Lerp(zStart, zEnd, progressZ);
			
			if (useMultiMaterials)
			{
				foreach(var mat in currentMultiMat)
					mat.SetFloat(idZCut, zValue);
			}
			else
			{
				currentMat.SetFloat(idZCut, zValue);
			}
		}

		protected override void OnExit()
		{
			base.OnExit();
			
			// Normal materials come back at the end of both Show and Hide.
			ApplyMatNormal();
		}

		void OnDrawGizmosSelected()
		{
			Vector3	boundCenter = transform.position + center;
			
			Gizmos.DrawWireCube(boundCenter, size);
		}
		
		void Reset()
		{
			OnValidate();
		}

		void OnValidate()
		{
			Renderer[]	newRenderers;
			bool		renderersChanged	= true;
			if (autoTakeRenderers)
			{
				newRenderers			= GetComponentsInChildren<Renderer>(true);
				// When none are found, the error is logged and every field keeps its value.
				if (newRenderers == null || newRenderers.Length < 1)
				{
					Debug.LogError("WeaponAppearAnimator : no renderers found");
					return;
				}
				
				//check if sizes are same
				if (renderers != null && newRenderers != null && newRenderers.Length == renderers.Length)
				{
					renderersChanged		= false;
					// Lists of the same length are compared by instance id. renderers is
					// reassigned only if an element differs or the length changed.
					for(int i = 0; i < renderers.Length; ++i)
					{
						if (newRenderers[i].GetInstanceID() != renderers[i].GetInstanceID())
						{
							renderersChanged = true;
							break;
						}
					}
				}
			}
			else
			{
				newRenderers			= renderers;
			}
			
			//bounds
			Bounds bounds			= new Bounds(transform.position, Vector3.one);
			// With no renderers to read, bounds stay a unit box at the object's position, so
			// center becomes zero and size becomes one.
			if (newRenderers != null)
			{
				bool	first			= true;
				foreach(var renderer in newRenderers)
				{
					if (first)
					{
						bounds		= renderer.bounds;
						first			= false;
					}
					else
					{
						bounds.Encapsulate(renderer.bounds);
					}
				}
			}
			
			//convert center to local space
			Vector3	localCenter			= bounds.center - transform.position;
			Vector3	boundsSize			= bounds.size;
			if (localCenter != center || boundsSize != size)
			{
				center					= localCenter;
				size					= boundsSize;
			}
			
			if (renderersChanged)
				renderers				= newRenderers;
		}
	}
}
