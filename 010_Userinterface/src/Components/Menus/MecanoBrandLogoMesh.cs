/*
 * Binds the shared empire-logo texture with the 3D composite always off, then tints the material
 * with the current player's logo colours each time the material is mapped. ColorB and ColorG both
 * take the logo's background colour, and ColorR takes its icon colour.
 */
using Game.Components.PlayerProfile;
using Game.Online;
using Ixtarex.Engine;
using Ixtarex.Util;
using EngineOnline.OnlinePlatform;

namespace UserInterface.Components.Menus
{
    [ComponentAttribute("Buildings/", false)]
    public class MecanoBrandLogoMesh : TycoonBrandLogoMesh
    {
        public override bool Use3dComposite { get { return false; } set { } }
        protected override void UpdatePersonalChange()
        {
            // The profile comes from the client's CurrentPlayerFedId, falling back to
            // Credential.Me when that id is null.
            PlayerProfileComponent playerProfile = World.GetProfileComponent<PlayerProfileComponent>((EngineOnline.Engine.ClientModeExtension.GetClient(World) as GameClientComponent).CurrentPlayerFedId ?? Credential.Me);

            PlayerProfileComponent.EmpireLogoData logoData = playerProfile?.EmpireLogo;
            if (logoData != null)
            {
                MeshMaterial.SetPropertyValue("ColorB", Color32.FromARGB(logoData.ColorBG).ToColor());
                MeshMaterial.SetPropertyValue("ColorG", Color32.FromARGB(logoData.ColorBG).ToColor());
                MeshMaterial.SetPropertyValue("ColorR", Color32.FromARGB(logoData.ColorIcon).ToColor());
            }
        }
    }
}
