using System.Xml.Linq;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// The component that owns and runs a script: it finds the objects and components the blocks
    /// name, and gives them its state machine, its time and its files.
    /// </summary>
    public interface IScriptComponent
    {
        /// <summary>
        /// Time of the owner, which time-retention blocks compare in milliseconds.
        /// </summary>
        float Time { get; }

        void GameLog(string message);

        /// <summary>
        /// Finds the component of the given type name on the named object; an empty name means
        /// the owner's own object.
        /// </summary>
        object GetGameObjectComponent(string instanceName, string type);

        /// <summary>
        /// Finds the component of the given type name on the given object.
        /// </summary>
        object GetGameObjectComponent(object gameObject, string type);

        object GetGameObjectComponentByName(string instanceName, string type, string componentName);

        object GetGameObjectComponentByName(object gameObject, string type, string componentName);

        object GetGameObject();

        string GetGameObjectName();

        Sequence GetSequence();

        IStateMachine GetStateMachine();

        /// <summary>
        /// Reads a script document, such as a macro, by its path relative to the game data.
        /// </summary>
        XDocument GetXML(string path, bool replaceSequenceCache = false);
    }
}
