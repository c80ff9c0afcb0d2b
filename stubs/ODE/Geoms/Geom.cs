// Stand-in for the ODE .NET binding, over libode: the base of the collision geoms (dGeomID).
// Geoms are created outside any space (Space.Add puts them in). A registry maps ODE's handles
// back to these objects for the collision callback. A destroyed geom has a zero handle; a second
// Destroy is harmless.
using System;
using System.Collections.Generic;
using Microsoft.DirectX;

namespace ODE.Geoms
{
    public abstract class Geom
    {
        static readonly Dictionary<IntPtr, Geom> registry = new Dictionary<IntPtr, Geom>();

        internal IntPtr id;
        Body body;
        bool placeable = true;

        internal static Geom Find(IntPtr handle)
        {
            Geom g;
            return registry.TryGetValue(handle, out g) ? g : null;
        }

        /// <summary>Called by each shape's constructor with the handle ODE gave it.</summary>
        internal void Register(IntPtr handle, bool isPlaceable)
        {
            id = handle;
            placeable = isPlaceable;
            registry[handle] = this;
        }

        /// <summary>
        /// With a body attached this is the body's position. A plane has no position (ODE aborts
        /// on setting one), so for it this reads zero and ignores sets.
        /// </summary>
        public Vector3 Position
        {
            get { return id == IntPtr.Zero || !placeable ? Vector3.Empty : Native.ToVector(Native.dGeomGetPosition(id)); }
            set
            {
                if (id != IntPtr.Zero && placeable)
                {
                    Native.dGeomSetPosition(id, value.X, value.Y, value.Z);
                }
            }
        }

        /// <summary>Direct3D's row-vector rotation (ODE's dMatrix3 transposed); a plane reads identity.</summary>
        public Matrix Rotation
        {
            get { return id == IntPtr.Zero || !placeable ? Matrix.Identity : Native.ToMatrix(Native.dGeomGetRotation(id)); }
            set
            {
                if (id != IntPtr.Zero && placeable)
                {
                    Native.dGeomSetRotation(id, Native.ToOde(value));
                }
            }
        }

        /// <summary>
        /// dGeomSetBody: with a body the geom's pose is the body's; null detaches it. A plane
        /// cannot carry a body (ODE aborts), so for it sets are ignored and this stays null.
        /// </summary>
        public Body RigidBody
        {
            get { return body != null && body.id != IntPtr.Zero && id != IntPtr.Zero ? body : null; }
            set
            {
                if (id == IntPtr.Zero || !placeable)
                {
                    return;
                }
                body = value != null && value.id != IntPtr.Zero ? value : null;
                Native.dGeomSetBody(id, body != null ? body.id : IntPtr.Zero);
            }
        }

        public object UserData { get; set; }

        /// <summary>True while the geom is in a space (dGeomGetSpace).</summary>
        public bool InSpace
        {
            get { return id != IntPtr.Zero && Native.dGeomGetSpace(id) != IntPtr.Zero; }
        }

        public bool Enabled
        {
            get { return id != IntPtr.Zero && Native.dGeomIsEnabled(id) != 0; }
        }

        /// <summary>dGeomDestroy (which also takes it out of its space).</summary>
        public void Destroy()
        {
            if (id == IntPtr.Zero)
            {
                return;
            }
            registry.Remove(id);
            Native.dGeomDestroy(id);
            id = IntPtr.Zero;
            body = null;
            Destroyed();
        }

        /// <summary>Frees what a shape keeps for ODE, after the geom is gone.</summary>
        internal virtual void Destroyed()
        {
        }
    }
}
