/*
 * Kinds of prompt; Alert is the only value, and so it is also the default.
 */
namespace UserInterface.Prompts
{
    public enum PromptType
    {
        Alert,
    }
}
