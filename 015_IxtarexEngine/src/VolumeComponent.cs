/*
 * Defines volumes that report how a world position is influenced by them through an inner test,
 * which measures how deep a point sits inside, and an outer test, which measures how far it lies
 * outside within TransitionLength. The abstract base reports no influence and an identity
 * transform. The sphere measures in world space around the game object's position, while the box
 * first maps the point into object space. GetVolumeToWorld gives the transform that maps a unit
 * shape onto each volume.
 */
using System.ComponentModel;

namespace Ixtarex.Engine
{
    public abstract class VolumeComponent : Component, Volume
    {
        [Category("Influence")]
        public virtual float TransitionLength { get; set; } = 1.0f;

        public Vector3 Position
        {
            get
            {
                // Read on every call, so influence follows the object as it moves.
                return this.GameObject.WorldPosition;
            }
        }

        public virtual bool GetInnerInfluence(Vector3 pos, out float innerDist, out float innerWeight)
        {
            // The defaults mean the point is not inside: false, maximal distance and zero weight.
            innerWeight = 0.0f;
            innerDist = float.MaxValue;
            return false;
        }

        public virtual bool GetOuterInfluence(Vector3 pos, out float outerDist, out float outerWeight)
        {
            outerWeight = 0.0f;
            outerDist = float.MaxValue;
            return false;
        }

        public virtual Matrix4 GetVolumeToWorld()
        {
            return Matrix4.Identity;
        }

    }

    [Component("Graphics/Volume Sphere")]
    [KeepInHeadlessMode(false)]
    public class VolumeSphereComponent : VolumeComponent
    {
        private float radius = 10f;

        private float innerRadius;

        [Category("Influence")]
        public float InnerRadius
        {
            get
            {
                return this.innerRadius;
            }
            set
            {
                if (value != this.innerRadius)
                {
                    this.innerRadius = value;
                }
            }
        }

        [Category("Volume")]
        public float Radius
        {
            get
            {
                return this.radius;
            }
            set
            {
                if (value != this.radius)
                {
                    this.radius = value;
                }
            }
        }

        public override bool GetInnerInfluence(Vector3 pos, out float innerDist, out float innerWeight)
        {
            float dist = pos.Distance(this.Position);
            innerDist = dist - this.InnerRadius;
            // With Radius 10 and InnerRadius 4, a point at distance 7 gives innerDist 3 and weight
            // 3/6 = 0.5. Inside the inner radius both values are negative, e.g. distance 2 gives
            // -2/6.
            innerWeight = innerDist / (this.Radius - this.InnerRadius);
            // True only strictly inside Radius, though innerDist and innerWeight are filled in for
            // outside points too.
            return dist < this.Radius;
        }

        public override bool GetOuterInfluence(Vector3 pos, out float outerDist, out float outerWeight)
        {
            outerDist = this.Position.Distance(pos) - this.Radius;

            // On or inside the surface the result is true with zero weight.
            if (outerDist <= 0.0f)
            {
                outerWeight = 0.0f;
                return true;
            }
            else if (outerDist < this.TransitionLength)
            {
                // With Radius 10 and TransitionLength 1, a point at distance 10.25 gives outerDist
                // 0.25 and weight 0.25.
                outerWeight = outerDist / this.TransitionLength;
                return true;
            }

            outerWeight = 0.0f;

            return false;
        }

        public override Matrix4 GetVolumeToWorld()
        {
            // No rotation is applied: a unit-radius sphere is scaled to Radius and moved to
            // Position.
            return Matrix4.CreateScale(this.Radius) * Matrix4.CreateTranslation(this.Position);
        }
    }

    [Component("Graphics/Volume Box")]
    [KeepInHeadlessMode(false)]
    public class VolumeBoxComponent : VolumeComponent
    {
        /// <summary>
        /// The default box spans -1 to 1 on each axis, an extent of 2.
        /// </summary>
        private AxisBox3 box = AxisBox3.FromPoints(new Vector3(-1f, -1f, -1f), new Vector3(1f, 1f, 1f));

        private float innerBoxRatio;

        [Category("Influence")]
        public float InnerBoxRatio
        {
            get
            {
                return this.innerBoxRatio;
            }
            set
            {
                // Clamped to the range 0 to 1, so 1.5 is stored as 1 and -0.2 as 0.
                this.innerBoxRatio = GameMath.Clamp01(value);
            }
        }
        [Category("Volume")]
        public AxisBox3 Box
        {
            get
            {
                return this.box;
            }
            set
            {
                this.box = value;
            }
        }

        public override bool GetInnerInfluence(Vector3 pos, out float innerDist, out float innerWeight)
        {
            // The test and all distances below use object-space units, so the object's transform
            // moves and orients the box.
            var localPos = this.GameObject.WorldToObject(pos);
            if (this.Box.Contains(localPos))
            {
                Vector3 halfSize = this.Box.Extent * 0.5f;
                Vector3 center = this.Box.Center;
                Vector3 halfInnerSize = halfSize * this.InnerBoxRatio;

                float x = GameMath.Abs(localPos.X - center.X);
                float y = GameMath.Abs(localPos.Y - center.Y);
                float z = GameMath.Abs(localPos.Z - center.Z);

                // After this subtraction, each axis is negative inside the inner box and positive
                // in the shell between the inner and outer box.
                x -= halfInnerSize.X;
                y -= halfInnerSize.Y;
                z -= halfInnerSize.Z;

                // Default box with ratio 0.5 and local point (0.75, 0, 0): half size 1, inner half
                // 0.5, giving x = 0.25 and y = z = -0.5, so innerDist is 0.25.
                innerDist = GameMath.Max(GameMath.Max(x, y), z);
                x /= halfSize.X - halfInnerSize.X;
                y /= halfSize.Y - halfInnerSize.Y;
                z /= halfSize.Z - halfInnerSize.Z;

                // Each axis is divided by its shell thickness of 0.5, giving x = 0.5 and y = z =
                // -1, so innerWeight is 0.5, the deepest-reaching axis.
                innerWeight = GameMath.Max(GameMath.Max(x, y), z);
                return true;
            }

            innerDist = float.MaxValue;
            innerWeight = 0.0f;

            return false;
        }

        public override bool GetOuterInfluence(Vector3 pos, out float outerDist, out float outerWeight)
        {
            Vector3 localPos = this.GameObject.WorldToObject(pos);

            Vector3 diffMinusV = this.Box.MinEdge - localPos;
            Vector3 diffMaxV = localPos - this.Box.MaxEdge;

            Vector3 dist;
            // Per axis, this is the gap past the box's min or max face, or 0 when the coordinate
            // lies within the box's range.
            dist.X = diffMinusV.X > 0 ? diffMinusV.X : diffMaxV.X > 0 ? diffMaxV.X : 0;
            dist.Y = diffMinusV.Y > 0 ? diffMinusV.Y : diffMaxV.Y > 0 ? diffMaxV.Y : 0;
            dist.Z = diffMinusV.Z > 0 ? diffMinusV.Z : diffMaxV.Z > 0 ? diffMaxV.Z : 0;

            // A point inside or on the box counts as inside, with zero distance and weight.
            if (dist.IsZero)
            {
                outerDist = 0.0f;
                outerWeight = 0.0f;
                return true;
            }

            // Default box with local point (2, 3, 0): the gaps are (1, 2, 0), so outerDist is
            // about 2.236, which falls outside a TransitionLength of 1 and gives false.
            outerDist = dist.Length;

            if (outerDist < this.TransitionLength)
            {
                outerWeight = outerDist / this.TransitionLength;
                return true;
            }

            outerWeight = 0.0f;

            return false;
        }

        public override Matrix4 GetVolumeToWorld()
        {
            // Scales by half the extent, then rotates and translates, so a unit cube maps onto the
            // box. Box.Center is applied in object space, before the rotation.
            return Matrix4.CreateScale(this.Box.Extent * 0.5f) *
                Matrix4.CreateTranslation(this.Box.Center) *
                Matrix4.FromQuaternion(this.GameObject.WorldRotation) *
                Matrix4.CreateTranslation(this.Position);
        }
    }
}
