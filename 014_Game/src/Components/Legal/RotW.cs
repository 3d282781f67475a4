/*
 * Rule set that keeps every LegalBase default, overriding nothing.
 */
using EngineOnline.Engine;
using Ixtarex.Engine;

namespace Game.Components.Legal
{
    class RotW : LegalBase
    {
        public RotW() {}
        public RotW(int userAge)
        {UserAge = userAge;}
    }
}
