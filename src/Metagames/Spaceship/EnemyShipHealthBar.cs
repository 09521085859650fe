/*
 * Shows armor and shield as a count of enabled renderer segments, in proportion to the health
 * left.
 */
using UnityEngine;

namespace Galtenor.Metagames.Spaceship{
	public class EnemyShipHealthBar : MonoBehaviour {
	
		public Renderer[] armorRenderers;
		public Renderer[] shieldRenderers;
	
		public void Set(HealthPointsValue hp)
		{
			Set(hp.Armor, hp.InitialArmor, hp.Shield, hp.InitialShield);
		}
	
		public void Set(int armorLeft , int armorInitial, int shieldLeft, int shieldInitial)
		{
			// An initial value of 0 or below counts as empty, which avoids dividing by zero.
			float armorPercent = armorInitial <= 0f? 0: (float) armorLeft / (float) armorInitial;
			float shieldPercent = shieldInitial <= 0f? 0: (float) shieldLeft / (float) shieldInitial;
			
			int armorCount;
			// Any amount above 0.1% shows at least one segment.
			if (armorPercent <= 0.001f)
			{
				armorCount = 0;
			}
			else{
				// With 5 renderers and 50% left, round(0.5 × 4) + 1 gives 3 segments; full health
				// gives all 5, and Min caps values above 100%.
				armorCount = Mathf.Min(Mathf.RoundToInt(armorPercent * (armorRenderers.Length - 1)) + 1, armorRenderers.Length);
			}
			
			int shieldCount;
			if (shieldPercent <= 0.001f)
			{
				shieldCount = 0;
			}
			else{
				shieldCount = Mathf.Min(Mathf.RoundToInt(shieldPercent * (shieldRenderers.Length - 1)) + 1, shieldRenderers.Length);
			}
			
			for (int i = 0; i < armorRenderers.Length; i++)
			{
				armorRenderers[i].enabled = (i < armorCount);
			}
		
			for (int i = 0; i < shieldRenderers.Length; i++)
			{
				shieldRenderers[i].enabled = (i < shieldCount);
			}
		}
	}

}
