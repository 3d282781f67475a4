/*
 * Tutorial character row whose Id and ID both resolve to CharID. It holds a title id and the paths
 * of a profile image and a tutorial image.
 */
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Tutorial
{
    public class Character : Generic.BaseData, GenericElement<string>
    {
        public string Id { get { return ID; } }
        public string ID { get { return CharID; } }
        public string CharID { get; set; } = string.Empty;

        public string TitleID { get; set; } = string.Empty;
        public string ProfileImage { get; set; } = string.Empty;
        public string TutorialImage { get; set; } = string.Empty;
    }
}
