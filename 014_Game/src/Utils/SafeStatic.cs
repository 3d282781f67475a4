/*
 * Holds one lazily created Content object. Get creates it on demand only when mustCreate is true
 * and may otherwise return null; the World argument falls back to GameDll.World but does not
 * select the content.
 */
using Ixtarex.Engine;

namespace Game.Utils
{
    public class SafeStatic<Content> where Content : class, new()
    {
        private Content _clientContent;

        public Content Client => _clientContent ?? (_clientContent = new Content());

        public Content Get(World w = null, bool mustCreate = true)
        {
            if (w == null)
                w = GameDll.World;

            return mustCreate ? Client : _clientContent;
        }

        public void Set(Content content, World w = null)
        {
            if (w == null)
                w = GameDll.World;
            _clientContent = content;
        }
    }
}
