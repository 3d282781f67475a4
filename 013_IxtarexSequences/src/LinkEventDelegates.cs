namespace Ixtarex.Sequences
{
    /// <summary>
    /// delegate for instance events (Instance created, deleted, etc.)
    /// </summary>
    /// <param name="sender">sender IScriptComponent</param>
    /// <param name="e">Arguments for this event</param>
    public delegate void InstanceEventHandler(object sender, InstanceEventArgs e);

    /// <summary>
    /// delegate for link events
    /// </summary>
    /// <param name="sender">sender CellBlock</param>
    /// <param name="e">Arguments for this event</param>
    public delegate void LinkEventHandler(object sender, LinkEventArgs e);

    /// <summary>
    /// delegate for link event exposed to native
    /// </summary>
    /// <param name="sender">IScriptComponent name</param>
    /// <param name="e">Arguments for this event</param>
    public delegate void LinkUsedEventHandler(object sender, LinkUsedEventArg e);
}
