/*
 * Projects screen positions through a camera into world rays and ground points, and turns 2D
 * vectors into angles.
 */
using System;
using Ixtarex.Engine;

namespace Game.Extensions
{
    public static class Vector2Ext
    {
        public static Vector3 ToIsometricPos(this Vector2 screenPos, Ixtarex.Engine.CameraComponent cam = null)
        {
            // With no camera given, the world's main camera is used.
            if (cam == null) cam = GameApplication.Instance.World.MainCamera;
            var windowDims = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);
            var ray = cam.ScreenToWorld(screenPos, windowDims);
            // The ground is the plane Y = 0: it passes through the origin with an upward normal.
            var plane = Plane.FromPointNormal(new Vector3(0, 0, 0), new Vector3(0, 1, 0));
            var pos = plane.IntersectWithLine(ray);
            pos.Y = 0; //just to be sure
            return pos;
        }

        public static Line3 To3dLine(this Vector2 screenPos, Ixtarex.Engine.CameraComponent cam = null)
        {
            if (cam == null) cam = GameApplication.Instance.World.MainCamera;
            var windowDims = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);
            var line = cam.ScreenToWorld(screenPos, windowDims);
            return line;
        }

        public static Angle ToAngle(Vector2 v)
        {
            float angle = (float)(Math.Atan2(v.Y, v.X));

            // Atan2 returns values in (-π, π]. Adding 2π for negative Y moves the result into [0,
            // 2π), so (0, -1) gives 3π/2 instead of -π/2.
            if (v.Y < 0)
            {
                angle = 2 * (float)Math.PI + angle;
            }

            return Angle.FromRadians(angle);
        }
    }
}
