/*
 * Defines the kinds of element a path can refer to and the characters that delimit path queries.
 */
namespace Ixtarex.Engine
{
    public enum PathObjectType
    {
        Object,
        Component,
        Property
    }

    public static class PathQueryConstants
    {
        public const char Separator = '/';
        /// <summary>
        /// Parent is a string rather than a char because it is two characters long.
        /// </summary>
        public const string Parent = "..";
        public const char Self = '.';
        public const char ComponentSeparator = ':';
        /// <summary>
        /// Shares '.' with Self, so the character alone does not tell a property from Self.
        /// </summary>
        public const char PropertySeparator = '.';
    }
}
