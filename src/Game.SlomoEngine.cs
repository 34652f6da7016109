/*
 * Drives a slow-motion camera that follows projectiles. Projectiles are added through
 * RegisterProjectile. Process prunes that list and counts down a linger timer. ModifyCamera
 * overrides the caller's camera position, orientation, FOV and time scale, based on the cluster of
 * projectiles nearest the local player. Each override is remembered and resets the timer to 0.35,
 * so after the list empties the last camera is replayed until Process has drained the timer with
 * dt.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvilio
{
    public class SlomoEngine
    {
        /// <summary>
        /// Pairs a projectile with its creation time and the level time at which it is expected to
        /// die. ModifyCamera turns the span between the two into a 0-to-1 progress value that
        /// drives zoom, angle and time scale.
        /// </summary>
        public class ProjectileInstance
        {
            public Thing Projectile;
            public double CreateTime;
            public double KillLeveltime;

            public ProjectileInstance(Thing _Projectile, double _CreateTime, double _KillLeveltime)
            {
                Projectile = _Projectile;
                CreateTime = _CreateTime;
                KillLeveltime = _KillLeveltime;
            }
        }
        public List<ProjectileInstance> SlowMoProjectiles = new List<ProjectileInstance>();
        /// <summary>
        /// Seconds of lingering slomo left. ModifyCamera sets it to 0.35 on every override, and
        /// Process lowers it by dt, never below zero.
        /// </summary>
        private double continueSlomo = 0.0;
        #region Camera memory
        /// <summary>
        /// Values last written by ModifyCamera, replayed while continueSlomo is positive and no
        /// projectiles remain; before the first override they hold their default values.
        /// </summary>
        Vec3 lastCamPos;
        Orient lastCamOrient;
        double lastCamFOV, lastTimeScale;
        #endregion
        public void RegisterProjectile(ProjectileInstance proj)
        {
            SlowMoProjectiles.Add(proj);
        }
        /// <summary>
        /// Entries leave the list when their projectile is destroyed or has lived longer than 8
        /// seconds; the timer uses dt, not truedt.
        /// </summary>
        public void Process(double dt, double truedt)
        {
            // Remove destroyed projectiles
            SlowMoProjectiles.RemoveAll(x => x.Projectile.Destroyed || x.Projectile.AliveTime > 8.0);

            // Keep slomo on for some more time
            continueSlomo = Math.Max(0.0, continueSlomo - dt);
        }

        /// <summary>
        /// Returns false, leaving the refs untouched, when there is no living local player, or when
        /// the list is empty and the linger timer has reached zero.
        /// </summary>
        public bool ModifyCamera(ref Vec3 camPos, ref Orient camOrient, ref double camFOV, ref double timeScale)
        {
            if (Game.LocalPlayer == null || Game.LocalPlayer.Killed)
                return false;

            if (SlowMoProjectiles.Count == 0)
            {
                // Continue slomo even when no projectiles exist
                if (continueSlomo > 0)
                {
                    camPos = lastCamPos;
                    camOrient = lastCamOrient;
                    camFOV = lastCamFOV;
                    timeScale = lastTimeScale;
                    return true;
                }
                return false;
            }

            // Get projectile closest to the player
            Thing closestProj = null;
            // Starting distance for the minimum search; any real projectile distance below it
            // replaces it.
            double projClosePlayerDist = 999999.0;
            foreach (var spp in SlowMoProjectiles)
            {
                double distPlayerToProj = (spp.Projectile.Position - Game.LocalPlayer.Position).Magnitude;
                if (distPlayerToProj < projClosePlayerDist)
                {
                    projClosePlayerDist = distPlayerToProj;
                    closestProj = spp.Projectile;
                }
            }

            // Calculate and cluster together all projectile positions
            double MaxClusterDist = 1.0;
            // Only projectiles within 1 unit of the closest one are averaged; the closest always
            // qualifies, so num is at least 1.
            Vec3 posavg = Vec3.Zero, velavg = Vec3.Zero;
            int num = 0;
            double KILLTIME = 0, STARTTIME = 999999;
            foreach (var sp in SlowMoProjectiles)
            {
                // Only cluster together ones which are within a certain distance of the closest projectile (to the player)
                if ((sp.Projectile.Position - closestProj.Position).Magnitude > MaxClusterDist)
                    continue;

                posavg += sp.Projectile.Position;
                velavg += sp.Projectile.Velocity;
                KILLTIME = Math.Max(KILLTIME, sp.KillLeveltime);
                STARTTIME = Math.Min(STARTTIME, sp.CreateTime);
                num++;
            }
            posavg /= (double)num;
            velavg = velavg / (double)num;
            double Speed = velavg.Magnitude;
            velavg = velavg.Unit;

            double lifepercleft = KILLTIME - Game.Level.TotalTime;
            // Progress through the cluster's lifetime. For example, STARTTIME 10, KILLTIME 14 and
            // level time 13 leave 1, giving 1 - 1/4 = 0.75; the result is clamped to 0..1.
            double lifeperccent = MathLib.Clamp(1.0 - lifepercleft / (KILLTIME - STARTTIME), 0.0, 1.0);

            // Set cam position to look from behind 'posavg', looking towards it
            Vec3 pta = velavg;
            // As progress grows, the direction of travel is rotated from no offset toward pitch 9
            // and yaw 20.
            pta.Transform(Mat4.RotationPYR(MathLib.InterpolateLinear(new Orient(0.0, 0.00, 0.0), new Orient(9.0, 20.0, 0.0), lifeperccent)));
            // The camera starts 2 units behind the cluster centre and closes to 0.01 units, while
            // the FOV widens from 8 to 100.
            Vec3 ptacampos = posavg - pta * MathLib.InterpolateLinear(2.0, 0.01, lifeperccent);
            Vec3 newCamPos = ptacampos;
            Orient newCamOrient = Orient.FromVec(pta, Vec3.PosZ);
            double newCamFOV = MathLib.InterpolateLinear(8, 100, lifeperccent);

            // Modify camera position, to snap back if pointing at a wall (and a certain distance away)
            Sector s = Game.Level.GetSectorByPoint(posavg); // Warning: Some player distance will be lost to outside sector
            // A ray is cast from the cluster centre to the camera; on a hit, the camera is placed
            // 0.05 units back toward the centre from the hit point.
            JKL.RaycastResult r = Game.Level.CastLineClosest(s, posavg, ptacampos, false, false, false, false, false, true, true, false, true, true);
            if (r != null)
                ptacampos = r.IntersectionPoint + (posavg - ptacampos).Unit * 0.05;
            newCamPos = ptacampos;

            // Determine slomo percentage for 'dt'
            bool isBouncer = false;
            // A projectile counts as a bouncer if its physics flags bounce off surfaces or its
            // weapon flags reflect.
            isBouncer |= (closestProj.PhysicsFlags & Thing.PhysicsFlag.BounceOffSurface) != 0;
            if (closestProj is WeaponThing)
                isBouncer |= ((closestProj as WeaponThing).WeaponFlags & WeaponThing.WeaponFlag.ReflectsOnSurfaces) != 0;
            double speedSnapBackMin, speedSnapBackMax;
            if (isBouncer)
            {
                // Slow down during most of projectile travel speed
                speedSnapBackMin = 1.0;
                speedSnapBackMax = 0.3;
            }
            else
            {
                // Speed maps from 2.5..6 to 0..1. For a speed of 4.25 this gives 0.5, so the start
                // and end time scales become 0.445 and 0.205.
                double Percent = MathLib.Clamp((Speed - 2.50) / (6.00 - 2.50), 0.0, 1.0);
                speedSnapBackMin = MathLib.InterpolateLinear(0.66, 0.23, Percent);
                speedSnapBackMax = MathLib.InterpolateLinear(0.33, 0.08, Percent);
            }
            // The time scale moves from speedSnapBackMin to speedSnapBackMax as progress goes from
            // 0 to 1.
            double newTimeScale = MathLib.InterpolateLinear(speedSnapBackMin, speedSnapBackMax, lifeperccent);

            // Set all parameters
            camPos = newCamPos;
            camFOV = newCamFOV;
            camOrient = newCamOrient;
            timeScale = newTimeScale;
            #region Set mem
            lastCamPos = camPos;
            lastCamOrient = camOrient;
            lastCamFOV = camFOV;
            lastTimeScale = timeScale;
            continueSlomo = 0.35;
            #endregion

            return true;
        }
    }
}
