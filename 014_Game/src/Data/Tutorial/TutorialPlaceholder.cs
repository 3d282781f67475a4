/*
 * Placeholder tutorial entry keyed by Name, which Id and ID both return. It holds a file name, a
 * file path, and title and message ids.
 */
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Tutorial
{
    public class TutorialPlaceholder
        : BaseData
        , GenericElement<string>
    {
        public string Id { get { return Name; } }
        public string ID { get { return Name; } }
        public string Name { get; set; } = string.Empty;
        public string Filename { get; set; } = string.Empty;
        public string Filepath { get; set; } = string.Empty;
        public string TitleID { get; set; } = string.Empty;
        public string MessageID { get; set; } = string.Empty;
    }
}
