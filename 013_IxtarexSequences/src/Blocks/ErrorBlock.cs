namespace Ixtarex.Sequences.Blocks
{
    /// <summary>
    /// Stands in place of a block that could not be made, and shows why.
    /// </summary>
    [SequenceBlock("Error", "Info")]
    public class ErrorBlock : Block
    {
        [BlockProperty]
        public string ErrorMessage { get; set; }

        [BlockProperty]
        public string OriginalBlockName { get; set; }

        public override void Init()
        {
            this.Text = this.OriginalBlockName + ": " + this.ErrorMessage;
        }
    }
}
