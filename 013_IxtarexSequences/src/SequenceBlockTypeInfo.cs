/*
 * Pairs a name with a block's System.Type; BlockTypeName reads the type's short Name and throws if
 * BlockType is null.
 */
namespace Ixtarex.Sequences
{
    public struct SequenceBlockTypeInfo
    {
        public string BlockName;
        public System.Type BlockType;

        public SequenceBlockTypeInfo(string blockName, System.Type blockType)
        {
            this.BlockName = blockName;
            this.BlockType = blockType;
        }

        public string BlockTypeName
        {
            get { return this.BlockType.Name; }
        }
    }
}
