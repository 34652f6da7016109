/*
 * Runs a replayable test of a sphere colliding with the level, and does so only while
 * PhysicsExperiment.Do is true. Init opens a PhysicsExperimentControls window whose trackbar picks
 * a frame. Every Process call rebuilds the world from scratch, then calls RenderClass.animate once
 * per frame up to that value, so moving the trackbar replays the same motion from the start. Each
 * step gathers the level's non-passable surfaces as polygons and moves the sphere with
 * collision.collideAndStop, which scales space so the sphere has radius one, asks calcColliders
 * for the nearest contacts and stops the move there. Init must run before Process, and Process
 * before Render.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Valvilio
{
  public static class PhysicsExperiment
  {
    /// <summary>
    /// Init, Shutdown, Process, Render and Render2D all return at once while this is false.
    /// </summary>
    public static bool Do = false;
    /// <summary>
    /// Tolerance for the unit-radius tests in collision space, such as 1 - EPSILON as the touching
    /// distance and the near-parallel checks.
    /// </summary>
    const double EPSILON = 0.000001;

    public static void Init()
    {
      if (!PhysicsExperiment.Do)
        return;
      ctrls = new PhysicsExperimentControls();
      ctrls.Show();
      InitWorld();
    }

    public static void Shutdown()
    {
      if (!PhysicsExperiment.Do)
        return;
      // Drops the world, then closes, disposes and clears the form so a later Init creates a fresh
      // one.
      ShutdownWorld();
      if (ctrls != null)
      {
        ctrls.Close();
        ctrls.Dispose();
        ctrls = null;
      }
    }

    static void InitWorld()
    {
      // Drops any previous world, reseeds the shared Program.random with a fixed seed and builds a
      // fresh RenderClass, so each rebuild starts from the same state: camera at (0.2, 0, 0.5)
      // with zero velocity.
      ShutdownWorld();
      Program.random = new Random(1337);
      render = new RenderClass();
    }

    static void ShutdownWorld()
    {
      render = null;
    }

    public static void Process(double dt, double truedt)
    {
      if (!PhysicsExperiment.Do)
        return;
      double fps = 15;
      dt = 1.0 / fps;
      // The frame count is the trackbar value, from 0 to 350, so ctrls must exist, and only Init
      // creates it.
      int frames = ctrls.time.Value;
      // The world is rebuilt and every frame is simulated again on each call; at frame 350 that is
      // 350 animate steps per call, and each step rebuilds the polygon list and tests every
      // polygon.
      InitWorld();
      for (int i = 0; i < frames; i++)
      {
        render.animate();
      }
    }

    public static void Render(Renderer r, double dt, double truedt)
    {
      if (!PhysicsExperiment.Do)
        return;
      // Needs render, which exists once Process has run. radiusVector.x is used as the radius, so
      // the drawn sphere matches the collision shape only while all three components are equal.
      r.DrawSphere(render.cameraPosition, render.radiusVector.x, Color4.pink(0.6));
    }

    public static void Render2D(Renderer r, Box2 rc, double dt, double truedt)
    {
      if (!PhysicsExperiment.Do)
        return;
      Box2 area = rc.Portion(0.3, 0.3, 0.6, 0.6);
      Mat3 transform = Mat3.Scaling(area.Size) * Mat3.Translation(area.Center);
    }

    static RenderClass render = null;
    static PhysicsExperimentControls ctrls = null;

    public static class FluidUtils
    {
      /// <summary>
      /// Multiplies the three axis rotations in the order Z, Y, X; animate passes only the Y angle.
      /// </summary>
      public static Mat4 rotation(double xTheta, double yTheta, double zTheta)
      {
        return Mat4.RotationZ(zTheta) * Mat4.RotationY(yTheta) * Mat4.RotationX(xTheta);
      }

      public static Vec3 extractZVector(Mat4 m)
      {
        // Reads entries _13, _23 and _33, the third column of the matrix.
        return new Vec3(m._13, m._23, m._33);
      }

      /// <summary>
      /// The time is a distance along the ray's unit direction, not a multiple of vector, and is
      /// negative when the plane lies behind the origin. Example: n (0,0,1), d 0, origin (0,0,5),
      /// vector (0,0,-2) gives denom -1 and time -(5+0)/-1 = 5. Only an exactly zero denom, a ray
      /// parallel to the plane, returns false.
      /// </summary>
      public static bool intersect(Plane3 p, Ray3 r, out double time)
      {
        time = 0;
        double denom = p.n * r.normal;
        if (denom == 0)
          return false;
        double distFromPlaneOrigin = p.n * r.origin;
        time = -((distFromPlaneOrigin + p.d) / denom);
        return true;
      }

      /// <summary>
      /// Projects p onto the segment as a distance t along its unit direction. Example with a
      /// (0,0,0) and b (2,0,0): p (1,1,0) gives t 1 and returns (1,0,0) with edge true; p (3,1,0)
      /// gives t 3 &gt; 2 and returns b with edge false. edge is true only when the result was not
      /// clamped to an end.
      /// </summary>
      public static Vec3 closestPointOnLineSegment(Vec3 a, Vec3 b, Vec3 p, out bool edge)
      {
        Vec3 ab = p - a;
        Vec3 AB = (b - a).Unit;
        edge = false;
        double t = AB * ab;
        if (t < 0) return a;

        double mag = (b - a).Magnitude;
        if (t > mag) return b;

        edge = true;
        return a + (AB * t);
      }

      public static bool isPointInsideEdge(Vec3 a, Vec3 b, Vec3 p)
      {
        // True when p lies within the sphere that has ab as its diameter; for p on the line
        // through a and b, that means between them, ends included. Example on one axis with a 0
        // and b 2: p 1 gives (-1)(1) = -1, true; p 3 gives (-3)(-1) = 3, false.
        return ((a - p) * (b - p)) <= 0;
      }
    }

    public struct Ray3
    {
      public Vec3 origin;
      public Vec3 vector;

      public Ray3(Vec3 _origin, Vec3 _vector)
      {
        this.origin = _origin;
        this.vector = _vector;
      }

      public Vec3 normal { get { return this.vector.Unit; } }
      public Vec3 end() { return this.origin + this.vector; }
      /// <summary>
      /// len is a distance along the unit direction, not a fraction of vector.
      /// </summary>
      public Vec3 end(double len) { return this.origin + (this.normal * len); }
      public double length { get { return this.vector.Magnitude; } }
    }

    public class Primitive : Poly3
    {
      /// <summary>
      /// Walks each edge as the pair (previous vertex, vertex i), starting with the closing edge
      /// from the last vertex to vertex 0, and keeps the nearest clamped point; ties keep the
      /// earlier edge. Needs at least one vertex. When the winner lies inside an edge, e0 and e1
      /// are that edge's ends.
      /// </summary>
      public Vec3 ClosestPointOnPerimeter(Vec3 p, out Vec3 e0, out Vec3 e1, out bool edgeFlag)
      {
        bool first = false;
        double minDist = 0;
        Vec3 v = Vec3.Zero;
        Vec3 vTemp0 = Vec3.Zero;
        Vec3 vTemp1 = Vec3.Zero;
        int nTemp = 0;
        Vec3 s = this[Count - 1];
        edgeFlag = false;
        for (int i = 0; i < Count; i++)
        {
          Vec3 e = this[i];
          bool edgeOut;
          Vec3 res = FluidUtils.closestPointOnLineSegment(s, e, p, out edgeOut);
          double dist = (res - p).Magnitude;
          if ((!first) || (dist < minDist))
          {
            minDist = dist;
            v = res;
            vTemp0 = s;
            vTemp1 = e;
            edgeFlag = edgeOut;
            nTemp = i;
            first = true;
          }
          s = e;
        }
        // The winner is a vertex. nTemp moves to index it (the edge's start if the point is nearer
        // vTemp0), and e0 and e1 become its two neighbours. Example on a square: vertex 0 wins at
        // edge i 0 (vertex 3 to 0), so nTemp stays 0 and e0, e1 are vertices 3 and 1.
        if (edgeFlag == false)
        {
          if ((v - vTemp0).Magnitude < (v - vTemp1).Magnitude)
            nTemp = (nTemp == 0) ? Count - 1 : nTemp - 1;
          int en = nTemp - 1;
          if (en < 0) en = Count - 1;
          int ep = nTemp + 1;
          if (ep >= Count) ep = 0;
          e0 = this[en];
          e1 = this[ep];
        }
        else
        {
          e0 = vTemp0;
          e1 = vTemp1;
        }
        return v;
      }
    }

    public enum CollisionType
    {
      None,
      Embedded,
      Edge,
      Point,
      Surface,
    }

    /// <summary>
    /// One contact found by calcColliders, in unit-sphere space: collisionDistance is the travel
    /// along the ray's unit direction to the contact (negative for Embedded), and collisionPlane is
    /// the plane the sphere touches.
    /// </summary>
    public class Collision
    {
      public Primitive collider;
      public double collisionDistance;
      public Plane3 collisionPlane;
      public CollisionType collisionType;
    }

    public static class collision
    {
      /// <summary>
      /// calcColliders ignores polygons found in this list by List.Contains; the list is static and
      /// kept across calls.
      /// </summary>
      public static List<Primitive> skipList = new List<Primitive>();

      /// <summary>
      /// Scales space by 1 / radiusVector so the ellipsoid with those semi-axes becomes the unit
      /// sphere calcColliders expects. It transforms copies of every polygon and of the ray, then
      /// scales the stopping point back. Example with radiusVector (0.1,0.1,0.1): a centre at
      /// (0.2,0,0.5) becomes (2,0,5).
      /// </summary>
      public static Vec3 collideAndStop(Vec3 radiusVector, List<Primitive> polygonList, Ray3 r)
      {
        Mat4 a = Mat4.Scaling(1.0 / radiusVector);
        List<Primitive> transformedPolygonList = new List<Primitive>();
        foreach (Primitive pd in polygonList)
        {
          Primitive polygon = new Primitive();
          foreach (Vec3 tv in pd)
          {
            polygon.Add(tv.Transformed(a));
          }
          transformedPolygonList.Add(polygon);
        }
        Ray3 transformedRay = new Ray3(r.origin.Transformed(a), r.vector.Transformed(a));

        List<Collision> colliders = calcColliders(transformedPolygonList, transformedRay);

        // With no hit, the full move is taken. calcColliders keeps only contacts within EPSILON of
        // one distance, so checking the first is enough. A negative embedded distance puts the end
        // behind the origin along the ray.
        Vec3 end = transformedRay.end();
        if (colliders.Count > 0)
        {
          if (colliders[0].collisionDistance < transformedRay.length)
          {
            end = transformedRay.end(colliders[0].collisionDistance);
          }
        }

        a = Mat4.Scaling(radiusVector);
        return end.Transformed(a);
      }

      /// <summary>
      /// Uses Halfspace as a signed distance: a centre 1 - EPSILON or more in front cannot touch.
      /// Otherwise the centre is projected onto the plane. Inside the polygon that projection is
      /// the deepest point; outside, it is replaced by the closest perimeter point, which must lie
      /// within the unit radius. calcColliders calls this only after dropping centres on or behind
      /// the plane.
      /// </summary>
      static bool isEmbedded(Primitive p, Vec3 sphereCenter, out Vec3 innerMostPoint)
      {
        double halfspace = p.Plane.Value.Halfspace(sphereCenter);
        if (halfspace > 1 - EPSILON)
        {
          innerMostPoint = Vec3.Zero;
          return false;
        }

        innerMostPoint = sphereCenter - p.Plane.Value.n * halfspace;
        if (p.HitTest(innerMostPoint, 0) == false)
        {
          Vec3 e0, e1;
          bool f;
          innerMostPoint = p.ClosestPointOnPerimeter(innerMostPoint, out e0, out e1, out f);
          if ((innerMostPoint - sphereCenter).Magnitude > 1 - EPSILON)
            return false;
        }
        return true;
      }

      /// <summary>
      /// Intersects a unit sphere with a ray of unit direction: b is center's distance projected on
      /// the ray, a*a - b*b the squared distance from the line, and b - sqrt(c) the first crossing.
      /// Example: center (0,0,5), origin zero, direction (0,0,1) gives a 5, b 5, c 1, time 4. The
      /// time is negative when the origin is inside the sphere.
      /// </summary>
      static bool unitSphereIntersection(Vec3 center, Ray3 r, out double time)
      {
        Vec3 dp = center - r.origin;
        double a = dp.Magnitude;
        double b = dp * r.normal;
        double c = 1 - (a * a - b * b);
        if (c < 0)
        {
          time = 0;
          return false;
        }
        time = b - Math.Sqrt(c);
        return true;
      }

      /// <summary>
      /// Works in unit-sphere space, where r.origin is the sphere centre and r.vector the move.
      /// Each polygon is classed as an Embedded, Surface, Edge or Point contact and filtered by
      /// distance and facing, and only the nearest group is returned.
      /// </summary>
      public static List<Collision> calcColliders(List<Primitive> polygonList, Ray3 r)
      {
        List<Collision> colliders = new List<Collision>();

        foreach (Primitive pd in polygonList)
        {
          double surfaceIntersection = double.MaxValue;

          // determines wheter we hit the point, edge or surface of a polygon
          Plane3 collisionPlane = new Plane3();
          CollisionType type = CollisionType.None;
          if (skipList.Contains(pd))
          {
            continue;
          }
          // Centres on or behind the polygon plane are skipped, so back faces never collide.
          if (pd.Plane.Value.Halfspace(r.origin) <= 0)
          {
            continue;
          }
          // origin is the point of the sphere nearest the plane; casting it along the move finds
          // where the sphere first meets the infinite plane. A move exactly parallel to the plane
          // drops the polygon.
          Vec3 origin = r.origin - pd.Plane.Value.n;
          Ray3 intersectionRay = new Ray3(origin, r.normal);
          if (!FluidUtils.intersect(pd.Plane.Value, intersectionRay, out surfaceIntersection))
          {
            continue;
          }
          Vec3 embeddedPoint;
          if (isEmbedded(pd, r.origin, out embeddedPoint))
          {
            // Penetration gives a distance of at most -EPSILON, and the contact normal points from
            // the deepest point to the centre.
            surfaceIntersection = (embeddedPoint - r.origin).Magnitude - 1;
            collisionPlane = new Plane3((r.origin - embeddedPoint).Unit, embeddedPoint);
            type = CollisionType.Embedded;
          }
          else
          {
            Vec3 point = origin + (r.normal * surfaceIntersection);
            if (pd.HitTest(point, EPSILON) == true)
            {
              // Plane hits more than EPSILON behind the start are dropped.
              if (surfaceIntersection < -EPSILON)
                continue;
              collisionPlane = pd.Plane.Value;
              type = CollisionType.Surface;
            }
            else
            {
              Vec3 start, end;
              bool flag;
              // The plane hit missed the polygon, so the contact is at the perimeter point nearest
              // that hit; flag false means a vertex, true a point inside an edge.
              Vec3 planeTestPoint = pd.ClosestPointOnPerimeter(point, out start, out end, out flag);
              if (flag == false)
              {
                // Casting backwards from the vertex to the current sphere gives the travel until
                // the vertex touches the sphere; origin becomes that contact point on the sphere.
                Ray3 invertedIntersectionRay = new Ray3(planeTestPoint, -r.normal);
                if (!unitSphereIntersection(r.origin, invertedIntersectionRay, out surfaceIntersection))
                {
                  continue;
                }
                origin = planeTestPoint - (r.normal * surfaceIntersection);
                collisionPlane = new Plane3((r.origin - origin).Unit, planeTestPoint);
                Vec3 viVector = r.origin - collisionPlane.Point;
                // A move away from the vertex cannot reach it.
                if (r.vector * viVector > 0)
                {
                  continue;
                }
                // The contact normal must not oppose the polygon normal, and both neighbouring
                // vertices must lie on or behind the contact plane.
                if ((collisionPlane.n * pd.Plane.Value.n < 0) || (collisionPlane.Halfspace(start) > 0) || (collisionPlane.Halfspace(end) > 0))
                  continue;
                type = CollisionType.Point;
              }
              else
              {
                Vec3 edge = (end - start).Unit;
                // Moves within EPSILON of parallel to the edge are dropped.
                if (Math.Abs(r.normal * edge) > (1 - EPSILON))
                  continue;

                // This plane contains the edge and the move direction. If the centre is 1 -
                // EPSILON or more from it, the swept sphere never reaches the edge line.
                Plane3 solverPlane = new Plane3(r.normal ^ edge, end);
                Vec3 solverIntersectionPoint = solverPlane.NearestPointToPoint(r.origin);
                // numerical precision issues
                if ((solverIntersectionPoint - r.origin).Magnitude > (1 - EPSILON))
                  continue;
                Vec3 spherePoint = MathLib.ClosestPointOnLineToPoint(solverIntersectionPoint, start, end);
                Ray3 solverIntersectionRay = new Ray3(spherePoint, solverIntersectionPoint - spherePoint);
                double t;
                if (!unitSphereIntersection(r.origin, solverIntersectionRay, out t))
                {
                  continue;
                }
                // origin is the point of the current sphere that first reaches the edge line.
                origin = solverIntersectionRay.end(t);
                // ^ binds more loosely than -, so this is ((end - start) ^ r.normal) ^ (end -
                // start), a normal perpendicular to the edge. The plane it defines contains the
                // edge, and the contact point cast along the move must land between start and end.
                Vec3 localVector = ((end - start) ^ r.normal ^ end - start).Unit;
                Plane3 localPlane = new Plane3(localVector, start);
                Ray3 localIntersectionRay = new Ray3(origin, r.normal);
                FluidUtils.intersect(localPlane, localIntersectionRay, out t);
                if (!FluidUtils.isPointInsideEdge(start, end, localIntersectionRay.end(t)))
                {
                  continue;
                }
                collisionPlane = new Plane3((r.origin - origin).Unit, planeTestPoint);
                // The polygon centroid must lie clearly behind the contact plane.
                double localCentroid = collisionPlane.Halfspace(pd.Centroid);
                // the center point being slightly on the wrong side given
                // the normals facing the right direction is actually allowed
                if (localCentroid > -EPSILON)
                  continue;
                if (collisionPlane.n * pd.Plane.Value.n < 0)
                  continue;
                Ray3 intersectionTestRay = new Ray3(origin, r.normal);
                // The distance runs from the contact point along the move to the contact plane;
                // values below -1 are dropped.
                FluidUtils.intersect(collisionPlane, intersectionTestRay, out surfaceIntersection);
                if (surfaceIntersection < (-1))
                  continue;
                type = CollisionType.Edge;
              }
            }
          }
          // Non-embedded contacts beyond the move length, or on planes not facing against the
          // move, are dropped; embedded contacts always pass these checks.
          if ((type != CollisionType.Embedded) && (surfaceIntersection > r.length))
            continue;
          if ((type != CollisionType.Embedded) && (((collisionPlane.n * r.normal) >= 0)))
            continue;

          if (colliders.Count > 0)
          {
            #region dreaded suppression
            // Keeps only the nearest group. A contact nearer by more than EPSILON replaces the
            // list; a farther one is dropped. One at the same distance is added unless a kept
            // contact already has a normal within EPSILON of its own. Example: with a contact kept
            // at 0.5, a new one at 0.3 clears the list and is added; a new one at 0.5 with the
            // same normal is dropped.
            if (Math.Abs(surfaceIntersection - colliders[0].collisionDistance) > EPSILON)
            {
              if (surfaceIntersection < colliders[0].collisionDistance)
              {
                colliders.Clear();
              }
              else if (surfaceIntersection > colliders[0].collisionDistance)
              {
                continue;
              }
            }
            else
            {
              bool skip = false;
              foreach (Collision c in colliders)
              {
                if (c.collisionPlane.n * collisionPlane.n > (1 - EPSILON))
                {
                  skip = true;
                  break;
                }
              }
              if (skip)
                continue;
            }
            #endregion
          }

          Collision col = new Collision();
          col.collider = pd;
          col.collisionDistance = surfaceIntersection;
          col.collisionPlane = collisionPlane;
          col.collisionType = type;
          colliders.Add(col);
        }
        return colliders;
      }
    }

    /// <summary>
    /// State of the moving sphere: cameraPosition is its centre in world units and radiusVector its
    /// semi-axes.
    /// </summary>
    public class RenderClass
    {
      public Vec3 velocityVector = Vec3.Zero;
      public Vec3 gravityVector = new Vec3(0, 0, -0.1);
      public Vec3 cameraPosition = new Vec3(0.2, 0, 0.5);
      public Vec3 radiusVector = Vec3.One * 0.1;
      public bool lButton;
      public double xrot, yrot;

      /// <summary>
      /// One step: the left button pushes along the Z column of a rotation by yrot only; speed is
      /// capped at 150 and damped by 0.6, then gravity is added. With zero velocity and no button,
      /// the move is (0,0,-0.1).
      /// </summary>
      public void animate()
      {
        if (this.lButton)
        {
          Vec3 v = FluidUtils.extractZVector(FluidUtils.rotation(0, yrot, 0));
          this.velocityVector += v;
        }

        if (this.velocityVector.Magnitude > 150)
          this.velocityVector = this.velocityVector.Unit * 150;
        this.velocityVector *= 0.6;
        this.velocityVector += this.gravityVector;

        Ray3 ray = new Ray3(this.cameraPosition, this.velocityVector);

        List<Primitive> polygonList = new List<Primitive>();
        foreach (Surface sd in Game.Level.Surfaces)
        {
          // Surfaces whose adjoin id is in range and flagged Passable are left out. Every other
          // surface becomes a polygon built from the level's vertex positions.
          if ((sd.AdjoinId >= 0) && (sd.AdjoinId < Game.Level.Adjoins.Count)
            && ((Game.Level.Adjoins[sd.AdjoinId].Flags & Adjoin.Flag.Passable) != 0)) continue;
          Primitive p = new Primitive();
          foreach (Surface.Vertex v in sd.Vertices)
          {
            p.Add(Game.Level.Vertices[v.VertexId]);
          }
          polygonList.Add(p);
        }

        // The camera moves to wherever collideAndStop ends the ray.
        cameraPosition = collision.collideAndStop(radiusVector, polygonList, ray);
        Vec3 asdasd = Vec3.Zero;
        // Velocity is zeroed after each step, so nothing carries over and each step starts from
        // rest.
        velocityVector = asdasd;
      }
    }
  }

  /// <summary>
  /// Frame picker for the experiment: Process reads time.Value as the number of steps to replay.
  /// </summary>
  public class PhysicsExperimentControls: System.Windows.Forms.Form
  {
    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.time = new System.Windows.Forms.TrackBar();
      this.playbutton = new System.Windows.Forms.Button();
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.prevframe = new System.Windows.Forms.Button();
      this.nextframe = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.time)).BeginInit();
      this.SuspendLayout();
      // 
      // time
      // 
      this.time.Location = new System.Drawing.Point(12, 189);
      this.time.Maximum = 350;
      this.time.Name = "time";
      this.time.Size = new System.Drawing.Size(545, 45);
      this.time.TabIndex = 0;
      // 
      // playbutton
      // 
      this.playbutton.Location = new System.Drawing.Point(80, 108);
      this.playbutton.Name = "playbutton";
      this.playbutton.Size = new System.Drawing.Size(75, 23);
      this.playbutton.TabIndex = 1;
      this.playbutton.Text = "Play";
      this.playbutton.UseVisualStyleBackColor = true;
      this.playbutton.Click += new System.EventHandler(this.playbutton_Click);
      // 
      // timer1
      // 
      this.timer1.Interval = 65;
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // prevframe
      // 
      this.prevframe.Location = new System.Drawing.Point(183, 108);
      this.prevframe.Name = "prevframe";
      this.prevframe.Size = new System.Drawing.Size(30, 23);
      this.prevframe.TabIndex = 2;
      this.prevframe.Text = "<";
      this.prevframe.UseVisualStyleBackColor = true;
      this.prevframe.Click += new System.EventHandler(this.prevframe_Click);
      // 
      // nextframe
      // 
      this.nextframe.Location = new System.Drawing.Point(219, 108);
      this.nextframe.Name = "nextframe";
      this.nextframe.Size = new System.Drawing.Size(30, 23);
      this.nextframe.TabIndex = 3;
      this.nextframe.Text = ">";
      this.nextframe.UseVisualStyleBackColor = true;
      this.nextframe.Click += new System.EventHandler(this.nextframe_Click);
      // 
      // PhysicsExperimentControls
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(569, 436);
      this.Controls.Add(this.nextframe);
      this.Controls.Add(this.prevframe);
      this.Controls.Add(this.playbutton);
      this.Controls.Add(this.time);
      this.Name = "PhysicsExperimentControls";
      this.Text = "PhysicsExperimentControls";
      this.TopMost = true;
      ((System.ComponentModel.ISupportInitialize)(this.time)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Range 0 to 350; public so Process can read it.
    /// </summary>
    public System.Windows.Forms.TrackBar time;
    private System.Windows.Forms.Button playbutton;
    private System.Windows.Forms.Timer timer1;
    private System.Windows.Forms.Button prevframe;
    private System.Windows.Forms.Button nextframe;
    /// <summary>
    /// Matches whether timer1 is running.
    /// </summary>
    public bool Playing = false;

    public PhysicsExperimentControls()
    {
      this.InitializeComponent();
    }

    private void playbutton_Click(object sender, EventArgs e)
    {
      if (this.Playing)
        this.playbutton.Text = "Play";
      else
        this.playbutton.Text = "Stop";
      this.Playing = !this.Playing;
      this.timer1.Enabled = this.Playing;
    }

    private void timer1_Tick(object sender, EventArgs e)
    {
      // While playing, the last frame wraps to 0, and that wrap uses one tick.
      if (this.time.Value == this.time.Maximum)
      {
        this.time.Value = 0;
        return;
      }
      this.time.Value += 1;
    }

    private void prevframe_Click(object sender, EventArgs e)
    {
      // TrackBar rejects values outside its range, so stepping stops at each end.
      if (this.time.Value > 0)
        this.time.Value -= 1;
    }

    private void nextframe_Click(object sender, EventArgs e)
    {
      if (this.time.Value < this.time.Maximum)
        this.time.Value += 1;
    }
  }
}
