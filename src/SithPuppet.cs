/*
 * Chooses which animation a thing plays from its AnimClass and drives the thing's RdPuppet tracks
 * with it. The mode is majorMode, which is armedMode plus 3 while in water. The submode comes from
 * movement (UpdateMovementAnim, run from Tick for physics things), from PlayMode requests, or from
 * idle fidgets. movementTrack, currentTrack and deathTrack hold track indexes, with -1 meaning
 * none. PlayMode, the fidgets and EstablishMovementTrack all start tracks through StartKey, and
 * DefaultCallback clears currentTrack when that track is released.
 */
using System;
using System.Windows.Forms;

namespace Valvilio
{
    public class SithPuppet
    {
        /// <summary>
        /// majorMode is derived: armedMode + 3 when inWater, so armed mode 2 underwater gives 5.
        /// </summary>
        public int armedMode;
        public bool inWater;
        public int majorMode;
        public int currentAnimation;
        public AnimClass.Mode.Entry playingAnim;
        public int movementTrack;
        public int deathTrack;
        public int currentTrack;
        public double animStartedTime;
        /// <summary>
        /// Keeps the path-movement warning in Tick to one per puppet.
        /// </summary>
        bool warnedAboutMissingPathStuff;

        SithPuppet()
        {
        }

        /// <summary>
        /// Registers a new puppet on thing and sets inWater from its sector's Underwater flag;
        /// thing must not be null. majorMode keeps its default of 0 here.
        /// </summary>
        public static SithPuppet New(Thing thing)
        {
            SithPuppet puppet = new SithPuppet();

            thing.SithPuppet = puppet;

            Sector sector = thing.Sector;
            if((sector != null) && ((sector.Flags & Sector.Flag.Underwater) != 0))
            {
                puppet.inWater = true;
            }
            else
            {
                puppet.inWater = false;
            }

            puppet.movementTrack = -1;
            puppet.deathTrack = -1;
            puppet.currentTrack = -1;

            return puppet;
        }

        /// <summary>
        /// Copies the animation state for another thing. The copy's warning flag starts false, and
        /// the copy is not registered on any thing.
        /// </summary>
        public SithPuppet CloneForSlomo()
        {
            return new SithPuppet()
            {
                animStartedTime = this.animStartedTime,
                armedMode = this.armedMode,
                currentAnimation = this.currentAnimation,
                currentTrack = this.currentTrack,
                deathTrack = this.deathTrack,
                inWater = this.inWater,
                majorMode = this.majorMode,
                movementTrack = this.movementTrack,
                playingAnim = this.playingAnim,
            };
        }

        /// <summary>
        /// Recomputes majorMode only when the water state actually changes.
        /// </summary>
        public void SetInWater(bool _inWater)
        {
            if (inWater != _inWater)
            {
                inWater = _inWater;
                majorMode = armedMode + 3 * (inWater ? 1 : 0);
            }
        }

        /// <summary>
        /// Plays submode anim of the current majorMode and returns the track index. It returns -1
        /// when there is no AnimClass or entry, the animation does not load, or no track is free;
        /// thing.RdPuppet must exist. Non-fidget animations restart the idle timer and replace
        /// currentTrack, resetting its old track first, which also frees that slot for AddTrack.
        /// Fidgets run alongside without touching currentTrack.
        /// </summary>
        public int PlayMode(Thing thing, int anim, RdPuppet.CallbackDelegate callback = null)
        {
            AnimClass animClass = thing.AnimClass;
            if (animClass == null)
            {
                return -1;
            }
            AnimClass.Mode.Entry entry = animClass.GetEntry((AnimClass.ModeType)majorMode, AnimClass.SubModeFromInt(anim));
            if (entry == null)
            {
                return -1;
            }

            Animation keyFrame = Resource.GetAnimation(entry.KEYFile);
            if (keyFrame == null)
            {
                return -1;
            }

            if (anim != AnimClass.FindSubModeIndex("fidget") &&
                anim != AnimClass.FindSubModeIndex("fidget2"))
            {
                animStartedTime = Game.Level.TotalTime;
                if (currentTrack >= 0)
                {
                    if (thing.RdPuppet.tracks[currentTrack].keyframe != null)
                    {
                        thing.RdPuppet.ResetTrack(currentTrack);
                    }
                    currentTrack = -1;
                }
            }

            int startKey = StartKey(thing.RdPuppet, keyFrame, entry.LowPriority, entry.HighPriority, entry.Flags, callback);
            if (startKey < 0)
            {
                return -1;
            }

            if (anim != AnimClass.FindSubModeIndex("fidget") &&
                anim != AnimClass.FindSubModeIndex("fidget2"))
            {
                currentTrack = startKey;
            }

            return startKey;
        }

        /// <summary>
        /// Starts keyframe on rdPuppet, applies the animation flags and returns the track index, or
        /// -1 when AddTrack finds no slot. With RestartIfPlaying, a track already playing this
        /// keyframe is rewound in place instead of taking a new slot.
        /// </summary>
        public int StartKey(RdPuppet rdPuppet, Animation keyframe, int lowPri, int highPri, Animation.Flag flags, RdPuppet.CallbackDelegate callback = null)
        {
            int index = 0;
            bool startNewKeyframe = true;

            if ((flags & Animation.Flag.RestartIfPlaying) != 0)
            {
                for (index = 0; index < 4; index++)
                {
                    if (rdPuppet.tracks[index].keyframe == keyframe)
                    {
                        // Restart this track.
                        rdPuppet.RewindTrack(index);
                        startNewKeyframe = false;
                        break;
                    }
                }
            }

            if (startNewKeyframe)
            {
                index = rdPuppet.AddTrack(keyframe, lowPri, highPri);
                if (index < 0)
                {
                    return -1;
                }
            }

            // Without a caller callback the track gets DefaultCallback, so its release clears
            // currentTrack and its markers reach ModelState.
            if (callback != null)
            {
                rdPuppet.SetCallback(index, callback);
            }
            else
            {
                rdPuppet.SetCallback(index, DefaultCallback);
            }

            rdPuppet.tracks[index].StartKeyFlags = flags;

            // Only one end rule is applied, in this order. RewindTrack cleared the earlier flags,
            // so a restarted track gets its rule again here.
            if ((flags & Animation.Flag.NotLooping) != 0)
            {
                rdPuppet.SetStatus(index, RdPuppet.StatusFlag.NoLoop);
            }
            else if ((flags & Animation.Flag.EndSmoothly) != 0)
            {
                rdPuppet.SetStatus(index, RdPuppet.StatusFlag.EndSmoothly);
            }
            else if ((flags & Animation.Flag.PauseLastFrame) != 0)
            {
                rdPuppet.SetStatus(index, RdPuppet.StatusFlag.PauseLastFrame);
            }

            // Speed 0 stops UpdateTracks from advancing the track; Tick advances it from the
            // thing's velocity instead.
            if ((flags & Animation.Flag.SpeedFromVelocity) != 0)
            {
                rdPuppet.SetTrackSpeed(index, 0.0);
            }

            // Either full weight at once, or a fade-in over 0.1 (fadeSpeed 10).
            if ((flags & Animation.Flag.AllowFinishWhenStopped) != 0)
            {
                rdPuppet.PlayTrack(index);
            }
            else
            {
                rdPuppet.FadeInTrack(index, 0.1);
            }

            if (Game.LocalPlayer != null)
            {
                // Packs local player ID + 1 into the upper bits and index + 1 into the low 16
                // bits; ID 0 and index 2 give 65539.
                rdPuppet.tracks[index].field_130 = ((Game.LocalPlayer.ID + 1) << 16) | (index + 1);
            }

            return index;
        }

        /// <summary>
        /// Resets all four tracks, firing each callback with MarkerType.None. It then forgets every
        /// index and the movement entry, so the next UpdateMovementAnim starts a fresh movement
        /// track.
        /// </summary>
        public void ClearAll(Thing thing)
        {
            for (int i = 0; i < 4; i++)
            {
                thing.RdPuppet.ResetTrack(i);
            }
            playingAnim = null;
            movementTrack = -1;
            deathTrack = -1;
            currentTrack = -1;
        }

        /// <summary>
        /// Per-tick update, and it does nothing without an RdPuppet. For physics things it picks
        /// the movement animation, drives speed-from-velocity tracks and may start a fidget. It
        /// then advances all tracks.
        /// </summary>
        public void Tick(Thing thing, double dt)
        {
            RdPuppet rdPuppet = thing.RdPuppet;
            AnimClass animClass = thing.AnimClass;

            if (rdPuppet != null)
            {
                if (thing.Move == Thing.MoveType.Physics)
                {
                    double num = UpdateMovementAnim(thing);

                    if (playingAnim != null && 
                        (playingAnim.Flags & Animation.Flag.SpeedFromVelocity) != 0 && 
                        movementTrack >= 0)
                    {
                        // The frames to advance come from the speed UpdateMovementAnim returned;
                        // speed 0.5 and dt 0.1 give 0.05 * 280 = 14 frames. The sign is dropped,
                        // so backward motion still moves the animation forward.
                        double delta = num * dt;
                        if (delta < 0.0)
                        {
                            delta = -delta;
                        }
                        delta *= 280.0;
                        thing.RdPuppet.AdvanceTrack(movementTrack, delta);
                    }

                    // Idle fidget, only when standing with no one-shot track and more than 30 time
                    // units after the last animation start. A draw below 0.3 tries fidget and
                    // restarts the timer; 0.3 to 0.6 tries fidget2 without restarting it; anything
                    // else waits for the next tick.
                    if (currentTrack < 0 && currentAnimation == AnimClass.FindSubModeIndex("stand") && animStartedTime + 30.0 < Game.Level.TotalTime)
                    {
                        double num2 = Program.random.NextDouble();
                        if (num2 < 0.3)
                        {
                            int anim = -1;
                            AnimClass.Mode.Entry entry = animClass?.GetEntry((AnimClass.ModeType)majorMode, "fidget");
                            if (entry != null)
                            {
                                Animation keyframe = Resource.GetAnimation(entry.KEYFile);
                                if (keyframe != null)
                                {
                                    anim = StartKey(rdPuppet, keyframe, entry.LowPriority, entry.HighPriority, entry.Flags);
                                }
                            }

                            // currentTrack becomes -1 when the fidget could not start, so the idle
                            // check runs again on later ticks.
                            currentTrack = anim;
                            animStartedTime = Game.Level.TotalTime;
                        }
                        else if (num2 < 0.6)
                        {
                            int anim2 = -1;

                            AnimClass.Mode.Entry entry2 = animClass?.GetEntry((AnimClass.ModeType)majorMode, "fidget2");
                            if (entry2 != null)
                            {
                                Animation keyframe2 = Resource.GetAnimation(entry2.KEYFile);
                                if (keyframe2 != null)
                                {
                                    anim2 = StartKey(rdPuppet, keyframe2, entry2.LowPriority, entry2.HighPriority, entry2.Flags);
                                }
                            }

                            // The timer is not restarted here, so once fidget2 ends and
                            // DefaultCallback clears currentTrack, a new draw can happen on the
                            // very next tick.
                            currentTrack = anim2;
                        }
                    }
                }

                // Runs for every movement type; path things only get a one-time warning when
                // tracks are active.
                int activeTracks = thing.RdPuppet.UpdateTracks(dt);
                if (activeTracks > 0 && thing.Move == Thing.MoveType.Path && !warnedAboutMissingPathStuff)
                {
                    warnedAboutMissingPathStuff = true;
                    Log.Warning("UPDATE ANIM ON PATH THING SHOULD BE DOING COLLISION STUFF");
                }
            }
        }

        /// <summary>
        /// Chooses the movement submode from the thing's velocity, keeps the water mode in step,
        /// and starts a new movement track when the entry changes. It returns the speed value used
        /// for SpeedFromVelocity tracks, or 0 without doing anything when there is no AnimClass.
        /// </summary>
        public double UpdateMovementAnim(Thing thing)
        {
            if (thing.AnimClass == null)
            {
                return 0.0;
            }

            // num is the walk/run threshold, num2 the local y velocity, num3 the axis used (0
            // local x, 1 local y, 2 world z), num4 the speed on that axis and num5 the chosen
            // submode index.
            double num = 0.5;
            double num2 = 0.0;
            int num3 = 0;
            double num4 = 0.0;
            int num5 = -1;
            bool crouching = false;

            if (thing.Velocity != Vec3.Zero)
            {
                // The velocity is brought into the thing's own frame through the inverse
                // orientation matrix.
                Vec3 vec = thing.Velocity.Transformed(thing.Orientation.Matrix.Inverse);
                num2 = vec.y;
                // Attached, Neo, flying or underwater things use the larger of the local x and y
                // components, with ties going to x. Others use world vertical velocity, which
                // leads to the fall, drop, rising and leap cases.
                if (thing.AttachedTo != null ||
                    thing.Neo ||
                    (thing.PhysicsFlags & Thing.PhysicsFlag.CanFly) != 0 ||
                    (thing.Sector != null && (thing.Sector.Flags & Sector.Flag.Underwater) != 0))
                {
                    if (Math.Abs(vec.y) <= Math.Abs(vec.x))
                    {
                        num3 = 0;
                        num4 = vec.x;
                    }
                    else
                    {
                        num3 = 1;
                        num4 = vec.y;
                    }
                }
                else
                {
                    num4 = thing.Velocity.z;
                    num3 = 2;
                }
            }

            // Keeps inWater and majorMode in step with the sector; outside water, players run from
            // speed 1.0 instead of 0.5.
            if (thing.Sector != null && (thing.Sector.Flags & Sector.Flag.Underwater) != 0)
            {
                SithPuppet puppet = thing.SithPuppet;
                if (puppet != null && !puppet.inWater)
                {
                    puppet.inWater = true;
                    puppet.majorMode = puppet.armedMode + 3;
                }
            }
            else
            {
                if (thing is Player)
                {
                    num = 1.0;
                }

                if (thing.AnimClass != null)
                {
                    SithPuppet puppet2 = thing.SithPuppet;
                    if (puppet2 != null && puppet2.inWater)
                    {
                        puppet2.inWater = false;
                        puppet2.majorMode = puppet2.armedMode;
                    }
                }

                // Crouching applies only to attached physics things; moving backward on local y
                // picks crouchback, and anything else picks crouchforward.
                if (thing.Move == Thing.MoveType.Physics && 
                    thing.AttachedTo != null && 
                    (thing.PhysicsFlags & (Thing.PhysicsFlag.IsCrouching | Thing.PhysicsFlag.Unknown6)) != 0)
                {
                    if (num3 == 1 && num4 < 0.0)
                    {
                        num5 = AnimClass.FindSubModeIndex("crouchback");
                    }
                    else
                    {
                        num5 = AnimClass.FindSubModeIndex("crouchforward");
                    }
                    crouching = true;
                }
            }

            if (!crouching)
            {
                // Near-zero speed: actors stand, and the returned speed becomes 0.2 so a
                // speed-driven stand track keeps moving. Other things turn when yaw rate times
                // 0.0002 passes ±0.01; a yaw rate of 100 gives 0.02 and turnright.
                if (Math.Abs(num4) < 0.02)
                {
                    if (thing is Actor)
                    {
                        num4 = 0.2;
                        num5 = AnimClass.FindSubModeIndex("stand");
                    }
                    else
                    {
                        num4 = thing.AngularVelocity.yaw * 0.0002;
                        if (num4 < -0.01)
                        {
                            num5 = AnimClass.FindSubModeIndex("turnleft");
                        }
                        else if (num4 > 0.01)
                        {
                            num5 = AnimClass.FindSubModeIndex("turnright");
                        }
                        else
                        {
                            num5 = AnimClass.FindSubModeIndex("stand");
                        }
                    }
                }
                else if (num3 != 0)
                {
                    if (num3 == 1)
                    {
                        // Local y: forward below the threshold walks, at or above it runs, and
                        // backward walks back.
                        if (num4 >= 0.0)
                        {
                            if (num4 < num)
                            {
                                num5 = AnimClass.FindSubModeIndex("walk");
                            }
                            else
                            {
                                num5 = AnimClass.FindSubModeIndex("run");
                            }
                        }
                        else
                        {
                            num5 = AnimClass.FindSubModeIndex("walkback");
                        }
                    }
                    else if (num4 <= 0.0)
                    {
                        // World z: sinking at -3 or faster falls, slower sinking drops; rising
                        // with local y at most 0.02 is rising, otherwise leap.
                        if (num4 <= -3.0)
                        {
                            num5 = AnimClass.FindSubModeIndex("fall");
                        }
                        else
                        {
                            num5 = AnimClass.FindSubModeIndex("drop");
                        }
                    }
                    else if (num2 <= 0.02)
                    {
                        num5 = AnimClass.FindSubModeIndex("rising");
                    }
                    else
                    {
                        num5 = AnimClass.FindSubModeIndex("leap");
                    }
                }
                else if (num4 <= 0.0)
                {
                    // Local x: the sign picks strafeleft or straferight.
                    num5 = AnimClass.FindSubModeIndex("strafeleft");
                }
                else
                {
                    num5 = AnimClass.FindSubModeIndex("straferight");
                }
            }

            currentAnimation = num5;
            AnimClass.Mode.Entry entry = thing.AnimClass.GetEntry((AnimClass.ModeType)majorMode, AnimClass.SubModeFromInt(num5));
            // Only a different entry triggers changes, so the same entry tick after tick leaves
            // the running track alone.
            if (entry != null && entry != playingAnim)
            {
                Actor actor = thing as Actor;
                if (actor != null)
                {
                    // A falling actor that is not killed starts the falling sound once, guarded by
                    // Screaming; switching to any other movement entry stops the sound.
                    if (num5 == AnimClass.FindSubModeIndex("fall"))
                    {
                        if ((thing.Flags & Thing.Flag.Killed) == 0 && (actor.ActorFlags & Actor.ActorFlag.Screaming) == 0)
                        {
                            actor.PlaySound(SoundClass.Mode.Falling);
                            actor.ActorFlags |= Actor.ActorFlag.Screaming;
                        }
                    }
                    else
                    {
                        actor.StopSound(SoundClass.Mode.Falling);
                        actor.ActorFlags &= ~Actor.ActorFlag.Screaming;
                    }
                }
                EstablishMovementTrack(thing, entry);
            }

            return num4;
        }

        /// <summary>
        /// Switches the movement track to entry's animation. If the playing entry already uses the
        /// same animation (name compared case-insensitively), the track keeps running and only
        /// playingAnim changes. Otherwise any one-shot currentTrack is reset, the old movement
        /// track fades out over 0.1, the new one starts through StartKey and the idle timer
        /// restarts.
        /// </summary>
        public void EstablishMovementTrack(Thing thing, AnimClass.Mode.Entry entry)
        {
            RdPuppet rdPuppet = thing.RdPuppet;

            if (rdPuppet != null && thing.AnimClass != null)
            {
                Animation animation = (playingAnim == null) ? null : Resource.GetAnimation(playingAnim.KEYFile);
                if (animation == null || !animation.Name.Equals(entry.KEYFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    animStartedTime = Game.Level.TotalTime;

                    if (currentTrack >= 0)
                    {
                        if (rdPuppet.tracks[currentTrack].keyframe != null)
                        {
                            rdPuppet.ResetTrack(currentTrack);
                        }
                        currentTrack = -1;
                    }

                    if (movementTrack >= 0)
                    {
                        if (rdPuppet.tracks[movementTrack].keyframe != null)
                        {
                            rdPuppet.FadeOutTrack(movementTrack, 0.1);
                        }
                        movementTrack = -1;
                    }

                    Animation keyframe = Resource.GetAnimation(entry.KEYFile);
                    if (keyframe != null)
                    {
                        movementTrack = StartKey(rdPuppet, keyframe, entry.LowPriority, entry.HighPriority, entry.Flags, DefaultCallback);
                    }
                }
                playingAnim = entry;
            }
        }

        /// <summary>
        /// Ignores indexes outside 0 to 3 and empty slots; a non-positive speed releases the track
        /// at once, otherwise it fades out over speed.
        /// </summary>
        public void StopKey(RdPuppet rPuppet, int trackIndex, double speed)
        {
            if (trackIndex >= 0 && trackIndex < 4 && rPuppet.tracks[trackIndex].keyframe != null)
            {
                if (speed <= 0.0)
                {
                    rPuppet.ResetTrack(trackIndex);
                    return;
                }
                rPuppet.FadeOutTrack(trackIndex, speed);
            }
        }

        public void SetArmedMode(int mode)
        {
            armedMode = mode;
            int waterVariant = inWater ? 1 : 0;
            // Gives the same result as mode + 3 when in water.
            majorMode = mode + 2 * waterVariant + waterVariant;
        }

        /// <summary>
        /// Installed by StartKey when no callback is given. MarkerType.None means the track was
        /// released, so currentTrack is cleared if it pointed there; any other marker is passed to
        /// ModelState.TriggerMarker.
        /// </summary>
        private static void DefaultCallback(Thing thing, int trackIndex, Animation.MarkerType marker)
        {
            if (marker == Animation.MarkerType.None)
            {
                if (thing.SithPuppet != null && thing.SithPuppet.currentTrack == trackIndex)
                {
                    thing.SithPuppet.currentTrack = -1;
                }
            }
            else
            {
                ModelState.TriggerMarker(thing, marker);
            }
        }
    }
}
