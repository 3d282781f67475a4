/*
 * Component that, once started, starts the native notification system singleton, throwing instead
 * when that instance is null so startup cannot silently continue without it.
 */
using Ixtarex.Aspects;
using System;
using System.ComponentModel;

namespace Ixtarex.Engine
{
#pragma warning disable 0067
#pragma warning disable 0414

[Component("Notification Starter")]
public class NotificationStarterComponent : Component
{
    public override void OnStart()
    {
        base.OnStart();

        var system = NativeNotificationSystem.Instance;
        if (system == null) throw new NullReferenceException("Notification starter cannot start with a null system.");
        system.Start();
    }
}
}
