// Stand-in for the Unity engine's Quaternion: a rotation. Euler angles are in degrees and are
// applied Z first, then X, then Y, as the engine applies them.
using System;

namespace UnityEngine
{
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        private Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        internal static Quaternion identity
        {
            get { return new Quaternion(0, 0, 0, 1); }
        }

        /// <summary>
        /// Reads back in 0 to 360 on each axis. Where X stands at 90 or 270, Z reads 0 and Y takes
        /// the whole turn about the vertical.
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                double m02 = 2 * (x * z + w * y);
                double m10 = 2 * (x * y + w * z);
                double m11 = 1 - 2 * (x * x + z * z);
                double m12 = 2 * (y * z - w * x);
                double m22 = 1 - 2 * (x * x + y * y);
                double cosX = Math.Sqrt(m10 * m10 + m11 * m11);
                double angleX = Math.Atan2(-m12, cosX);
                double angleY;
                double angleZ;
                if (cosX > 1E-06)
                {
                    angleY = Math.Atan2(m02, m22);
                    angleZ = Math.Atan2(m10, m11);
                }
                else
                {
                    double m00 = 1 - 2 * (y * y + z * z);
                    double m20 = 2 * (x * z - w * y);
                    angleY = Math.Atan2(-m20, m00);
                    angleZ = 0;
                }

                return new Vector3(Degrees(angleX), Degrees(angleY), Degrees(angleZ));
            }
            set
            {
                this = AngleAxis(value.y, 0, 1, 0) * AngleAxis(value.x, 1, 0, 0) * AngleAxis(value.z, 0, 0, 1);
            }
        }

        /// <summary>
        /// Turns to look along view, with the world's up kept up.
        /// </summary>
        public void SetLookRotation(Vector3 view)
        {
            double length = Math.Sqrt(view.x * view.x + view.y * view.y + view.z * view.z);
            float pitch = (float)(-Math.Asin(view.y / length) * 180 / Math.PI);
            float yaw = (float)(Math.Atan2(view.x, view.z) * 180 / Math.PI);
            eulerAngles = new Vector3(pitch, yaw, 0);
        }

        internal static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + w * t + q x t, where t = 2 (q x v).
            float tx = 2 * (q.y * v.z - q.z * v.y);
            float ty = 2 * (q.z * v.x - q.x * v.z);
            float tz = 2 * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + q.y * tz - q.z * ty,
                v.y + q.w * ty + q.z * tx - q.x * tz,
                v.z + q.w * tz + q.x * ty - q.y * tx);
        }

        private static Quaternion AngleAxis(float degrees, float axisX, float axisY, float axisZ)
        {
            double half = degrees * Math.PI / 360;
            float s = (float)Math.Sin(half);
            return new Quaternion(axisX * s, axisY * s, axisZ * s, (float)Math.Cos(half));
        }

        private static float Degrees(double radians)
        {
            return (float)((radians * 180 / Math.PI % 360 + 360) % 360);
        }
    }
}
