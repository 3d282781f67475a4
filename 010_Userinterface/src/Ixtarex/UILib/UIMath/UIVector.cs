/*
 * Represents a 2D segment from a begin point to an end point, with derived offset, midpoint, angle
 * and length. The Dx, Dy, Angle and Magnitude setters move only the end point and keep the begin
 * point fixed. Angles are in radians, measured by Atan2 from the positive x axis. Each
 * construction is reported to FlashEngine.Instance.
 */
using System;
using Ixtarex.Engine;

namespace Ixtarex.UILib.UIMath
{
    internal class UIVector
    {
        public float BeginX { get; set; }
        public float BeginY { get; set; }
        public float EndX { get; set; }
        public float EndY { get; set; }
        public float Dx
         {
             get {
                 return EndX - BeginX;
             }
             set {
                 EndX = BeginX + value;
             }
         }
         public float Dy
         {
             get {
                 return EndY - BeginY;
             }
             set {
                 EndY = BeginY + value;
             }
         }        
        /// <summary>
        /// Midpoint, e.g. a begin of 2 and an end of 6 give 4.
        /// </summary>
        public float MiddleX
        {
            get {
                return BeginX + (EndX - BeginX) * 0.5f;
            }
        }
        public float MiddleY
        {
            get {
                return BeginY + (EndY - BeginY) * 0.5f;
            }
        }
        public float Angle
        {
            get {
                return (float)Math.Atan2(Dy, Dx);
            }
            // Length is read before Dx changes, so the segment keeps its length. Example: begin
            // (0,0), end (3,4), set the angle to 0, and the end becomes (5,0).
            set {
                float length = Magnitude;
                Dx = length * (float)Math.Cos(value);
                Dy = length * (float)Math.Sin(value);
            }
        }        
        public float Magnitude
        {
            get {
                float _x = this.Dx;
                float _y = this.Dy;
                return (float)Math.Sqrt(_x * _x + _y * _y);
            }
            set {
                // The angle is read before Dx changes it. For a zero-length segment Atan2(0,0) is
                // 0, so setting the magnitude to 2 places the end at begin plus (2,0).
                float a = this.Angle;
                this.Dx = value * (float)Math.Cos(a);
                this.Dy = value * (float)Math.Sin(a);
            }
        }
        public UIVector(float beginX = 0, float beginY = 0, float endX = 0, float endY = 0)
        {
            this.BeginX = beginX;
            this.BeginY = beginY;
            this.EndX = endX;
            this.EndY = endY;
            FlashEngine.Instance.OnObjectCreated(this);
        }

        //Methods
        public void SetBegin( float x, float y)
        {
            this.BeginX = x;
            this.BeginY = y;
        }
        public void SetEnd(float x, float y)
        {
            this.EndX = x;
            this.EndY = y;
        }
        public void Copy(UIVector uiVector)
        {
            this.BeginX = uiVector.BeginX;
            this.BeginY = uiVector.BeginY;
            this.EndX = uiVector.EndX;
            this.EndY = uiVector.EndY;
        }
        public static float GetMagnitude(float x, float y)
        {
            return (float)Math.Sqrt(x * x + y * y);
        }
        public static float GetAngle(float x, float y)
        {
            return (float)Math.Atan2(y, x);
        }
        /// <summary>
        /// A zero vector is returned unchanged, because it has no direction to stretch along.
        /// </summary>
        public static Vector2 SetMagnitude(float x, float y, float magnitude)
        {
            Vector2 v = new Vector2(x, y);
            if (v.Length > 0)
            {
                v.SetLength(magnitude);
            }
            return v;
        }
    }
}
