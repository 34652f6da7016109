/*
 * Blends up to four keyframe animation tracks into per-node joint matrices for one thing. Callers
 * claim a track with AddTrack and shape it with the fade, speed, status and callback setters.
 * UpdateTracks then ticks each live track: AdvanceTrack moves its frame position, fires marker
 * callbacks and handles looping or stopping, and the fades ramp its playSpeed weight.
 * BuildJointMatrices later reads each track's frame position and weight, walks the per-node entry
 * indexes forward, and layers the tracks by priority into the thing's hierarchy matrices. A track
 * whose status is zero is free, and every release in this class first calls the track's callback,
 * if any, with MarkerType.None.
 */
using System;

namespace Valvilio
{
    public class RdPuppet
    {
        /// <summary>
        /// While true, UpdateTracks does nothing and reports zero active tracks, freezing every
        /// track's frame position and fade.
        /// </summary>
        public bool paused;
        public Thing thing;

        /// <summary>
        /// Builds a copy bound to newThing with each track cloned through Track.CloneForSlomo;
        /// unlike New it does not set newThing.RdPuppet, so the caller decides whether the copy
        /// gets attached.
        /// </summary>
        public RdPuppet CloneForSlomo(Thing newThing)
        {
            RdPuppet rdPuppet = new RdPuppet();
            rdPuppet.paused = paused;
            rdPuppet.thing = newThing;
            for (int i = 0; i < MaxTracks; i++)
            {
                rdPuppet.tracks[i] = tracks[i].CloneForSlomo();
            }
            return rdPuppet;
        }

        public const int MaxTracks = 4;
        /// <summary>
        /// New and CloneForSlomo fill every slot, and the methods here index this array by track
        /// number without null checks.
        /// </summary>
        public RdPuppet.Track[] tracks = new Track[MaxTracks];

        /// <summary>
        /// Private, so instances come only from New or CloneForSlomo, which both fill the track
        /// array.
        /// </summary>
        private RdPuppet()
        {
        }

        /// <summary>
        /// True when at least one track passes Track.CurrentlyPlaying, which also counts a track
        /// held on its last frame.
        /// </summary>
        public bool PlayingAnyAnimation
        {
            get
            {
                for (int i = 0; i < MaxTracks; i++)
                {
                    if (this.tracks[i].CurrentlyPlaying)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns null for a null thing; otherwise creates four empty tracks and registers the
        /// puppet on the thing before returning it.
        /// </summary>
        public static RdPuppet New(Thing thing)
        {
            if (thing == null)
            {
                return null;
            }

            RdPuppet puppet = new RdPuppet();
            puppet.thing = thing;

            for (int i = 0; i < MaxTracks; i++)
            {
                puppet.tracks[i] = new RdPuppet.Track();
            }

            thing.RdPuppet = puppet;

            return puppet;
        }

        /// <summary>
        /// Releases a slot at once: the old callback hears MarkerType.None before it is dropped, so
        /// its owner can forget the index. Frame positions, speed and weight stay as they were
        /// until the next AddTrack overwrites them.
        /// </summary>
        public void ResetTrack(int trackIndex)
        {
            if (this.tracks[trackIndex].callback != null)
            {
                tracks[trackIndex].callback(thing, trackIndex, Animation.MarkerType.None);
            }
            tracks[trackIndex].status = 0;
            tracks[trackIndex].keyframe = null;
            tracks[trackIndex].callback = null;
        }

        /// <summary>
        /// Ticks every track once and returns how many were in use at the start of their step, even
        /// if AdvanceTrack or a finished fade-out released them during it. speed * dt is the number
        /// of frames advanced.
        /// </summary>
        public int UpdateTracks(double dt)
        {
            if (paused)
            {
                return 0;
            }

            int activeTracks = 0;
            for (int i = 0; i < MaxTracks; i++)
            {
                Track track = tracks[i];
                // Keeps the weight non-negative before the fades and the blending use it.
                if (track.playSpeed < 0.0)
                {
                    track.playSpeed = 0.0;
                }

                if (track.status != 0)
                {
                    activeTracks++;

                    if ((track.status & StatusFlag.Paused) == 0)
                    {
                        // Paused tracks keep their frame position but still run the fades below,
                        // which is how an EndSmoothly track fades out while held on its last
                        // frame.
                        AdvanceTrack(i, track.speed * dt);
                    }

                    if ((track.status & StatusFlag.FadeIn) != 0)
                    {
                        // Example: FadeInTrack with 0.1 gives fadeSpeed 10; at dt 0.05 playSpeed
                        // rises 0.5 per tick, so it reaches full weight 1 on the second tick,
                        // which also clears FadeIn.
                        track.playSpeed += track.fadeSpeed * dt;
                        if (track.playSpeed >= 1.0)
                        {
                            track.playSpeed = 1.0;
                            track.status &= ~StatusFlag.FadeIn;
                        }
                    }
                    else if ((track.status & StatusFlag.FadeOut) != 0)
                    {
                        track.playSpeed -= track.fadeSpeed * dt;
                        if (track.playSpeed <= 0.0)
                        {
                            // With this flag the faded track stays in its slot, paused at zero
                            // weight, instead of being released.
                            if ((track.status & StatusFlag.dunno100) != 0)
                            {
                                track.playSpeed = 0.0;
                                track.status &= ~StatusFlag.FadeOut;
                                track.status |= StatusFlag.Paused;
                            }
                            else
                            {
                                // Otherwise the faded-out track is released the same way
                                // ResetTrack does it.
                                if (track.callback != null)
                                {
                                    track.callback(thing, i, Animation.MarkerType.None);
                                }
                                track.status = 0;
                                track.keyframe = null;
                                track.callback = null;
                            }
                        }
                    }
                }
            }

            return activeTracks;
        }

        /// <summary>
        /// Claims a slot for keyframe and returns its index, or -1 when no slot can be had. A free
        /// slot is preferred. Failing that, the first track that is fading out and not meant to
        /// hold a pose (neither PauseLastFrame nor dunno100) is taken over after its callback hears
        /// MarkerType.None.
        /// </summary>
        public int AddTrack(Animation keyframe, int lowPri, int highPri)
        {
            int index = 0;
            while (index < MaxTracks)
            {
                if (this.tracks[index].status == 0)
                {
                    break;
                }
                index++;
            }

            if (index >= MaxTracks)
            {
                index = 0;
                while (index < MaxTracks)
                {
                    if ((tracks[index].status & StatusFlag.FadeOut) != 0 &&
                        (tracks[index].status & (StatusFlag.PauseLastFrame | StatusFlag.dunno100)) == 0)
                    {
                        break;
                    }
                    index++;
                }

                if (index >= MaxTracks)
                {
                    return -1;
                }

                if (tracks[index].callback != null)
                {
                    tracks[index].callback(thing, index, Animation.MarkerType.None);
                }

                tracks[index].status = 0;
                tracks[index].keyframe = null;
                tracks[index].callback = null;
            }

            // The slot starts at frame 0, at the animation's own FPS, with weight 0 and status
            // Used | Playing, so it adds nothing to the pose until FadeInTrack or PlayTrack raises
            // playSpeed. Clearing the node indexes makes BuildJointMatrices search each node's
            // entries from the first one.
            Track track = tracks[index];
            track.speed = keyframe.FPS;
            track.keyframe = keyframe;
            track.highPri = highPri;
            track.lowPri = lowPri;
            track.status |= StatusFlag.Used;
            track.playSpeed = 0.0;
            for (int i = 0; i < 64; i++)
            {
                track.nodes[i] = 0;
            }
            track.nextFrame = 0.0;
            track.prevFrame = 0.0;
            track.status = StatusFlag.Used | StatusFlag.Playing;

            return index;
        }

        /// <summary>
        /// Replaces any earlier callback; the callback gets marker events from AdvanceTrack and
        /// MarkerType.None when the track is released.
        /// </summary>
        public void SetCallback(int trackIndex, CallbackDelegate callback)
        {
            tracks[trackIndex].callback = callback;
        }

        /// <summary>
        /// Raises the weight from its current value toward 1 and cancels a fade-out. speed is the
        /// fade duration in dt units, so fadeSpeed is its reciprocal; a non-positive duration falls
        /// back to fadeSpeed 1.
        /// </summary>
        public void FadeInTrack(int trackIndex, double speed)
        {
            tracks[trackIndex].status = (tracks[trackIndex].status & ~StatusFlag.FadeOut) | StatusFlag.Playing | StatusFlag.FadeIn;
            if (speed <= 0.0)
            {
                tracks[trackIndex].fadeSpeed = 1.0;
                return;
            }
            tracks[trackIndex].fadeSpeed = 1.0 / speed;
        }

        /// <summary>
        /// Moves a track forward by adjustedDt frames and applies its end rule on reaching the end.
        /// It fires marker callbacks for the frames crossed, then either stores the new position or
        /// releases the track. UpdateTracks calls it with speed * dt, and callers may also drive it
        /// directly.
        /// </summary>
        public void AdvanceTrack(int trackIndex, double adjustedDt)
        {
            Track track = tracks[trackIndex];
            Animation currentKeyframe = track.keyframe;

            if (currentKeyframe == null)
            {
                return;
            }

            double numFrames = currentKeyframe.NumFrames;

            // num is the unclamped target frame; num2 will count the whole loops wrapped and stays
            // 0 in every case that does not wrap.
            double num = adjustedDt + track.prevFrame;
            track.nextFrame = num;
            double num2 = 0.0;
            bool stopTrack = false;

            if (num >= numFrames)
            {
                // The end rules are checked in this order, so NoLoop wins over PauseLastFrame,
                // which wins over both the default wrap and EndSmoothly.
                if ((track.status & StatusFlag.NoLoop) != 0)
                {
                    track.nextFrame = numFrames;
                    stopTrack = true;
                }
                else if ((track.status & StatusFlag.PauseLastFrame) != 0)
                {
                    track.nextFrame = numFrames;
                    track.status |= StatusFlag.Paused;
                }
                else if ((track.status & StatusFlag.EndSmoothly) == 0)
                {
                    // Wraps back into range. Example: NumFrames 20, prevFrame 18 and adjustedDt 5
                    // give num 23, num2 = floor(23 / 20) = 1 and nextFrame 3. Node indexes are
                    // cleared so BuildJointMatrices searches the entries again from the start.
                    num2 = Math.Floor(num / numFrames);
                    track.nextFrame -= currentKeyframe.NumFrames * num2;
                    for (int j = 0; j < 64; j++)
                    {
                        track.nodes[j] = 0;
                    }
                }
                else
                {
                    // Holds the last frame and fades out at fadeSpeed 4; Paused stops further
                    // advancing while UpdateTracks still runs the fade.
                    track.fadeSpeed = 4.0;
                    track.nextFrame = numFrames;
                    track.status &= ~StatusFlag.FadeIn;
                    track.status |= StatusFlag.FadeOut;
                    track.status |= StatusFlag.Paused;
                }
            }

            if (track.callback != null && currentKeyframe.Markers.Count > 0)
            {
                // No wrap: markers up to nextFrame fire if they lie after prevFrame, or from the
                // first one when prevFrame is 0, so a marker on frame 0 is not missed. The loop
                // stops at the first marker beyond nextFrame.
                if (num2 == 0.0)
                {
                    foreach (Animation.Marker marker in currentKeyframe.Markers)
                    {
                        if (marker.Frame > track.nextFrame)
                        {
                            break;
                        }
                        if ((marker.Frame > track.prevFrame) || (track.prevFrame == 0.0))
                        {
                            track.callback(thing, trackIndex, marker.Type);
                        }
                    }
                }
                else if (num2 <= 1.0)
                {
                    foreach (Animation.Marker marker2 in currentKeyframe.Markers)
                    {
                        // One wrap: fires the markers crossed on both sides of the loop point.
                        // Example: prevFrame 18 and nextFrame 3 fire markers at 19 and 2 but not
                        // one at 10.
                        if ((marker2.Frame > track.prevFrame) || (marker2.Frame <= track.nextFrame))
                        {
                            track.callback(thing, trackIndex, marker2.Type);
                        }
                    }
                }
                else
                {
                    // Two or more wraps cross every marker, so each fires once.
                    foreach (Animation.Marker marker3 in currentKeyframe.Markers)
                    {
                        track.callback(thing, trackIndex, marker3.Type);
                    }
                }
            }

            // A NoLoop track that reached its end is released after its markers fired; prevFrame
            // is left alone because the slot is cleared.
            if (stopTrack)
            {
                if (track.callback != null)
                {
                    track.callback(thing, trackIndex, Animation.MarkerType.None);
                }
                track.status = 0;
                track.keyframe = null;
                track.callback = null;
                return;
            }

            track.prevFrame = track.nextFrame;
        }

        /// <summary>
        /// Lowers the weight toward 0 and cancels a fade-in; the duration works as in FadeInTrack.
        /// UpdateTracks releases or pauses the track when the weight reaches 0.
        /// </summary>
        public void FadeOutTrack(int trackIndex, double speed)
        {
            tracks[trackIndex].status = (tracks[trackIndex].status & ~StatusFlag.FadeIn) | StatusFlag.FadeOut;
            if (speed <= 0.0)
            {
                tracks[trackIndex].fadeSpeed = 1.0;
                return;
            }
            tracks[trackIndex].fadeSpeed = 1.0 / speed;
        }

        /// <summary>
        /// Frames advanced per unit of dt in UpdateTracks; 0 leaves the position to direct
        /// AdvanceTrack calls.
        /// </summary>
        public void SetTrackSpeed(int trackIndex, double speed)
        {
            tracks[trackIndex].speed = speed;
        }

        /// <summary>
        /// Only adds flags; already set flags are never cleared here.
        /// </summary>
        public void SetStatus(int trackIndex, RdPuppet.StatusFlag status)
        {
            tracks[trackIndex].status |= status;
        }

        /// <summary>
        /// Resumes a paused track at full weight at once, without a fade.
        /// </summary>
        public void PlayTrack(int trackIndex)
        {
            Track track = tracks[trackIndex];
            track.status = (track.status & ~StatusFlag.Paused) | StatusFlag.Playing;
            track.playSpeed = 1.0;
        }

        /// <summary>
        /// Restarts at frame 0 and keeps keyframe, callback, speed and weight. Setting status to
        /// Used | Playing drops any pause, fade or end-rule flags, so callers must set those again.
        /// </summary>
        public void RewindTrack(int trackIndex)
        {
            Track track = tracks[trackIndex];
            for (int i = 0; i < 64; i++)
            {
                track.nodes[i] = 0;
            }
            track.nextFrame = 0.0;
            track.prevFrame = 0.0;
            track.status = StatusFlag.Used | StatusFlag.Playing;
        }

        /// <summary>
        /// Rebinds the puppet to another thing and empties all tracks. thing is assigned first, so
        /// each old callback receives the new thing with MarkerType.None.
        /// </summary>
        public void AssignNewThing(Thing newThing)
        {
            paused = false;
            thing = newThing;
            for (int i = 0; i < MaxTracks; i++)
            {
                Track track = tracks[i];
                track.nextFrame = 0.0;
                track.prevFrame = 0.0;
                if (track.callback != null)
                {
                    track.callback(thing, i, Animation.MarkerType.None);
                }
                track.status = 0;
                track.keyframe = null;
                track.callback = null;
            }
        }

        /// <summary>
        /// MarkerType.None signals that the track is being released; other values come from the
        /// animation's markers.
        /// </summary>
        public delegate void CallbackDelegate(Thing thing, int trackIndex, Animation.MarkerType marker);

        /// <summary>
        /// Per-track state bits; a status of zero means the slot is free. Paused stops frame
        /// advance in UpdateTracks but not the fades.
        /// </summary>
        [Flags]
        public enum StatusFlag
        {
            Used = 1,
            Playing = 2,
            FadeIn = 4,
            FadeOut = 8,
            Paused = 16,
            NoLoop = 32,
            PauseLastFrame = 64,
            EndSmoothly = 128,
            dunno100 = 256
        }

        /// <summary>
        /// One animation layer: its keyframe, its position in frames (prevFrame, nextFrame), its
        /// advance rate (speed), its blend weight (playSpeed) with fade rate, and the two
        /// priorities used when layering.
        /// </summary>
        public class Track
        {
            public Animation.Flag StartKeyFlags;
            public StatusFlag status;
            public int field_4;
            public int lowPri;
            public int highPri;
            public double speed;
            public double noise;
            public double playSpeed;
            public double fadeSpeed;
            public double nextFrame;
            public double prevFrame;
            public Animation keyframe;
            public CallbackDelegate callback;
            public int field_130;

            /// <summary>
            /// Copies every field; nodes is copied element by element into the new track's own
            /// array, while keyframe and callback are shared by reference.
            /// </summary>
            public Track CloneForSlomo()
            {
                Track track = new Track();
                track.StartKeyFlags = StartKeyFlags;
                track.status = status;
                track.field_4 = field_4;
                track.lowPri = lowPri;
                track.highPri = highPri;
                track.speed = speed;
                track.noise = noise;
                track.playSpeed = playSpeed;
                track.fadeSpeed = fadeSpeed;
                for (int i = 0; i < 64; i++)
                {
                    track.nodes[i] = nodes[i];
                }
                track.nextFrame = nextFrame;
                track.prevFrame = prevFrame;
                track.keyframe = keyframe;
                track.callback = callback;
                track.field_130 = field_130;
                return track;
            }

            /// <summary>
            /// For each animation node, the index of the keyframe entry in effect at nextFrame.
            /// BuildJointMatrices advances these; a wrap, RewindTrack and AddTrack reset them to 0.
            /// </summary>
            public int[] nodes = new int[64];
            public Track()
            {
                for (int i = 0; i < 64; i++)
                {
                    this.nodes[i] = 0;
                }
            }

            /// <summary>
            /// A used, playing track counts unless it is paused. A pause under PauseLastFrame still
            /// counts, so a held final pose reads as playing.
            /// </summary>
            public bool CurrentlyPlaying
            {
                get
                {
                    if ((status & StatusFlag.Used) == 0)
                        return false;

                    if ((status & StatusFlag.Paused) != 0 && (status & StatusFlag.PauseLastFrame) == 0)
                        return false;

                    if ((status & StatusFlag.Playing) == 0)
                        return false;

                    return true;
                }
            }
        }

        /// <summary>
        /// Times _BuildJointMatrices and adds its duration and one rebuild to the static counters
        /// on Thing.
        /// </summary>
        public void BuildJointMatrices(Thing thing, Mat4 matrix)
        {
            PerfTimer timer = new PerfTimer();

            timer.Start();

            _BuildJointMatrices(thing, matrix);

            timer.Stop();
            Thing.jointRebuildTime += timer.Duration;

            Thing.jointRebuilds++;
        }

        /// <summary>
        /// Works on the thing passed in, not on the puppet's own thing field. First it advances
        /// each live track's per-node entry indexes to match nextFrame. It then blends all tracks
        /// for each model node into thing.hierarchyNodeMatrices and hands these to
        /// thing.AccumulateMatrices with the root matrix.
        /// </summary>
        private void _BuildJointMatrices(Thing thing, Mat4 matrix)
        {
            Model model = thing.Model;
            if (model == null)
            {
                return;
            }

            for (int i = 0; i < MaxTracks; i++)
            {
                Track track = tracks[i];
                if (track.status != 0 && track.keyframe != null && track.keyframe.Nodes.Count != 0)
                {
                    for (int j = 0; j < track.keyframe.Nodes.Count; j++)
                    {
                        Animation.Node node2 = track.keyframe.Nodes[j];
                        if (node2.Entries.Count != 0 && node2.ModelNodeId >= 0)
                        {
                            bool reachedEnd = false;
                            // Moves the index forward to the last entry whose Frame is at or below
                            // nextFrame; it never moves back. Example: entry frames 0, 5, 10, 15,
                            // index 0 and nextFrame 11 end at index 2.
                            int index = track.nodes[j];
                            if (index != node2.Entries.Count - 1)
                            {
                                int num6 = index + 1;
                                if (track.nextFrame >= (double)node2.Entries[index + 1].Frame)
                                {
                                    Animation.Entry entry = null;
                                    if (num6 < node2.Entries.Count - 1)
                                    {
                                        entry = node2.Entries[index + 2];
                                    }

                                    do
                                    {
                                        if (num6 == node2.Entries.Count - 1)
                                        {
                                            reachedEnd = true;
                                        }
                                        else if (track.nextFrame >= entry.Frame)
                                        {
                                            num6++;
                                            int num7 = node2.Entries.IndexOf(entry) + 1;
                                            if (num7 < node2.Entries.Count)
                                            {
                                                entry = node2.Entries[num7];
                                            }
                                        }
                                        else
                                        {
                                            reachedEnd = true;
                                        }
                                    }
                                    while (!reachedEnd);

                                    track.nodes[j] = num6;
                                }
                            }
                        }
                    }
                }
            }

            // Blends each model node in two layers. The top layer holds vec3, orient, weight num12
            // and priority num11; the next-highest holds vec4, orient2, weight num13 and priority
            // num10. Both start at priority 0 with zero weight.
            for (int k = 0; k < model.Nodes.Count; k++)
            {
                Model.Node node = model.Nodes[k];
                int num10 = 0;
                int num11 = 0;
                double num12 = 0.0;
                double num13 = 0.0;
                Vec3 vec3 = Vec3.Zero;
                Orient orient = Orient.Zero;
                Vec3 vec4 = Vec3.Zero;
                Orient orient2 = Orient.Zero;

                for (int l = 0; l < MaxTracks; l++)
                {
                    Track track = tracks[l];
                    Animation keyframe = track.keyframe;
                    if (keyframe != null && (track.status & StatusFlag.Playing) != 0)
                    {
                        // Animation node k is paired with model node k here.
                        int index = k;
                        if (index >= 0 && index < keyframe.Nodes.Count)
                        {
                            Animation.Node node4 = keyframe.Nodes[index];
                            if (node4.Entries.Count != 0)
                            {
                                // A track uses its high priority when the animation's type matches
                                // the node's type, otherwise its low one. Tracks below the second
                                // layer's priority are skipped, and tracks below the top's
                                // priority are skipped once the top has full weight.
                                int num16 = ((keyframe.Type & node.Type) != 0) ? track.highPri : track.lowPri;
                                if (num16 >= num10 && (num16 >= num11 || num12 < 1.0))
                                {
                                    Animation.Entry entry2 = node4.Entries[track.nodes[index]];
                                    // The pose is extrapolated linearly from the current entry by
                                    // the frames elapsed since it, but only for values the entry
                                    // flags mark as changing.
                                    double num17 = track.nextFrame - entry2.Frame;
                                    Vec3 vec5;
                                    if ((entry2.Flags & Animation.Entry.Flag.PositionChanges) != 0)
                                    {
                                        vec5 = entry2.DeltaPosition * num17 + entry2.Position;
                                    }
                                    else
                                    {
                                        vec5 = entry2.Position;
                                    }

                                    Orient orient3;
                                    if ((entry2.Flags & Animation.Entry.Flag.OrientationChanges) != 0)
                                    {
                                        orient3 = entry2.DeltaOrientation * num17 + entry2.Orientation;
                                    }
                                    else
                                    {
                                        orient3 = entry2.Orientation;
                                    }

                                    // Converted to an offset from the node's rest pose and scaled
                                    // by weight, so a track at weight 0.5 moves the joint halfway
                                    // from rest. Weights above 1 are not scaled here.
                                    vec5 -= node.Position;
                                    orient3 -= node.Orientation;
                                    orient3.NormalizeAcute();
                                    if (track.playSpeed <= 1.0)
                                    {
                                        if (track.playSpeed < 0.0)
                                        {
                                            Log.Warning("build joints  clamped negative track playSpeed to 0");
                                            track.playSpeed = 0.0;
                                        }
                                        vec5 *= track.playSpeed;
                                        orient3 *= track.playSpeed;
                                    }

                                    // Equal priority sums into the top layer. Lower priority sums
                                    // into or replaces the second layer. Higher priority demotes
                                    // the top layer to second and takes its place.
                                    if (num16 == num11)
                                    {
                                        vec3 += vec5;
                                        orient += orient3;
                                        num12 += track.playSpeed;
                                        continue;
                                    }

                                    if (num16 <= num11)
                                    {
                                        if (num16 <= num10)
                                        {
                                            vec4 += vec5;
                                            orient2 += orient3;
                                            num13 += track.playSpeed;
                                        }
                                        else
                                        {
                                            vec4 = vec5;
                                            orient2 = orient3;
                                            num13 = track.playSpeed;
                                            num10 = num16;
                                        }
                                        continue;
                                    }

                                    vec4 = vec3;
                                    orient2 = orient;
                                    num13 = num12;

                                    num10 = num11;
                                    vec3 = vec5;
                                    orient = orient3;
                                    num12 = track.playSpeed;
                                    num11 = num16;
                                }
                            }
                        }
                    }
                }

                // If the top layer has full weight or the second has none, only the top is used,
                // averaged when its summed weight exceeds 1. Otherwise the second layer, averaged
                // the same way, fills the missing weight: a top weight of 0.6 adds 0.4 of the
                // second layer's offset.
                if (num12 >= 1.0 || num13 <= 0.0)
                {
                    if (num12 > 1.0)
                    {
                        vec3 /= num12;
                        orient /= num12;
                    }
                }
                else
                {
                    if (num13 > 1.0)
                    {
                        vec4 /= num13;
                        orient2 /= num13;
                    }

                    vec3 += vec4 * (1.0 - num12);
                    orient += orient2 * (1.0 - num12);
                }

                // The blended offset goes back onto the rest pose; a nonzero entry in
                // hierarchyRotations is applied in front of the result.
                orient.NormalizeAcute();
                vec3 += node.Position;
                orient += node.Orientation;

                thing.hierarchyNodeMatrices[k] = orient.Matrix * Mat4.Translation(vec3);
                if (thing.hierarchyRotations[k] != Orient.Zero)
                {
                    thing.hierarchyNodeMatrices[k] = thing.hierarchyRotations[k].Matrix * thing.hierarchyNodeMatrices[k];
                }
            }

            thing.AccumulateMatrices(model.Nodes, 0, matrix);
        }
    }
}
