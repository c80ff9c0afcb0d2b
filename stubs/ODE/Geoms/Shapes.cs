// Stand-in for the ODE .NET binding, over libode: the primitive geoms (box, sphere, capped
// cylinder = ODE's capsule along its local Z, ray, plane), created outside any space.
using System;
using Microsoft.DirectX;

namespace ODE.Geoms
{
    public class Box : Geom
    {
        public Box(float lx, float ly, float lz)
        {
            Native.Init();
            Register(Native.dCreateBox(IntPtr.Zero, lx, ly, lz), true);
        }
    }

    public class Sphere : Geom
    {
        public Sphere(float radius)
        {
            Native.Init();
            Register(Native.dCreateSphere(IntPtr.Zero, radius), true);
        }
    }

    public class CappedCylinder : Geom
    {
        public CappedCylinder(float radius, float length)
        {
            Native.Init();
            Register(Native.dCreateCapsule(IntPtr.Zero, radius, length), true);
        }
    }

    public class Ray : Geom
    {
        /// <summary>dCreateRay + dGeomRaySet: starts at origin, points along direction.</summary>
        public Ray(Vector3 origin, Vector3 direction, float length)
        {
            Native.Init();
            Register(Native.dCreateRay(IntPtr.Zero, length), true);
            Native.dGeomRaySet(id, origin.X, origin.Y, origin.Z, direction.X, direction.Y, direction.Z);
        }
    }

    /// <summary>The plane normal . p = d (non-placeable: no position, rotation or body).</summary>
    public class Plane : Geom
    {
        public Plane(Vector3 normal, float d)
        {
            Native.Init();
            Register(Native.dCreatePlane(IntPtr.Zero, normal.X, normal.Y, normal.Z, d), false);
        }

        /// <summary>The plane's distance, set keeping its normal (dGeomPlaneSetParams).</summary>
        public float D
        {
            get
            {
                if (id == IntPtr.Zero)
                {
                    return 0;
                }
                double[] p = new double[4];
                Native.dGeomPlaneGetParams(id, p);
                return (float)p[3];
            }
            set
            {
                if (id == IntPtr.Zero)
                {
                    return;
                }
                double[] p = new double[4];
                Native.dGeomPlaneGetParams(id, p);
                Native.dGeomPlaneSetParams(id, p[0], p[1], p[2], value);
            }
        }
    }
}
