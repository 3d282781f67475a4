namespace Ixtarex.Sequences
{
    /// <summary>
    /// The game as the sequence loader sees it through Sequence.GameInterface when no script
    /// component is given: it loads the macros a sequence uses.
    /// </summary>
    public interface IGame
    {
        void LoadMacro(Blocks.MacroBlock macroBlock, string relativePath, Sequence sequence, IScriptComponent scriptComponent);
    }
}
