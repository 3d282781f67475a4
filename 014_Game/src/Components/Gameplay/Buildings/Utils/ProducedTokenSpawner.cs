using System;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Templates;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Utils;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.UI;
using Game.Utils;
using GameTask = System.Threading.Tasks.Task;
using Game.Components.Map;
using Game.Data.Extensions;
using Game.Scripting;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.DeltaDNA;


namespace Game.Components.Gameplay.Buildings.Utils
{
#if _GAME_
    [KeepInHeadlessMode(false)]
    [Component("Buildings/Utils/", false)]
    public class ProducedTokenSpawner : GameComponent, IFastAccess
    {
        private Token _token;
        public GameObject SpawnedObject { get; private set; }

        public ProducedTokenSpawner()
        {
        }
        
        public override void OnStop()
        {
            this._token = null;
            DestroySpawnedObject();
            base.OnStop();
        }

        private void DestroySpawnedObject()
        {
            if (SpawnedObject != null)
            {
                SpawnedObject.Enabled = false;
                SpawnedObject.Destroy();
                SpawnedObject = null;
            }
        }

        private void DeactivateSpawnedObject()
        {
            if (SpawnedObject != null)
            {
                SpawnedObject.Enabled = false;
            }
        }

        private void ActivateSpawnedObject()
        {
            if (_token != null)
            {
                if (SpawnedObject == null)
                {
                    Car car = _token.ToCar();
                    if (car != null && String.IsNullOrEmpty(car.AssemblyModelPath) == false)
                    {
                        TObject assemblyModel = TObject.FromFile(car.AssemblyModelPath, null);
                        SpawnedObject = this.GameObject.AddGameObject(assemblyModel);
                    }
                }
                
                if (SpawnedObject != null)
                {
                    SpawnedObject.Enabled = true;
                }
            }
        }

        private void _SetToken(Token t)
        {
            if (ReferenceEquals(t, _token) == false)
            {
                DestroySpawnedObject();
                _token = t is { IsValid: true } ? t : null;
            }

            if (_token != null)
            {
                ActivateSpawnedObject();
            }
        }
        
        public void SetToken(Token t)
        {
            _SetToken(t);
        }
    }
#endif
}
