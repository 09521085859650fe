/*
 * A value wrapper over an int id where 0 means undefined. Equality, hashing and ToString all go by
 * the id alone, so two ids made from the same number are equal and act as the same dictionary key.
 */
namespace Galtenor.Metagames.Spaceship
{
    /// <summary>
    /// Id of one spawned enemy ship. Ids start at 1, so the default value is Undefined.
    /// </summary>
    public struct EnemyId
    {
        private readonly int id;

        public EnemyId(int id)
        {
            this.id = id;
        }

        public static readonly EnemyId Undefined = default(EnemyId);

        public bool IsUndefined { get { return id == 0; } }
        public bool IsDefined { get { return id != 0; } }

        public static bool operator ==(EnemyId a, EnemyId b)
        {
            return a.id == b.id;
        }

        public static bool operator !=(EnemyId a, EnemyId b)
        {
            return a.id != b.id;
        }

        public override bool Equals(object obj)
        {
            // Returns false for null or an object of any other type.
            return obj is EnemyId && ((EnemyId)obj).id == id;
        }

        public override int GetHashCode()
        {
            return id;
        }

        public override string ToString()
        {
            return IsUndefined ? "Undefined" : id.ToString();
        }
    }
}
