// Stand-in for the ODE .NET binding, over libode: contact data (dContactGeom from dCollide, the
// surface parameters of contact.h) and the contact joint built from it (dJointCreateContact).
using System;
using System.Runtime.InteropServices;
using Microsoft.DirectX;
using ODE.Geoms;

namespace ODE.Joints
{
    /// <summary>The dJointType values of common.h that are used.</summary>
    public enum JointType
    {
        Contact = 4, // dJointTypeContact
    }

    /// <summary>The dContact... mode flags of contact.h that are used.</summary>
    [Flags]
    public enum ContactMode
    {
        Bounce = 0x004,  // dContactBounce
        SoftERP = 0x008, // dContactSoftERP
        Approx1 = 0x7000, // dContactApprox1 = Approx1_1 | Approx1_2 | Approx1_N
    }

    /// <summary>Where and how two geoms touch (dContactGeom).</summary>
    public struct ContactGeom
    {
        public Vector3 Position;
        public Vector3 Normal;
        public float Depth;
        public Geom Geom1;
        public Geom Geom2;
        internal int side1, side2;
    }

    /// <summary>The surface of a contact (dSurfaceParameters); only the fields named in Mode count.</summary>
    public struct SurfaceParameters
    {
        public ContactMode Mode;
        public float Mu;
        public float Bounce;
        public float BounceVel;
        public float SoftERP;
    }

    /// <summary>One contact of a colliding pair. A class, so changes made through the array stick.</summary>
    public class ContactInfo
    {
        public ContactGeom ContactDetails;
        public SurfaceParameters SurfaceParams;

        internal ContactInfo(DContactGeom g, Geom a, Geom b)
        {
            ContactDetails.Position = new Vector3((float)g.px, (float)g.py, (float)g.pz);
            ContactDetails.Normal = new Vector3((float)g.nx, (float)g.ny, (float)g.nz);
            ContactDetails.Depth = (float)g.depth;
            ContactDetails.Geom1 = a;
            ContactDetails.Geom2 = b;
            ContactDetails.side1 = g.side1;
            ContactDetails.side2 = g.side2;
        }
    }

    /// <summary>A contact joint in a joint group; it lives until the group is cleared.</summary>
    public class Contact
    {
        internal IntPtr id;

        public Contact(World world, ContactInfo info, JointGroup group)
        {
            Native.Init();
            DContact c = new DContact();
            c.mode = (int)info.SurfaceParams.Mode;
            c.mu = info.SurfaceParams.Mu;
            c.bounce = info.SurfaceParams.Bounce;
            c.bounceVel = info.SurfaceParams.BounceVel;
            c.softErp = info.SurfaceParams.SoftERP;
            ContactGeom g = info.ContactDetails;
            c.geom.px = g.Position.X; c.geom.py = g.Position.Y; c.geom.pz = g.Position.Z;
            c.geom.nx = g.Normal.X; c.geom.ny = g.Normal.Y; c.geom.nz = g.Normal.Z;
            c.geom.depth = g.Depth;
            c.geom.g1 = g.Geom1 != null ? g.Geom1.id : IntPtr.Zero;
            c.geom.g2 = g.Geom2 != null ? g.Geom2.id : IntPtr.Zero;
            c.geom.side1 = g.side1;
            c.geom.side2 = g.side2;
            id = Native.dJointCreateContact(world.id, group.id, ref c);
        }

        /// <summary>dJointAttach; null stands for the static world.</summary>
        public void Attach(Body a, Body b)
        {
            Joint.Attach(id, a, b);
        }
    }

    internal static class Joint
    {
        /// <summary>dJointAttach with null (or destroyed) bodies as the static world; one body twice is refused by ODE, so it is skipped.</summary>
        internal static void Attach(IntPtr joint, Body a, Body b)
        {
            if (joint == IntPtr.Zero)
            {
                return;
            }
            IntPtr b1 = a != null ? a.id : IntPtr.Zero;
            IntPtr b2 = b != null ? b.id : IntPtr.Zero;
            if (b1 != IntPtr.Zero && b1 == b2)
            {
                return;
            }
            Native.dJointAttach(joint, b1, b2);
        }
    }

    // The C layouts of contact.h in double precision (checked against offsetof: dContactGeom 96
    // bytes, dSurfaceParameters 120, dContact 248 with geom at 120 and fdir1 at 216).
    [StructLayout(LayoutKind.Sequential)]
    internal struct DContactGeom
    {
        internal double px, py, pz, pw;
        internal double nx, ny, nz, nw;
        internal double depth;
        internal IntPtr g1, g2;
        internal int side1, side2;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct DContact
    {
        internal int mode;
        internal double mu, mu2, rho, rho2, rhoN, bounce, bounceVel, softErp, softCfm, motion1, motion2, motionN, slip1, slip2;
        internal DContactGeom geom;
        internal double fdir1x, fdir1y, fdir1z, fdir1w;
    }
}
