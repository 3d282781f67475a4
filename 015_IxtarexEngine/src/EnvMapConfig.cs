/*
 * Maps environment-map mip levels to roughness and back on a base-two scale with a fixed count of
 * five levels, and inverts an average colour per channel.
 */
namespace Ixtarex.Engine
{
  public class EnvMapConfig : IEnvMapConfig
  {
    public int GetMipmapCount(int size)
    {
      return 5;
    }

    public float GetRoughness(int size, int level)
    {
      // With five levels, level 4 gives 2^0 = 1 and level 0 gives 2^-4 = 0.0625; GetMipmapLevel
      // inverts this.
      return GameMath.Clamp01(GameMath.Pow(2.0f, level - GetMipmapCount(size) + 1));
    }


    public float GetMipmapLevel(int size, float roughness)
    {
      return GameMath.Log(GameMath.Clamp01(roughness), 2.0f) + GetMipmapCount(size) - 1;
    }

    public Vector3 GetNormalizationFactor(Color avgColor)
    {
      // A zero channel maps to 1 instead of a reciprocal.
      return new Vector3(avgColor.R == 0 ? 1.0f : 1.0f / avgColor.R, avgColor.G == 0 ? 1.0f : 1.0f / avgColor.G, avgColor.B == 0 ? 1.0f : 1.0f / avgColor.B);
    }
  }
}
