// Stand-in for the ODE .NET binding, over libode: a collision space (dHashSpaceCreate) whose
// Collide runs dSpaceCollide and hands each touching pair's contacts to Collider.
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ODE.Geoms;
using ODE.Joints;

namespace ODE
{
    public delegate void CollisionDelegate(ContactInfo[] contacts, Geom a, Geom b);

    public class Space
    {
        const int MaxContacts = 16;

        internal IntPtr id;
        readonly Native.NearCallback nearCallback; // kept alive for as long as the space
        readonly DContactGeom[] buffer = new DContactGeom[MaxContacts];
        readonly int stride = Marshal.SizeOf(typeof(DContactGeom));
        ExceptionDispatchInfo failure;

        public Space()
        {
            Native.Init();
            id = Native.dHashSpaceCreate(IntPtr.Zero);
            nearCallback = Near;
        }

        /// <summary>Called by Collide for every pair of geoms that touch.</summary>
        public CollisionDelegate Collider { get; set; }

        /// <summary>dSpaceAdd; a geom already in this space stays as it is, one in another space moves here.</summary>
        public void Add(Geom geom)
        {
            if (geom == null || geom.id == IntPtr.Zero)
            {
                return;
            }
            IntPtr current = Native.dGeomGetSpace(geom.id);
            if (current == id)
            {
                return;
            }
            if (current != IntPtr.Zero)
            {
                Native.dSpaceRemove(current, geom.id);
            }
            Native.dSpaceAdd(id, geom.id);
        }

        /// <summary>dSpaceRemove; a geom not in this space is left alone.</summary>
        public void Remove(Geom geom)
        {
            if (geom == null || geom.id == IntPtr.Zero || Native.dGeomGetSpace(geom.id) != id)
            {
                return;
            }
            Native.dSpaceRemove(id, geom.id);
        }

        /// <summary>
        /// dSpaceCollide. An exception thrown by Collider is held while ODE finishes (it must not
        /// cross the native frames) and rethrown here; the remaining pairs are skipped.
        /// </summary>
        public void Collide()
        {
            Native.Init();
            failure = null;
            Native.dSpaceCollide(id, IntPtr.Zero, nearCallback);
            ExceptionDispatchInfo f = failure;
            failure = null;
            if (f != null)
            {
                f.Throw();
            }
        }

        void Near(IntPtr data, IntPtr o1, IntPtr o2)
        {
            if (failure != null)
            {
                return;
            }
            try
            {
                CollisionDelegate collider = Collider;
                if (collider == null)
                {
                    return;
                }
                int n = Native.dCollide(o1, o2, MaxContacts, buffer, stride);
                if (n <= 0)
                {
                    return;
                }
                Geom a = Geom.Find(o1);
                Geom b = Geom.Find(o2);
                if (a == null || b == null)
                {
                    return;
                }
                ContactInfo[] contacts = new ContactInfo[n];
                for (int i = 0; i < n; i++)
                {
                    contacts[i] = new ContactInfo(buffer[i], a, b);
                }
                collider(contacts, a, b);
            }
            catch (Exception e)
            {
                failure = ExceptionDispatchInfo.Capture(e);
            }
        }
    }
}
