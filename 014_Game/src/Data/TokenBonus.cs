/*
 * Accumulates cash, XP and production-time bonuses; Add sums them field by field and Reset zeroes
 * all three.
 */
namespace Game.Data
{
	public class TokenBonus
	{
        /// <summary>
        /// A single shared instance whose fields are public and mutable.
        /// </summary>
        public static readonly TokenBonus Empty = new TokenBonus();

        public float atomicOrderCash = 0;
        public float atomicOrderXP = 0;
        public float productionTime = 0;

        public void Reset()
        {
            productionTime = atomicOrderXP = atomicOrderCash = 0;
        }

        public void Add(TokenBonus other)
        {
            atomicOrderCash += other.atomicOrderCash;
            atomicOrderXP += other.atomicOrderXP;
            productionTime += other.productionTime;
        }
    }
}
