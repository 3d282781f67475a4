/*
 * Fills in the inherited super credential and password from a JSON settings file when the
 * component is created. It only sets values that are still unset, so anything already assigned is
 * kept.
 */
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Online
{
    [Component("Online/Authentication Component", false)]
    class GameAuthenticationComponent : AuthenticationComponent
    {

        static string ServerInfosPath = "ServerInfos.json";

        protected override void OnCreate()
        {
            base.OnCreate();
            ReadSuper();
        }

        void ReadSuper()
        {
            if(TalrolinStream.Exists(ServerInfosPath))
            {
                var json = Json.LoadObject(AssetStream.ReadAllText(ServerInfosPath));
                
                // The credential is compared by its string form with the default Credential. A
                // non-default value is never replaced by the file's value.
                if((string)SuperCredential == (string)default(Credential))
                {
                    SuperCredential = (Credential)json.SafeGetString("SuperCredential", "");
                }

                // Only null counts as unset for the password. An empty string is treated as set
                // and is left alone.
                if(SuperPassword == null)
                {
                    SuperPassword = json.SafeGetString("SuperPassword", "");
                }
            }
        }
    }
}
