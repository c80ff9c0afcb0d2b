using System;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using ODE;
using ODE.Geoms;

namespace Engine
{
    /// <summary>
    /// Model whose position and rotation are read from and written to an ODE geom, so once attached
    /// to a body the simulation drives where it is drawn. Translate and Rotation need a geom, so
    /// one of the CreatePhysical methods must run first.
    /// </summary>
    public class PhysicalModel : Model, ICollidable, IPhysical, IDynamic
    {
        private Geom geom;
        private Body body;
        private Vector3 geomTranslate;
        private Matrix geomTranslateMatrix;

        private float mu; // The "mu" constant used for friction in ODE
        private float bounce; // The "bounce" constant used for collisions in ODE

        private uint collideBits; // Used for collision filtering in ODE

        private SoundEffect collisionSound;
        private SoundEffect slideSound;

        public override Microsoft.DirectX.Vector3 Translate
        {
            // Returns the ODE's position, so when the body of ODE has moved, we can get it
            get { return geom.Position; }
            set
            {
                // Sets the ODE's position
                geom.Position = value;
                HasMoved = true;
            }
        }

        public override Microsoft.DirectX.Matrix Rotation
        {
            // Returns the ODE's rotation, so when the body of ODE has moved, we can get it
            get { return geom.Rotation; }
            set
            {
                // Sets the ODE's rotation
                geom.Rotation = value;
                HasMoved = true;
            }
        }

        protected override void CalculateMatrix()
        {
            // geomTranslate is the geom's centre in mesh space. The mesh is first shifted by its
            // negation, so that centre lands on the geom position. For example, with a centre of
            // (0,1,0) the mesh is moved down by 1 and then placed at Translate.
            if (geomTranslate == Vector3.Empty)
            {
                // If the geomtry doesn't have a translation, we don't do those matrix multiplications for efficiency
                matrix = this.Scaling * this.Rotation * Matrix.Translation(this.Translate);
            }
            else
            {
                // Calculates the world matrix
                matrix = this.geomTranslateMatrix * this.Scaling * this.Rotation * Matrix.Translation(this.Translate);
            }
            // Cleared only after the matrix is rebuilt. The setters and Update set it again
            // whenever the pose may have changed.
            HasMoved = false; // matrix is up to date
        }

        public Vector3 GeomTranslate
        {
            get { return geomTranslate; }
            set
            {
                geomTranslate = value;
                // Negated because this matrix moves the mesh so its bounding centre sits on the
                // geom, not the other way round.
                geomTranslateMatrix = Matrix.Translation(-geomTranslate);
                // The world matrix depends on this offset, so it must be rebuilt.
                HasMoved = true;
            }
        }

        public SoundEffect CollisionSound
        {
            get { return collisionSound; }
            set
            {
                // The model owns its sound: a replaced sound is disposed here.
                if (collisionSound != null)
                {
                    collisionSound.Dispose();
                }
                collisionSound = value;
                if (collisionSound != null)
                {
                    // Ties the sound to this model so it is played from the model's place.
                    collisionSound.Source = this;
                }
            }
        }

        public SoundEffect SlideSound
        {
            get { return slideSound; }
            set
            {
                if (slideSound != null)
                {
                    slideSound.Dispose();
                }
                slideSound = value;
                if (slideSound != null)
                {
                    slideSound.Source = this;
                }
            }
        }

        public PhysicalModel(string name) : base(name)
        {
            this.Init();
        }

        public PhysicalModel(string name, string meshPath)
            : base(name, meshPath)
        {
            this.Init();
        }

        private void Init()
        {
            // These defaults are also restored by DisposePhysical, so Mu, Bounce and CollideBits
            // must be set again after any CreatePhysical call.
            mu = 1f;
            bounce = 0.5f;
            collideBits = 1; // Default category standing for this model
            geomTranslate = Vector3.Empty;
            geomTranslateMatrix = Matrix.Identity;
        }

        public void CreatePhysicalBox(float mass, float width, float height, float depth, bool dynamic)
        {
            // Creating a shape again first frees the old body and geom and removes them from the
            // space.
            if (geom != null)
            {
                // Has created physical representation, so recreate it
                this.DisposePhysical();
            }

            // Creates ODE body
            body = new Body(GameWorld.Instance().OdeWorld);
            body.Mass = Mass.BoxTotal(mass, width, height, depth);

            // Creates ODE box geom
            geom = new Box(width, height, depth);

            // Joins the collision space only if the model is already in the world. Otherwise the
            // geom stays outside any space until AddToOdeSpace is called.
            if (GameWorld.Instance().ContainsObject(this))
            {
                this.AddToOdeSpace();
            }

            // A dynamic geom is attached to the body, so the simulation moves it. A static geom
            // keeps its own pose, and the body exists but does nothing to it.
            if (dynamic)
            {
                geom.RigidBody = body;
            }
        }

        public void CreatePhysicalSphere(float mass, float radius, bool dynamic)
        {
            if (geom != null)
            {
                // Has created physical representation, so recreate it
                this.DisposePhysical();
            }

            // Creates ODE body
            body = new Body(GameWorld.Instance().OdeWorld);
            body.Mass = Mass.SphereTotal(mass, radius);

            // Creates ODE sphere geom
            geom = new Sphere(radius);

            if (GameWorld.Instance().ContainsObject(this))
            {
                this.AddToOdeSpace();
            }

            if (dynamic)
            {
                geom.RigidBody = body;
            }
        }

        public void CreatePhysicalCylinder(float mass, float radius, float length, bool dynamic)
        {
            if (geom != null)
            {
                // Has created physical representation, so recreate it
                this.DisposePhysical();
            }

            // Creates ODE body
            body = new Body(GameWorld.Instance().OdeWorld);
            // Direction 3 is the z axis, along which the capped cylinder geom lies.
            body.Mass = Mass.CappedCylinderTotal(mass, 3, radius, length);

            // Creates ODE capped cylinder geom
            geom = new CappedCylinder(radius, length);

            if (GameWorld.Instance().ContainsObject(this))
            {
                this.AddToOdeSpace();
            }

            if (dynamic)
            {
                geom.RigidBody = body;
            }
        }

        /// <summary>
        /// No mass is set here, so the body keeps whatever mass it was created with.
        /// </summary>
        public void CreatePhysicalRay(float mass, Vector3 origin, Vector3 direction, float length, bool dynamic)
        {
            if (geom != null)
            {
                // Has created physical representation, so recreate it
                this.DisposePhysical();
            }

            // Creates ODE body
            body = new Body(GameWorld.Instance().OdeWorld);

            // Creates ODE ray geom
            geom = new Ray(origin, direction, length);

            if (GameWorld.Instance().ContainsObject(this))
            {
                this.AddToOdeSpace();
            }

            if (dynamic)
            {
                geom.RigidBody = body;
            }
        }

        public void CreatePhysicalPlane(Vector3 normal, float D, float length, bool dynamic)
        {
            if (geom != null)
            {
                // Has created physical representation, so recreate it
                this.DisposePhysical();
            }

            // Creates ODE body
            body = new Body(GameWorld.Instance().OdeWorld);

            // Creates ODE plane geom
            geom = new Plane(normal, length);
            (geom as Plane).D = D;

            // The plane's D is set after construction and before the geom can enter the space.
            if (GameWorld.Instance().ContainsObject(this))
            {
                this.AddToOdeSpace();
            }

            if (dynamic)
            {
                geom.RigidBody = body;
            }
        }

        /// <summary>
        /// Creates a triangle mesh, a object takes this physical mesh as its collision boundary.
        /// </summary>
        /// <param name="mass">mass(kg)</param>
        public void CreatePhysicalMesh(float mass, bool dynamic)
        {
            // Without a mesh nothing changes, and any earlier physical shape is kept.
            if (meshID == null)
            {
                return;
            }

            if (geom != null)
            {
                // Has created physical representation, so recreate it
                this.DisposePhysical();
            }

            // Gets vertex positions and indices to create physical mesh
            Mesh clonedMesh = ResourceCenter.Instance().GetMesh(meshID).Clone(
                MeshFlags.Managed,
                VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1,
                ResourceCenter.Instance().GetMesh(meshID).Device);
            CustomVertex.PositionNormalTextured[] vertices = clonedMesh.LockVertexBuffer(typeof(CustomVertex.PositionNormalTextured), LockFlags.None, clonedMesh.NumberVertices) as CustomVertex.PositionNormalTextured[];
            Vector3[] vertexPositions = new Vector3[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertexPositions[i] = vertices[i].Position;
            }
            clonedMesh.UnlockVertexBuffer();
            
            IndexBuffer ib = clonedMesh.IndexBuffer;
            // Indices are read as 16-bit values, three per face, so the mesh must use a 16-bit
            // index buffer.
            short[] indices = ib.Lock(0, typeof(short), LockFlags.None, clonedMesh.NumberFaces * 3) as short[];
            ib.Unlock();

            // Creates triangle mesh geom
            geom = new TriMesh(vertexPositions, indices);
            // The geom has its own copy of the positions and indices, so the clone can go.
            clonedMesh.Dispose();

            // Creates ODE body
            body = new Body(GameWorld.Instance().OdeWorld);
            // The collision shape is the exact mesh, but the mass is spread as if over a 1x1x1
            // box.
            body.Mass = Mass.BoxTotal(mass, 1f, 1f, 1f);

            if (GameWorld.Instance().ContainsObject(this))
            {
                this.AddToOdeSpace();
            }

            if (dynamic)
            {
                geom.RigidBody = body;
            }
        }

        /// <summary>
        /// Creates the boundary of a sphere touching all points of a model.
        /// </summary>
        /// <param name="mass">mass(kg)</param>
        public void CreatePhysicalBoundingSphere(float mass, bool dynamic)
        {
            if (meshID == null)
            {
                return;
            }

            if (geom != null)
            {
                // Has created physical representation, so recreate it
                this.DisposePhysical();
            }

            // Computes bounding sphere of model 
            Mesh mesh = ResourceCenter.Instance().GetMesh(meshID);
            float radius = 0f;
            Vector3 center = Vector3.Empty;
            using (VertexBuffer vb = mesh.VertexBuffer)
            {
                GraphicsStream gs = vb.Lock(0, 0, LockFlags.None);
                // The returned centre is in mesh space, so it is not the model's world position.
                radius = Geometry.ComputeBoundingSphere(gs, mesh.NumberVertices, mesh.VertexFormat, out center);
                vb.Unlock();
            }

            // Creates physical sphere
            this.CreatePhysicalSphere(mass, radius, dynamic);

            // Sets ODE position(at center of sphere)
            this.GeomTranslate = this.Translate = center;
        }

        /// <summary>
        /// Creates the boundary of a box touching all points of a model.
        /// </summary>
        /// <param name="mass">mass(kg)</param>
        public void CreatePhysicalBoundingBox(float mass, bool dynamic)
        {
            if (meshID == null)
            {
                return;
            }

            if (geom != null)
            {
                // It has created physical representation, so recreate it
                this.DisposePhysical();
            }

            // Computes the box boundary of the model
            Mesh mesh = ResourceCenter.Instance().GetMesh(meshID);
            Vector3 min = new Vector3(), max = new Vector3();
            using (VertexBuffer vb = mesh.VertexBuffer)
            {
                GraphicsStream gs = vb.Lock(0, 0, LockFlags.None);
                Geometry.ComputeBoundingBox(gs, mesh.NumberVertices, mesh.VertexFormat, out min, out max);
                vb.Unlock();
            }

            // Creates box
            this.CreatePhysicalBox(mass, max.X - min.X, max.Y - min.Y, max.Z - min.Z, dynamic);

            // Sets ODE position
            this.GeomTranslate = this.Translate = new Vector3((max.X + min.X) * 0.5f, (max.Y + min.Y) * 0.5f, (max.Z + min.Z) * 0.5f);
        }

        /// <summary>
        /// Expects both body and geom to exist. It leaves the space before destroying, so the space
        /// never holds a destroyed geom.
        /// </summary>
        private void DisposePhysical()
        {
            // Removes it from ODE
            this.RemoveFromOdeSpace();
            body.Destroy();
            body = null;
            geom.Destroy();
            geom = null;

            // Initializes physical constants
            this.Init();
        }

        // Implements ICollidable
        #region ICollidable members

        public event EventHandler Contacted;

        public float Mu
        {
            get { return mu; }
            set { mu = value; }
        }

        public float Bounce
        {
            get { return bounce; }
            set { bounce = value; }
        }

        public uint CollideBits
        {
            get { return collideBits; }
            set { collideBits = value; }
        }

        public void ContactedCallback(Object3D obj)
        {
            // Calls the event handler that others may have registered for this event
            if (Contacted != null)
            {
                // The sender passed is the other object in the contact, not this model.
                Contacted(obj, EventArgs.Empty);
            }
        }
        #endregion

        // Implements IPhysical
        #region IPhysical members

        public void AddToOdeSpace()
        {
            if (geom != null)
            {
                // The geom is linked to its model
                geom.UserData = this;

                GameWorld.Instance().OdeSpace.Add(geom);
            }
        }

        public void RemoveFromOdeSpace()
        {
            // The InSpace check makes removal harmless when the geom was never added or is already
            // out.
            if (geom != null && geom.InSpace)
            {
                GameWorld.Instance().OdeSpace.Remove(geom);
            }
        }

        public Body OdeBody
        {
            get { return body; }
        }
        #endregion

        public override void Dispose()
        {
            base.Dispose();
            // Runs after the base Dispose; a model never given a shape has nothing to free.
            if (geom != null)
            {
                this.DisposePhysical();
            }
            // The model owns its sounds, and the setters dispose the ones they replace.
            CollisionSound = null;
            SlideSound = null;
        }

        // Implements IDynamic
        #region IDynamic members
        public virtual void Update(double time, float dT)
        {
            // Only a geom driven by this model's body can move by itself. Static geoms change only
            // through the setters, which already flag the change.
            if (geom != null && geom.Enabled && geom.RigidBody == this.body)
            {
                // If ODE body is enabled, the matrix may change, so has moved variable is set to true every frame
                HasMoved = true;
            }

            // Updates its children
            foreach (Object3D obj in children.Values)
            {
                if (obj is IDynamic)
                {
                    (obj as IDynamic).Update(time, dT);
                }
            }
        }
        #endregion
    }
}
