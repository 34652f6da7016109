/*
 * Drives one actor's AI each tick from the instincts in its AIClass, deciding where it moves,
 * where it aims, when it fires and when it speaks. State is a Flag bitmask plus targets and
 * timers. SetMoveTarget, SetLookTarget and SetAttackTarget raise flags, and Process acts on those
 * flags in a fixed order, clearing them when a goal is reached or a target becomes invalid.
 * Turning and movement run before the attack step, so a look or move target that the attack step
 * sets is acted on in the following tick. ListenEvent lets enemy noise redirect the gaze, and
 * RenderDebug draws the current targets.
 */
using System;
using System.Collections.Generic;

namespace Valvilio
{
    public class Brain
    {
        public readonly Actor actor;
        public readonly AIClass aiClass;

        /// <summary>
        /// Each flag is a power of two in a bitmask. Process clears MovingToDestination and
        /// HasDestination together on arrival, and clears the two attack flags together when a
        /// target is dropped.
        /// </summary>
        [Flags]
        public enum Flag : uint
        {
            MovingToDestination = 1,
            AttackingTarget = 2,
            Searching = 4,
            TurningToFaceDestination = 8,
            HasDestination = 16,
            HasAttackTarget = 32,
            Unknown0 = 64,
            Unknown1 = 128,
            Unknown2 = 256,
            AwakeAndActive = 512,
            TargetInSightAndRange = 1024,
            Fleeing = 2048,
            AtEase = 4096,
            AIDisabled = 8192,
        }

        public enum MoodType
        {
            Neutral = 0,
            Angry = 1,
            Scared = 2,
            Happy = 3,
        }

        public Flag Flags;

        /// <summary>
        /// Counts down by dt, and AwakeAndActive is first set when it reaches 0, about one second
        /// in. No code in this class apart from ClearFlags removes that flag, so ListenEvent and
        /// searching do nothing only during that first stretch.
        /// </summary>
        private double ResetAwakeFlagTimer = 1.0d;
        private const double ResetAwakeFlagTimerDefault = 1;

        public Thing AttackTarget;

        public Vec3 MoveTarget = Vec3.Zero;
        public Vec3 LookTarget = Vec3.Zero;

        public List<Thing> SearchTargets = new List<Thing>();
        /// <summary>
        /// When set, this replaces the arrival radius that Process uses for the current move
        /// target. It is cleared on arrival and by any SetMoveTarget call that passes no override.
        /// </summary>
        double? moveTargetFollowDistOverride;

        public double LookForTargetLookTimer;
        double LookForTargetTimeout;

        double TalkTimer;
        bool ForceTalk;

        /// <summary>
        /// StartedAttackTimer measures time since the current target was set and gates PrimaryFire
        /// ReadyTime. AttackTimer measures time since the last attack was chosen. Neither advances
        /// while a burst is running.
        /// </summary>
        double StartedAttackTimer;
        double AttackTimer;
        double searchtimer;

        double RoamTimer;

        /// <summary>
        /// Only AtEase is set at first, so the actor neither moves, turns nor attacks until it is
        /// given targets.
        /// </summary>
        public Brain(Actor _actor, AIClass _aiClass)
        {
            actor = _actor;
            aiClass = _aiClass;

            Flags |= Flag.AtEase;
        }

        /// <summary>
        /// Search lines are faint and need the engine debug toggle. Look, move and attack lines
        /// also appear for the local player when player AI is enabled.
        /// </summary>
        public void RenderDebug(Renderer r)
        {
            bool showDebugLines = Program.MainForm.engineDrawAIDebug.Checked;
            bool showForPlayer = Program.MainForm.enablePlayerAI.Checked && actor == Game.LocalPlayer;

            if (showDebugLines)
            {
                foreach (var otherThing in SearchTargets)
                {
                    r.DebugDrawLine(actor.Position, otherThing.Position, Color4.white(0.03));
                }
            }

            if (showDebugLines || showForPlayer)
            {
                if ((Flags & Flag.TurningToFaceDestination) != 0)
                {
                    r.DebugDrawLine(actor.Position, LookTarget, Color4.blue());
                    r.DebugDrawSphere(LookTarget, 0.01, Color4.blue());
                }

                if ((Flags & Flag.MovingToDestination)  != 0)
                {
                    r.DebugDrawLine(actor.Position, MoveTarget, Color4.green());
                    r.DebugDrawSphere(MoveTarget, 0.01, Color4.green());
                }

                if (AttackTarget != null)
                {
                    r.DebugDrawLine(actor.Position, AttackTarget.Position, Color4.red());
                    r.DebugDrawSphere(AttackTarget.Position, 0.01, Color4.red());
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of the thing's current position, so the move target does not follow the
        /// thing afterwards. A null or destroyed thing cancels movement instead, clearing both
        /// destination flags and all movement flags.
        /// </summary>
        public void SetMoveTarget(Thing thing, bool alsoLook = true)
        {
            if (thing == null || thing.Destroyed)
            {
                Flags &= (~Flag.MovingToDestination & ~Flag.HasDestination);
                actor.MovementFlags = Actor.MovementFlag.None;
                return;
            }

            SetMoveTarget(thing.Position, alsoLook, null);
        }

        public void SetMoveTarget(Vec3 pos, bool alsoLook = true, double? followDistOverride = null)
        {
            if (alsoLook)
                SetLookTarget(pos);

            MoveTarget = pos;
            Flags |= Flag.MovingToDestination | Flag.HasDestination;
            moveTargetFollowDistOverride = followDistOverride;
        }

        public void SetLookTarget(Vec3 pos)
        {
            LookTarget = pos;
            Flags |= Flag.TurningToFaceDestination;
        }

        /// <summary>
        /// A null or destroyed thing clears only the two attack flags; the AttackTarget field keeps
        /// its old value. A valid thing restarts StartedAttackTimer, so ReadyTime counts from now,
        /// and clears AtEase.
        /// </summary>
        public void SetAttackTarget(Thing thing)
        {
            if (thing == null || thing.Destroyed)
            {
                Flags &= ~(Flag.AttackingTarget | Flag.HasAttackTarget);
                return;
            }

            AttackTarget = thing;
            StartedAttackTimer = 0;
            Flags |= Flag.AttackingTarget | Flag.HasAttackTarget;

            Flags &= ~Flag.AtEase;
        }

        public void ClearFlags(Flag flag)
        {
            Flags = (Flag) ((uint) Flags & ~(uint) flag);
        }

        public void SetFlags(Flag flag)
        {
            Flags |= flag;
        }

        /// <summary>
        /// Burst state copied from the last PrimaryFire with a positive BurstCount: the shots still
        /// to fire, whether they use secondary fire, and the time since the last shot.
        /// </summary>
        private AIClass.PrimaryFire AttackBurst;
        private bool AttackBurstSecondary;
        private int AttackBurstRemain;
        private double AttackBurstTime;

        public void ListenEvent(Thing t)
        {
            if (t == null)
                return;

            ListenEvent(t.Position, t);
        }

        // Returns true if listened
        public bool ListenEvent(Vec3 soundSource, Thing soundEmitter)
        {
            var listenClass = aiClass.GetSingle<AIClass.Listen>();

            // If we don't listen, do nothing
            if (listenClass == null)
                return false;

            // If we're not awake and active, do nothing
            if ((Flags & Flag.AwakeAndActive) == 0)
                return false;

            // If the sound emitter is somehow gone, do nothing
            if (soundEmitter == null || soundEmitter.Destroyed || soundEmitter.Killed)
                return false;

            // If the sound emitter is not an enemy, do nothing
            if (!actor.IsEnemiesWith(soundEmitter))
                return false;

            // If we are too far away to hear the sound, do nothing
            if ((soundSource - actor.Position).Magnitude > actor.AIClass.HearDist)
                return false;

            // If we do not physically see the sound emitter
            if (!actor.HasLOS(soundEmitter, false))
                return false;
            
            // Passing every check counts as heard even when the InvestigateChance roll fails and
            // the gaze does not move.
            if (Program.random.NextDouble() <= listenClass.InvestigateChance)
                SetLookTarget(soundSource);

            // Listened
            return true;
        }

        /// <summary>
        /// MaxValue guarantees that the next Process with a Talk instinct reaches its interval, and
        /// ForceTalk skips the Chance roll for that one attempt.
        /// </summary>
        public void TalkNow()
        {
            TalkTimer = double.MaxValue;
            ForceTalk = true;
        }

        /// <summary>
        /// Returns the first instinct that passes its checks, trying every PrimaryFire first, then
        /// TurretFire, LobFire and BlindFire, so list order sets priority. Distances are horizontal
        /// only. The facing value is the dot product of the unit direction to the target and the
        /// aim forward vector: 1 straight ahead, 0 at right angles, -1 behind. It reads
        /// AttackTarget rather than the argument, and the call in Process passes that same object.
        /// </summary>
        private AIClass.Instinct DetermineBestAttack(Thing target)
        {
            Vec3 diff = AttackTarget.Position - actor.Position;
            double distXY = diff.XY.Magnitude;
            double distXYZ = (AttackTarget.Position - actor.Position).Unit * actor.AimOrientation.Forward;

            foreach (var fire in aiClass.GetAll<AIClass.PrimaryFire>())
            {
                // If it's a melee strike but we aren't within ready time, don't fire!
                if (StartedAttackTimer < fire.ReadyTime)
                    continue;

                // If we aren't firing fast enough, don't fire!
                if (AttackTimer < fire.TimeBetweenShots)
                    continue;

                // If target is too close etc etc etc
                if (distXY < fire.MinDistance || distXY > fire.MaxDistance)
                    continue;

                // Don't fire if the target is not in front of us (for instance, 90deg behind or something)
                if (distXYZ < fire.MinFireDot)
                    continue;

                // Good to fire!
                return fire;
            }

            // A dot of at least 0.9 means the target must lie within about 25.8 degrees of the
            // aim, since cos 25.8° ≈ 0.9. Turrets also have no minimum distance.
            foreach (var fire in aiClass.GetAll<AIClass.TurretFire>())
            {
                // If the target is too far, or if we're not firing fast enough, don't fire!
                if (AttackTimer < fire.FireRate || distXY > fire.MaxDistance)
                    continue;

                // Don't fire if the target is not in front of us (for instance, 90deg behind or something)
                if (distXYZ < 0.9)
                    continue;

                // Good to fire!
                return fire;
            }

            foreach (var fire in aiClass.GetAll<AIClass.LobFire>())
            {
                // If the target is too close/too far, or if we're not firing fast enough, don't fire!
                if (AttackTimer < fire.CheckInterval || distXY < fire.MinDistance || distXY > fire.MaxDistance)
                    continue;

                // Don't fire if the target is not in front of us (for instance, 90deg behind or something)
                if (distXYZ < fire.MinDot)
                    continue;

                // Good to fire!
                return fire;
            }

            foreach (var fire in aiClass.GetAll<AIClass.BlindFire>())
            {
                // If the target is too close, or if we're not firing fast enough, don't fire!
                if (AttackTimer < fire.TimeBetweenShots || distXY < fire.MinDistance)
                    continue;

                // Don't fire if the target is not in front of us (for instance, 90deg behind or something)
                if (distXYZ < fire.MinFireDot)
                    continue;

                // Good to fire!
                return fire;
            }

            // Null when nothing qualifies yet. AttackTimer keeps growing, so the timing checks can
            // pass on a later tick.
            return null;
        }

        public void Process(double dt, double truedt)
        {
            // With the dumb-AI cheat on, no timers, flags or movement are updated at all.
            if (Program.MainForm.cheatDumbAI.Checked)
                return;

            // A target that is no longer an enemy loses its attack flags here, before any firing
            // is considered.
            if (AttackTarget != null && !actor.IsEnemiesWith(AttackTarget))
            {
                Log.Info("WEEEEEEEEEE ARE FRIENDLY NOW");
                SetAttackTarget(null);
            }

            // Reset awake flag
            ResetAwakeFlagTimer -= dt;
            if (ResetAwakeFlagTimer <= 0)
            {
                ResetAwakeFlagTimer = ResetAwakeFlagTimerDefault;
                Flags |= Flag.AwakeAndActive;
            }

            AIClass.Follow followClass = aiClass.GetSingle<AIClass.Follow>();

            if ((Flags & Flag.TurningToFaceDestination) != 0)
            {
                // When an error is at most 1, the aim snaps to the exact angle. Otherwise it turns
                // by four times the error per second, so an error of 40 at dt 0.05 turns by 8 this
                // tick. The flag clears only once both axes have snapped in the same tick.
                var targetDiff =
                    actor.Orientation.DetermineAimOrientation(LookTarget - actor.Position);
                double yaw = MathLib.SubtractDegrees(targetDiff.yaw, actor.GetAimYaw());
                double pitch = MathLib.SubtractDegrees(targetDiff.pitch, actor.GetAimPitch());
                bool status1, status2;

                if (Math.Abs(yaw) <= 1)
                {
                    actor.SetAimYaw(targetDiff.yaw);
                    status1 = true;
                }
                else
                {
                    actor.ChangeAimYaw((yaw * 4) * dt);
                    status1 = false;
                }

                if (Math.Abs(pitch) <= 1)
                {
                    actor.SetAimPitch(targetDiff.pitch);
                    status2 = true;
                }
                else
                {
                    actor.ChangeAimPitch((pitch * 4) * dt);
                    status2 = false;
                }

                if (status1 && status2)
                {
                    Flags &= ~Flag.TurningToFaceDestination;
                }
            }

            if ((Flags & Flag.MovingToDestination) != 0)
            {
                // The arrival radius is the actor's radius plus the Follow MinDistance, unless an
                // override was set, which replaces it entirely. Arriving clears both destination
                // flags, stops all movement and drops the override.
                double closeToDistance = actor.Radius;
                if (followClass != null)
                    closeToDistance += followClass.MinDistance;

                if (moveTargetFollowDistOverride != null)
                    closeToDistance = moveTargetFollowDistOverride.Value;

                Vec3 diff = MoveTarget - actor.Position;
                if (diff.Magnitude <= closeToDistance)
                {
                    Flags &= (~Flag.MovingToDestination & ~Flag.HasDestination);
                    actor.MovementFlags = Actor.MovementFlag.None;
                    moveTargetFollowDistOverride = null;
                }
                else
                {
                    diff = MoveTarget - actor.Position;
                    Vec3 dir = diff.Unit;
                    var ori = actor.Orientation;
                    // The direction is moved into the actor's own frame by the inverse
                    // orientation. Only signs matter, so local (0.1, 0.9, 0) gives Forward plus
                    // StrafeRight, and an exact zero on an axis sets neither flag for that axis.
                    var relative = dir.Transformed(ori.Matrix.Inverse);

                    Actor.MovementFlag mf = Actor.MovementFlag.None;
                    if (relative.y > 0)
                        mf |= Actor.MovementFlag.Forward;
                    else if (relative.y < 0)
                        mf |= Actor.MovementFlag.Backward;

                    if (relative.x < 0)
                        mf |= Actor.MovementFlag.StrafeLeft;
                    else if (relative.x > 0)
                        mf |= Actor.MovementFlag.StrafeRight;

                    if (relative.z > 0)
                        mf |= Actor.MovementFlag.Up;
                    else if (relative.z < 0)
                        mf |= Actor.MovementFlag.Down;

                    actor.MovementFlags = mf;
                }
            }

            // Losing line of sight drops the target just as death or removal does. It also cancels
            // moving and turning, so the actor stops where it is.
            bool dirtyAttackTarget = AttackTarget != null && (AttackTarget.Destroyed || AttackTarget.Killed ||
                                     !actor.HasLOS(AttackTarget, false));
            if (dirtyAttackTarget)
            {
                AttackTarget = null;
                Flags &= ~(Flag.HasAttackTarget | Flag.AttackingTarget);

                AttackBurst = null;
                Flags &= ~(Flag.MovingToDestination | Flag.TurningToFaceDestination | Flag.HasDestination);
                actor.MovementFlags = Actor.MovementFlag.None;
            }

            if (AttackTarget != null && (Flags & Flag.AttackingTarget) != 0 && (Flags & Flag.HasAttackTarget) != 0)
            {
                // Even during burst the move/look target should update!
                SetLookTarget(AttackTarget.Position);

                // Don't even check AttackHandler if we're still bursting
                if (AttackBurstRemain > 0 && AttackBurst != null)
                {
                    // A burst fires one shot each BurstInterval until AttackBurstRemain reaches 0,
                    // and AttackBurstTime restarts after every shot.
                    AttackBurstTime += dt;
                    if (AttackBurstTime >= AttackBurst.BurstInterval)
                    {
                        AttackBurstTime = 0;
                        AttackBurstRemain--;

                        MathLib.InterpolateLinear(AttackTarget.Position,
                            AttackTarget.Position + AttackTarget.Velocity * dt, AttackBurst.Lead);

                        actor.Fire(AttackBurst.Error, AttackBurstSecondary);
                    }
                }
                else
                {
                    // Increment some attack-time-based fields!
                    StartedAttackTimer += dt;
                    AttackTimer += dt;

                    // This branch is skipped during a burst, so no other instinct can be chosen
                    // until the burst ends.
                    var best = DetermineBestAttack(AttackTarget);
                    // If we found a fire instinct, do it!
                    if (best != null)
                    {
                        // Reset AttackTimer so the next attack would be delayed!
                        AttackTimer = 0;

                        // We found it!
                        if (best is AIClass.PrimaryFire fire)
                        {
                            bool secondary = Program.random.NextDouble() <= fire.SecondaryChance;
                            MathLib.InterpolateLinear(AttackTarget.Position,
                                AttackTarget.Position + AttackTarget.Velocity * dt, fire.Lead);
                            actor.Fire(fire.Error, secondary);

                            // The first shot is fired just above, so a BurstCount of 2 gives three
                            // shots in all: this one and two more spaced by BurstInterval. The
                            // count is truncated to int.
                            AttackBurstRemain = (int) fire.BurstCount;
                            if (AttackBurstRemain > 0)
                            {
                                AttackBurstSecondary = secondary;
                                AttackBurst = fire;
                                AttackBurstTime = 0;
                            }
                        }

                        if (best is AIClass.TurretFire)
                            actor.Fire(0, false);

                        if (best is AIClass.LobFire lob)
                        {
                            bool secondary = Program.random.NextDouble() <= lob.SecondaryChance;
                            actor.Fire(lob.Error, secondary);
                        }

                        if (best is AIClass.BlindFire blind)
                        {
                            // NOTE: Blind probability goes before fire, because.. it's a fire "maybe" instead of always
                            if (Program.random.NextDouble() <= blind.FireProbability)
                            {
                                bool secondary = Program.random.NextDouble() <= blind.SecondaryChance;
                                actor.Fire(blind.Error, secondary);
                            }
                        }
                    }
                }

                // Follow picks at most one stand-off distance per tick. It backs out to
                // MaxDistance when there is no melee distance and MinDistance is 0 or less. It
                // closes to the target's radius when inside both the melee and minimum distances.
                // Otherwise there is a 3% chance per tick of a random distance between MinDistance
                // and MaxDistance.
                if (followClass != null)
                {
                    Vec3 dif = AttackTarget.Position - actor.Position;
                    double distXY = dif.XY.Magnitude;

                    double? distTo = null;

                    // Special case: If we have a flat out attack range, go there.
                    if (followClass.MaxMeleeDistance == null && followClass.MinDistance <= 0 && distXY < followClass.MaxDistance)
                        distTo = followClass.MaxDistance;

                    // If we have melee distance and we're really close, go there
                    if (distTo == null && followClass.MaxMeleeDistance != null && distXY < Math.Min(followClass.MaxMeleeDistance.Value, followClass.MinDistance))
                        distTo = AttackTarget.Radius;

                    // If no distance set up, 3% chance to choose a distance between the min-max follow distance
                    if (distTo == null && Program.random.NextDouble() < 0.03)
                        distTo = Program.random.NextDouble() * (followClass.MaxDistance - followClass.MinDistance) +
                                 followClass.MinDistance;

                    if (distTo != null)
                    {
                        dif = AttackTarget.Position - actor.Position;
                        Vec3 normalized = dif.Unit;
                        // The point lies on the line from the target toward the actor, distTo away
                        // from the target. For example, a target at the origin, an actor at (10,
                        // 0, 0) and a distTo of 4 give (4, 0, 0). This step measures in 3D, while
                        // the checks above use XY only.
                        Vec3 pos = AttackTarget.Position - (normalized * distTo.Value);
                        SetMoveTarget(pos, true);
                    }
                }
            }

            var roamClass = aiClass.GetSingle<AIClass.Roam>();
            if (roamClass != null)
            {
                RoamTimer += dt;
                if (RoamTimer >= roamClass.Interval)
                {
                    RoamTimer= 0;

                    // A radius of 0 or less roams around the current position, a positive one
                    // around OriginalPosition, and either way the offset stays within the absolute
                    // radius. So a radius of -2 wanders within 2 of where the actor is now.
                    Vec3 pos = (roamClass.Radius <= 0 ? actor.Position : actor.OriginalPosition) +
                               Vec3.RandomOffsetXYInRadius(Math.Abs(roamClass.Radius));

                    SetMoveTarget(pos, true);
                }
            }

            bool dirtySearch = (Flags & Flag.AwakeAndActive) != 0 && (Flags & Flag.Searching) != 0;
            if (dirtySearch)
            {
                searchtimer += dt;

                // After a second of searching, each tick has a 10% chance to scan, and searchtimer
                // keeps growing until a scan happens. A scan rebuilds SearchTargets from living
                // enemies in the field of view, within sight distance and in line of sight, then
                // attacks the first one in the order returned.
                if (searchtimer >= ResetAwakeFlagTimerDefault && Program.random.NextDouble() < 0.1)
                {
                    searchtimer = 0;

                    var things = actor.GetThingsInView(aiClass.FieldOfView, aiClass.SightDist, Thing.ThingTypeFlag.Actor | Thing.ThingTypeFlag.Player);

                    SearchTargets.Clear();
                    foreach (Thing a in things)
                    {
                        if (a == actor || a.Destroyed || a.Killed || !actor.IsEnemiesWith(a) || !actor.HasLOS(a, false))
                            continue;

                        SearchTargets.Add(a);
                    }

                    if (SearchTargets.Count > 0)
                    {
                        SetAttackTarget(SearchTargets[0]);
                    }
                }
            }

            // Only the reference is cleared here and the attack flags stay set, so the check below
            // and the next tick's attack step depend on the null test.
            if (AttackTarget != null)
            {
                // If the target died or was removed from the game (unloaded levels)...
                if (AttackTarget.Destroyed || AttackTarget.Killed)
                    AttackTarget = null; // Then stop attacking it!
            }

            // After all determinations whether or not to stop attacking,
            // we can now tell the NPC to look at their target
            if ((Flags & Flag.HasAttackTarget) != 0 && (Flags & Flag.AttackingTarget) != 0 && AttackTarget != null)
                SetLookTarget(AttackTarget.Position);

            var lookForTargetClass = aiClass.GetSingle<AIClass.LookForTarget>();
            if (lookForTargetClass != null)
            {
                // These two timers use truedt, while the rest of Process uses dt. Searching is
                // raised every CheckInterval and is cleared, with AtEase raised, every
                // BackToSleepInterval. The two timers run independently, so whether the actor is
                // searching at a given moment depends on which one fired last.
                LookForTargetLookTimer += truedt;
                if (LookForTargetLookTimer >= lookForTargetClass.CheckInterval)
                {
                    LookForTargetLookTimer = 0;
                    Flags |= Flag.Searching;
                }

                LookForTargetTimeout += truedt;
                if (LookForTargetTimeout >= lookForTargetClass.BackToSleepInterval)
                {
                    LookForTargetTimeout = 0;

                    // If we've gone back to sleep, don't do anything anymore
                    Flags &= ~Flag.Searching;
                    Flags |= Flag.AtEase;
                }
            }

            var listenClass = aiClass.GetSingle<AIClass.Listen>();
            if (listenClass != null)
            {
                double d = Program.random.NextDouble();
            }

            var talkClass = aiClass.GetSingle<AIClass.Talk>();
            if (talkClass != null)
            {
                TalkTimer += dt;

                // ForceTalk is cleared each time the interval is reached, whether or not a sound
                // played.
                if (TalkTimer >= talkClass.Interval)
                {
                    TalkTimer = 0;

                    if (ForceTalk || Program.random.NextDouble() <= talkClass.Chance)
                    {
                        actor.PlayAnyOfSound(new []
                        {
                            SoundClass.Mode.Alert, SoundClass.Mode.Victory, SoundClass.Mode.Curious, SoundClass.Mode.Happy, SoundClass.Mode.Idle, SoundClass.Mode.Gloat, SoundClass.Mode.Fear, SoundClass.Mode.Boast, SoundClass.Mode.Surprise, SoundClass.Mode.Breath, SoundClass.Mode.Gasp, SoundClass.Mode.Help, SoundClass.Mode.Calm, SoundClass.Mode.Search, SoundClass.Mode.Surprise,
                        });
                    }

                    ForceTalk = false;
                }
            }

            aiClass.GetSingle<AIClass.Jump>();
        }
    }
}
