/*
 * Contract for a sprite's layout record: pending add, remove and modify flags plus render layer,
 * texture, registration, vertex and index ids.
 */
namespace Game.Components.Graphics._2D
{
    public interface SpriteLayoutInfo_cl
    {
        bool NeedAdd { get; set; }
        bool NeedRemove { get; set; }
        bool NeedModify { get; set; }

        int RenderLayerId { get; set; }
        int TextureId { get; set; }
        int RegistrationId { get; set; }
        int VertexId { get; set; }
        int IndexId { get; set; }
    }
}
