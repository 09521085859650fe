/*
 * Moves a pooled projectile from the aggressor's fire source toward the victim's moving target
 * point. Fire sets the endpoints and resets state, Animate runs each frame until it returns false
 * on a hit, and BlowUp or Cancel recycles it once, guarded by ToRemove.
 */
using System;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	public class RangeWeaponBullet : Recyclable
	{
		public float flySpeed = 1;
		private Transform myTransform;
		private float addDeltaTime;
		private Vector3 sourcePos;
		private float damage;

		public HeroesHero Agressor { get; private set;}
		public HeroesHero Victim { get; private set;}
		public bool ToRemove { get; private set;}
		public float Damage { get{ return damage;} }

		private void Awake()
		{
			myTransform = transform;
		}

		public void Fire(float damage, HeroesHero agressor, HeroesHero victim)
		{
			this.Agressor = agressor;
			this.Victim = victim;
			addDeltaTime = 0;
			this.damage = damage;
			ToRemove = false;
			myTransform.position = sourcePos = agressor.rangeFireSource.position;
		}

		public bool Animate(float deltaTime)
		{
			var destPos = Victim.rangeFireDest.position;
			var pos = sourcePos;
			Vector3 forw = Vector3.forward;
			// Time carried over from the previous call is replayed, so with 0.025 passed, two 0.01
			// steps run and 0.005 carries to the next call.
			deltaTime += addDeltaTime;
			addDeltaTime = 0;
			bool isHit = false;

			while(deltaTime > 0)
			{
				var minStep = 0.01f;
				forw = destPos - pos;
				forw.Normalize();
				if(minStep > deltaTime)
				{
					// sourcePos stays at the last whole step while pos is drawn ahead, so the
					// carried time is not applied twice.
					sourcePos = pos;
					pos += forw * flySpeed * deltaTime;
					addDeltaTime = deltaTime;
					break;
				}
				pos += forw * flySpeed * minStep;
				sourcePos = pos;
				var dist = Vector3.Distance(destPos, pos);
				// A hit is anything within half the victim's radius.
				if(dist <= Victim.Radius * 0.5f)
				{
					isHit = true;
					break;
				}
				isHit = false;
				deltaTime -= minStep;
			}
			myTransform.position = pos;
			myTransform.forward = forw;

			return !isHit;
		}

		public void BlowUp()
		{
			if(ToRemove)
				return;
			ToRemove = true;
			SelfRecycle();
		}

		public void Cancel()
		{
			if(ToRemove)
				return;
			ToRemove = true;
			SelfRecycle();
		}
	}
}
