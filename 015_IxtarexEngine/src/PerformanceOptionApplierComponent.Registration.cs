/*
 * Registers this component with the application's PerformanceOptionSystem on creation and removes
 * it on destruction, so it receives options only while alive.
 */
namespace Ixtarex.Engine
{
    public partial class PerformanceOptionApplierComponent : Component, IPerformanceOptionApplier
    {
        private MenuManager MenuManager => World.GetApplicationSystem<MenuManager>();

        protected override void OnCreate()
        {
            base.OnCreate();
            World.GetApplicationSystem<PerformanceOptionSystem>().AddApplier(this);
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            World.GetApplicationSystem<PerformanceOptionSystem>().RemoveApplier(this);
        }
    }


}
