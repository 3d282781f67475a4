/*
 * Plain holder pairing a material and GVD with vertex bytes, 16-bit indices and their counts.
 */
using Ixtarex.Engine;

namespace Game.Components.Graphics._3D
{
  public class RawData
  {
    public Material MATERIAL;
    public GlitchVertexDescriptor GVD;
    public byte[][] VERTICES;
    public ushort[] INDICES;
    public int VertexCount, IndexCount;
  }
}
