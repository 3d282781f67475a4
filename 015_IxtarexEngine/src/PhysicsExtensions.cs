namespace Ixtarex.Engine
{
    public static class PhysicsExtensions
    {
        /// <summary>
        /// Get the physics of the <see cref="World"/>.
        /// </summary>
        /// <param name="world">The world to get the physics of.</param>
        /// <returns>The world's <see cref="BasePhysics"/>.</returns>
		public static BasePhysics GetPhysics(this World world)
		{
			// Looks up the world's global BasePhysics component. No physics component is created
			// here.
			return world.GetGlobalComponent<BasePhysics>();
		}
	}
}
