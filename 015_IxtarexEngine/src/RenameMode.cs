namespace Ixtarex.Engine
{
    /// <summary>
    /// Describes the name modifications to be applied to a Node when attaching it to a different hierarchy.
    /// </summary>
    public enum RenameMode
    {
        /// <summary>
        /// Default mode - it appends how many times an attached node has occurred in the target hierarchy to the name.
        /// ex. attached nodes for Test, Test, Test become Test_1, Test_2, Test_3.
        /// BUT
        /// when reused (attached, detached, and attached or attached n times) it might clash with an existing hierarchy.
        /// ex. TestNode with Parent Hierarchy [Test_1 with 3 childs = [Test_2, Test_3, Test_4]] then the new name would be a clash "Test_1"
        /// </summary>
        Default,

        /// <summary>
        /// Increment the smallest available numerical suffix (binary count)
        /// </summary>
        IncrementSmallest,

        /// <summary>
        /// Appends a GUID to the name of the node if it has clash.
        /// </summary>
        Guid,

        /// <summary>
        /// No renaming will occur.
        /// </summary>
        NoRename
    }
}
