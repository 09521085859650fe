using UnityEngine;

namespace Galtenor.Metagames.Spaceship
{
    /// <summary>
    /// What enemy ships shoot at and report cursor events to.
    /// </summary>
    public interface IFireTarget
    {
        Transform GetTarget();
        void DealDamage(int damage);
        void DealEnemyFire(EnemyDesc ship);
        void Clicked(EnemyDesc ship);
        void OverEnemy(EnemyDesc ship);
        void OutEnemy(EnemyDesc ship);
    }
}
