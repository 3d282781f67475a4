/*
 * Applies the world's active colour tables to a rendered image. PostProcess gathers
 * ColorTableComponents in order, skipping those without a texture or with zero Amount, and merges
 * them into one table. It then blits the source through that table into the target, scaled by this
 * component's Amount. Merged tables live in pooled render targets, which go back to the pool once
 * the final blit finishes or fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Component("Graphics/Post Process/Color table Post Process", false)]
    public class ColorTablePostProcessComponent : Component, IPostProcess, IDisposable
    {
        public static bool GlobalEnabled { get; set; } = true;

        /// <summary>
        /// Reused on every call: cleared and refilled with the tables for one PostProcess call.
        /// </summary>
        List<ColorTableComponent> colorTables = new List<ColorTableComponent>();
        Texture standardTable;
        Material colorTableMaterial;
        Material mixMaterial;

        protected override void OnCreate()
        {
            colorTableMaterial = Material.FromFile("PostProcess/ColorTable.bdae", "LinearBlue");
            mixMaterial = Material.FromFile("PostProcess/ColorTable.bdae", "Mix");

            standardTable = Texture.FromFile("3d/Textures/ColorTables/Standard.tga", Texture.CreateOptions.CreateMipmaps);
        }

        public void Dispose()
        {
            // Releases materials and the standard table on the render context and waits for it to
            // finish.
            GameApplication.Instance.RenderContext.Run(() =>
            {
                colorTableMaterial?.Dispose(); colorTableMaterial = null;
                mixMaterial?.Dispose(); mixMaterial = null;
                standardTable?.Dispose(); standardTable = null;
            }, SynchronizationContextRunOption.Send);

        }

        public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
        {

            Texture table = null;
            RenderTarget tableTarget = null;

            try
            {
                colorTables.Clear();
                colorTables.AddRange(ColorTables);
                float amount = this.Amount;

                // A single table is used directly, and its Amount folds into the final blend:
                // component Amount 0.8 with table Amount 0.5 gives 0.4.
                if (colorTables.Count == 1)
                {
                    table = colorTables[0].Texture;
                    amount *= colorTables[0].Amount;
                }
                else
                {
                    // Several tables are folded in starting from the standard table. Each table is
                    // blended in with its own Amount into a fresh pooled target the size of the
                    // current table, and the previous pooled target is released after that blit. A
                    // first table at Amount 1 replaces the standard table without a blit. Table A
                    // at 1 then B at 0.5 gives a single blit of B over A at 0.5. With no tables,
                    // the standard table is used unchanged.
                    Texture currentTable = standardTable;
                    RenderTarget currentTableTarget = null;
                    for (int i = 0; i < colorTables.Count; i++)
                    {
                        float tableAmount = colorTables[i].Amount;

                        if (i == 0 && tableAmount == 1)
                        {
                            currentTable = colorTables[i].Texture;
                            continue;
                        }

                        RenderTarget next = RenderTarget.GetPooledTarget(currentTable.Width, currentTable.Height);

                        try
                        {
                            colorTableMaterial.GetParameter("amount").SetValue(tableAmount);
                            next.BlitTexture(currentTable, colorTables[i].Texture, colorTableMaterial);
                        }
                        finally
                        {
                            RenderTarget.ReleasePooledTarget(currentTableTarget);
                        }

                        currentTableTarget = next;
                        currentTable = currentTableTarget.ColorTexture;
                    }

                    tableTarget = currentTableTarget;
                    table = currentTable;
                }

                // The same material that merged the tables now applies the result, so amount is
                // set again for the final blit.
                colorTableMaterial.GetParameter("amount").SetValue(amount);
                target.BlitTexture(source.ColorTexture, table, colorTableMaterial);
            }
            finally
            {
                // Releases only the last merged target; the single-table path leaves it null.
                RenderTarget.ReleasePooledTarget(tableTarget);
            }
        }

        public string RenderLayer { get; set; }

        public bool PostProcessEnabled
        {
            get
            {
                // Skipped when globally off, when Amount is 0, or when no table has a texture and
                // a positive Amount.
                return GlobalEnabled && Amount > 0 && this.ColorTables.Any();
            }
        }

        public int PostProcessPassCount
        {
            get { return 1; }
        }

        private IEnumerable<ColorTableComponent> ColorTables
        {
            get
            {
                return World
                    .EnumerateActiveComponents<ColorTableComponent>(ComponentGroupOptions.Ordered)
                    .Where(c => c.Texture != null && c.Amount > 0);
            }
        }

        [Range(0, 1)]
        public float Amount { get; set; } = 1;
    }
}
