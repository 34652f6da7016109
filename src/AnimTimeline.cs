/*
 * Edits keyframe animations for one chosen Thing's model nodes: Tracks holds one Track per node
 * plus a final Markers track, and each Track is an unsorted list of Keyframes holding a time, a
 * position, an orientation and an optional marker. Process runs each tick. It advances
 * ReferenceTime (the playhead) while playing, interpolates every track with DetermineTransform,
 * and writes the resulting node states onto the Thing. The mouse and key handlers edit the tracks
 * and the selection. OnPaint draws, from top to bottom, an overview strip, a ruler, and a row for
 * each track with a label column on the left. Selection lives on the control (SelectedTrackIndex,
 * SelectedKeyframes), and the nested types reach it through Program.MainForm.animTimeline1, so
 * they only work against that single instance. Times appear in three units: seconds, anim position
 * (a fraction of Duration) and workspace position (a fraction of the visible window).
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Xml;

#endregion

namespace Valvilio {
	/// <summary>
	/// Owns the track list, the playhead and the visible time window, and draws all of them itself.
	/// The numeric inputs, checkboxes and marker dropdown it reads and writes each tick all belong
	/// to the main form.
	/// </summary>
	public class AnimTimeline : Control {
		#region Track
		/// <summary>
		/// Keyframes are appended in whatever order they arrive (GetOrCreate, paste, Clone all add
		/// at the end), so every lookup below scans the whole list instead of assuming sorted
		/// times.
		/// </summary>
		public class Track: List<Keyframe> {
			public string Name = string.Empty;
			/// <summary>
			/// -1 means the track drives no model node, as for the Markers track; Export and
			/// GenerateNodeStates skip negative ids.
			/// </summary>
			public int ModelNodeId = -1;
			private bool _Locked = false;

			/// <summary>
			/// Writes Name, ModelNodeId, Locked as "1"/"0", then one KF child per keyframe in list
			/// order. Numbers use the current culture's format, and FromXML parses with the current
			/// culture too, so a file reads back as written when both run under the same culture
			/// settings.
			/// </summary>
			public void ToXML(XmlElement root) {
				XmlDocument doc = root.OwnerDocument;
				XmlElement e;

				e = doc.CreateElement("Name");
				e.InnerText = this.Name;
				root.AppendChild(e);

				e = doc.CreateElement("ModelNodeId");
				e.InnerText = this.ModelNodeId.ToString();
				root.AppendChild(e);

				e = doc.CreateElement("Locked");
				e.InnerText = this.Locked ? "1" : "0";
				root.AppendChild(e);

				foreach (var keyframe in this) {
					e = doc.CreateElement("KF");
					keyframe.ToXML(e);
					root.AppendChild(e);
				}
			}
			/// <summary>
			/// Missing elements keep the defaults (empty name, node id -1, unlocked); malformed
			/// numbers make Int32.Parse throw. Any Locked text other than "0" locks the track.
			/// Locked is assigned before keyframes are read, so its setter's deselect loop runs
			/// over an empty track, but it still touches the main form's timeline.
			/// </summary>
			public static Track FromXML(XmlNode root) {
				XmlNode n;
				Track track = new Track();

				n = root.SelectSingleNode("Name");
				if (n != null) track.Name = n.InnerText;

				n = root.SelectSingleNode("ModelNodeId");
				if (n != null) track.ModelNodeId = Int32.Parse(n.InnerText);

				n = root.SelectSingleNode("Locked");
				if (n != null) track.Locked = n.InnerText != "0";

				foreach (XmlNode kn in root.SelectNodes("KF")) {
					track.Add(Keyframe.FromXML(track, kn));
				}

				return track;
			}

			/// <summary>
			/// The selection is not stored on the track: it is true only when the control's
			/// SelectedTrack is this instance. Asking to select a locked track does nothing, and
			/// clearing only happens when this track is the selected one because of the early
			/// return.
			/// </summary>
			public bool Selected {
				get {
					return this == Program.MainForm.animTimeline1.SelectedTrack;
				}
				set {
					if (this.Selected == value) return;
					if (value) {
						if (this.Locked) return;
						Program.MainForm.animTimeline1.SelectedTrack = this;
					} else {
						Program.MainForm.animTimeline1.SelectedTrack = null;
					}
				}
			}
			/// <summary>
			/// Locking deselects the track and every keyframe on it, so locked content never stays
			/// in SelectedKeyframes. Unlocking restores nothing.
			/// </summary>
			public bool Locked {
				get {
					return this._Locked;
				}
				set {
					if (this._Locked == value) return;
					this._Locked = value;

					if (this._Locked) {
						this.Selected = false;
						foreach (var k in this) k.Selected = false;
					}

					Program.MainForm.animTimeline1.Invalidate();
				}
			}

			/// <summary>
			/// Returns the first keyframe in list order whose time is within threshold seconds of
			/// time, or null. With the default 1e-6 this is effectively an exact-time match that
			/// tolerates floating error.
			/// </summary>
			public Keyframe Get(double time, double threshold = 0.000001) {
				foreach (var k in this) {
					if (Math.Abs(k.Time - time) <= threshold) {
						return k;
					}
				}
				return null;
			}
			/// <summary>
			/// The new keyframe is seeded with the transform interpolated at that time before it is
			/// added, so it is not part of its own interpolation. Inserting a key therefore leaves
			/// the pose unchanged until its values are edited.
			/// </summary>
			public Keyframe GetOrCreate(double time, double threshold = 0.000001) {
				Keyframe k = this.Get(time, threshold);
				if (k == null) {
					k = new Keyframe(this);
					k.Time = time;
					this.DetermineTransform(time, out k.Position, out k.Orientation);
					this.Add(k);
				}
				return k;
			}
			public Keyframe GetPrior(Keyframe k) {
				return GetPrior(k.Time);
			}
			/// <summary>
			/// Nearest keyframe strictly before time, with "before" decided by
			/// MathLib.CompareScalar. Ties in distance keep the one met first. Example: keys at 0,
			/// 1 and 2 with time 1.5 return the key at 1. Returns null when nothing is earlier.
			/// </summary>
			public Keyframe GetPrior(double time) {
				Keyframe a = null;
				foreach (var k in this) {
					double dist_k = time - k.Time;
					if (MathLib.CompareScalar(k.Time, time) < 0) {
						if (a == null || time - a.Time > dist_k) a = k;
					}
				}
				return a;
			}
			public Keyframe GetAfter(Keyframe k) {
				return GetAfter(k.Time);
			}
			/// <summary>
			/// Mirror of GetPrior: nearest keyframe strictly after time, or null.
			/// </summary>
			public Keyframe GetAfter(double time) {
				Keyframe a = null;
				foreach (var k in this) {
					double dist_k = k.Time - time;
					if (MathLib.CompareScalar(k.Time, time) > 0) {
						if (a == null || a.Time - time > dist_k) a = k;
					}
				}
				return a;
			}

			/// <summary>
			/// a is the latest keyframe at or before time, and b is the earliest strictly after it.
			/// With neither, the result is zero position and orientation. With only a, a's values
			/// are held. With b, the pose moves from a (or from zero at time 0) toward b by
			/// partial.
			/// </summary>
			public void DetermineTransform(double time, out Vec3 _position, out Orient _orientation) {
				Vec3 position = Vec3.Zero;
				Orient orientation = Orient.Zero;

				Keyframe a = null;
				Keyframe b = null;
				foreach (var k in this) {
					if (k.Time <= time) {
						if (a == null || k.Time > a.Time) {
							a = k;
						}
					} else {
						if (b == null || k.Time < b.Time) {
							b = k;
						}
					}
				}

				// Use sane starting values for position+orientation if there's no previous keyframe.

				double timeA = 0.0;
				if (a != null) {
					position = a.Position;
					orientation = a.Orientation;
					timeA = a.Time;
				}

				// Read on every call, so toggling the main form checkbox switches between
				// ease-in-out and linear interpolation for all tracks at once.
				bool smoothing = Program.MainForm.smoothkeyframes.Checked;
				
				if (b != null) {
					// Example: a at 1.0 s with x=0, b at 3.0 s with x=4, time 2.0 gives partial
					// 0.5, so linear interpolation yields x=2. When a exists, timeA <= time <
					// b.Time keeps partial in [0, 1).
					double partial = (time - timeA) / (b.Time - timeA);
					
					if (smoothing) {
						position = MathLib.EaseInOut(position, b.Position, partial);
					} else {
						position = MathLib.InterpolateLinear(position, b.Position, partial);
					}

					// The target is orientation + delta, not b.Orientation itself, so the blend
					// follows whatever difference SubtractClosest picked even where b's stored
					// angles differ from a's by a full turn.
					Orient deltaOrientation = Orient.SubtractClosest(b.Orientation, orientation);
					if (a != null) {
						// These checks only log. They compare the direction just computed with the
						// one Import recorded on a, and the 0.001 margin lets near-zero deltas
						// pass either way.
						if (a.DeltaPitchPositive.HasValue) {
							if (!a.DeltaPitchPositive.Value && deltaOrientation.pitch > 0.001) {
								Log.Warning("Keyframe animation had different pitch delta direction than what we calculated");
							}
							if (a.DeltaPitchPositive.Value && deltaOrientation.pitch < -0.001) {
								Log.Warning("Keyframe animation had different pitch delta direction than what we calculated");
							}
						}
						if (a.DeltaYawPositive.HasValue) {
							if (!a.DeltaYawPositive.Value && deltaOrientation.yaw > 0.001) {
								Log.Warning("Keyframe animation had different yaw delta direction than what we calculated");
							}
							if (a.DeltaYawPositive.Value && deltaOrientation.yaw < -0.001) {
								Log.Warning("Keyframe animation had different yaw delta direction than what we calculated");
							}
						}
						if (a.DeltaRollPositive.HasValue) {
							if (!a.DeltaRollPositive.Value && deltaOrientation.roll > 0.001) {
								Log.Warning("Keyframe animation had different roll delta direction than what we calculated");
							}
							if (a.DeltaRollPositive.Value && deltaOrientation.roll < -0.001) {
								Log.Warning("Keyframe animation had different roll delta direction than what we calculated");
							}
						}
					}

					Orient finalOrientation = orientation + deltaOrientation;
					if (smoothing) {
						orientation = MathLib.EaseInOut(orientation, finalOrientation, partial);
					} else {
						orientation = MathLib.InterpolateLinear(orientation, finalOrientation, partial);
					}
				}

				_position = position;
				_orientation = orientation;
			}

			/// <summary>
			/// Converts one Animation.Node into keyframes placed at Frame / fps seconds. lastFrame
			/// is the index of the final frame; for example, duration 2 s at 30 fps gives 59.
			/// </summary>
			public void Import(Animation.Node node, double fps, double duration) {
				this.Name = node.Name;
				this.ModelNodeId = node.ModelNodeId;

				Animation.Entry lastPositionEntry = null;
				Animation.Entry lastOrientationEntry = null;
				int lastFrame = (int)((duration * fps) - 1);

				// Import the keyframes on this track.
				this.Clear();
				// Each entry resets lastPositionEntry/lastOrientationEntry, so after the loop they
				// are non-null only when the final entry carries the matching change flag.
				foreach (var e in node.Entries) {
					Keyframe kf = new Keyframe(this);
					kf.Time = (double)e.Frame / fps;
					kf.Position = e.Position;
					kf.Orientation = e.Orientation;

					if ((e.Flags & Animation.Entry.Flag.PositionChanges) != 0) {
						lastPositionEntry = e;
					} else {
						lastPositionEntry = null;
					}
					if ((e.Flags & Animation.Entry.Flag.OrientationChanges) != 0) {
						lastOrientationEntry = e;
						// The direction of change isn't '100%' certain we just need do our
						// best.
						kf.DeltaPitchPositive = e.DeltaOrientation.pitch >= 0.0;
						kf.DeltaYawPositive = e.DeltaOrientation.yaw >= 0.0;
						kf.DeltaRollPositive = e.DeltaOrientation.roll >= 0.0;
					} else {
						lastOrientationEntry = null;
					}

					this.Add(kf);
				}

				// Now, in case the lastPositionEntry / lastOrientationEntry are not
				// keyframes, we need to create keyframes based on them to more accurately
				// represent them.
				Vec3? finalPosition = null;
				Orient? finalOrientation = null;
				// Extrapolates the final entry's per-frame change out to frame lastFrame + 1, the
				// end of the duration. Example: last entry at frame 50 with x=10 and delta 0.5 per
				// frame, lastFrame 59 gives 10 + 0.5 * 10 = 15.
				if (lastPositionEntry != null && lastPositionEntry.Frame < lastFrame) {
					finalPosition = lastPositionEntry.Position + lastPositionEntry.DeltaPosition * (lastFrame + 1 - lastPositionEntry.Frame);
				}
				if (lastOrientationEntry != null && lastOrientationEntry.Frame < lastFrame) {
					finalOrientation = lastOrientationEntry.Orientation + lastOrientationEntry.DeltaOrientation * (lastFrame + 1 - lastOrientationEntry.Frame);
				}

				// We must determine whether or not an existing keyframe overlaps this
				// temporary final keyframe.
				if (finalPosition != null || finalOrientation != null) {
					Keyframe xmKeyframe = null;
					// Only the list's last keyframe is checked, with its time truncated to a whole
					// frame. If it already sits on lastFrame it receives the extrapolated values;
					// otherwise a new keyframe is added at exactly duration.
					Keyframe lastKeyframe = this.Count > 0 ? this[this.Count - 1] : null;
					if (lastKeyframe != null && (int)(lastKeyframe.Time * fps) == lastFrame) {
						xmKeyframe = lastKeyframe;
					}

					// Create the keyframe if we need to.
					if (xmKeyframe == null) {
						xmKeyframe = new Keyframe(this);
						xmKeyframe.Time = duration;

						// Starting from the last keyframe's values means a component with no
						// extrapolated value (for example orientation, when only position changes)
						// stays constant to the end.
						if (lastKeyframe != null) {
							xmKeyframe.Position = lastKeyframe.Position;
							xmKeyframe.Orientation = lastKeyframe.Orientation;
						}

						this.Add(xmKeyframe);
					}

					// Assign the final position and orientation if we have it.
					if (finalPosition != null) xmKeyframe.Position = finalPosition.Value;
					if (finalOrientation != null) xmKeyframe.Orientation = finalOrientation.Value;
				}
			}
		}
		#endregion
		#region Keyframe
		/// <summary>
		/// Delta*Positive are set only by Track.Import, and DetermineTransform reads them only to
		/// log mismatched rotation directions. Null means no direction was recorded.
		/// </summary>
		public class Keyframe {
			public readonly Track Track;
			public double Time = 0;
			public Animation.MarkerType MarkerId = 0;
			public Vec3 Position = Vec3.Zero;
			public Orient Orientation = Orient.Zero;
			public bool? DeltaPitchPositive = null;
			public bool? DeltaYawPositive = null;
			public bool? DeltaRollPositive = null;

			/// <summary>
			/// Copies time, marker, position and orientation, but not the Delta*Positive fields,
			/// and adds the copy to the same track. The caller gets a keyframe already in the list
			/// at the original time, so callers move it by setting Time.
			/// </summary>
			public Keyframe Clone() {
				var k = new Keyframe(Track);
				k.Time = Time;
				k.MarkerId = MarkerId;
				k.Position = Position;
				k.Orientation = Orientation;
				Track.Add(k);
				return k;
			}

			/// <summary>
			/// Stores time (current-culture text), the marker as an int, and position and
			/// orientation in Flex text form as attributes T, M, P, O.
			/// </summary>
			public void ToXML(XmlElement root) {
				root.SetAttribute("T", this.Time.ToString());
				root.SetAttribute("M", ((int)this.MarkerId).ToString());
				root.SetAttribute("P", Flex.From(this.Position).Text);
				root.SetAttribute("O", Flex.From(this.Orientation).Text);
			}
			/// <summary>
			/// Missing attributes keep the defaults, and malformed numbers throw. The keyframe is
			/// not added to track; callers add it themselves.
			/// </summary>
			public static Keyframe FromXML(Track track, XmlNode node) {
				XmlAttribute a;
				var k = new Keyframe(track);
				a = node.Attributes["T"];
				if (a != null) k.Time = Double.Parse(a.InnerText);
				a = node.Attributes["M"];
				if (a != null) k.MarkerId = (Animation.MarkerType)Int32.Parse(a.InnerText);
				a = node.Attributes["P"];
				if (a != null) k.Position = Flex.From(a.InnerText, Flex.NativeType.Vector).AsVec3;
				a = node.Attributes["O"];
				if (a != null) k.Orientation = Flex.From(a.InnerText, Flex.NativeType.Vector).AsOrient;
				return k;
			}

			public Keyframe(Track _Track) {
				this.Track = _Track;
			}

			/// <summary>
			/// Screen box of this keyframe, found from its track's index in Tracks. Marquee
			/// selection tests against it.
			/// </summary>
			public Box2 WorkspaceRC {
				get {
					return Program.MainForm.animTimeline1.WorkspaceKeyframeRC(Program.MainForm.animTimeline1.Tracks.IndexOf(this.Track), this.Time);
				}
			}

			/// <summary>
			/// Deselecting first removes it from SelectedKeyframes, so the selection never holds a
			/// keyframe that no longer belongs to a track.
			/// </summary>
			public void Destroy() {
				this.Selected = false;
				this.Track.Remove(this);
				Program.MainForm.animTimeline1.Invalidate();
			}

			public bool Locked {
				get {
					return this.Track.Locked;
				}
			}
			/// <summary>
			/// Membership in the control's SelectedKeyframes list, tested linearly. The setter does
			/// not check Locked; callers filter locked tracks themselves.
			/// </summary>
			public bool Selected {
				get {
					return Program.MainForm.animTimeline1.SelectedKeyframes.Contains(this);
				}
				set {
					if (value == this.Selected) return;
					if (value) {
						Program.MainForm.animTimeline1.SelectedKeyframes.Add(this);
					} else {
						Program.MainForm.animTimeline1.SelectedKeyframes.Remove(this);
					}
					Program.MainForm.animTimeline1.Invalidate();
				}
			}
		}
		#endregion

		/// <summary>
		/// _ThingPreviousCollide holds the edited Thing's own collide type, which is restored when
		/// another Thing replaces it.
		/// </summary>
		private Thing _Thing;
		private Thing.Collide _ThingPreviousCollide;

		/// <summary>
		/// _Duration is in seconds; _TimeSnap is the grid step in seconds that SnapTime rounds to.
		/// </summary>
		private double _Duration = 10.0;
		private double _TimeSnap = 0.1;
		/// <summary>
		/// Raised while this control writes values into main form inputs and lowered right after.
		/// </summary>
		public bool UpdatingControls = false;
		/// <summary>
		/// Order is meaningful: the index is the drawing row, the hit-test result and
		/// SelectedTrackIndex, and MarkersTrack is simply the last entry.
		/// </summary>
		public List<Track> Tracks = new List<Track>();

		/// <summary>
		/// The playhead and the window ends are stored as fractions of Duration, so changing
		/// Duration rescales them in seconds. For example, a playhead at 5 s of 10 s (0.5) reads 10
		/// s once Duration becomes 20.
		/// </summary>
		private double _ReferenceAnimPos = 0.0;
		private double WorkspaceStartPos = 0.0;
		private double WorkspaceEndPos = 1.0;
		/// <summary>
		/// Accumulates every Process dt, even when no Thing is chosen.
		/// </summary>
		public double MeshMovePreviewTime = 0;

		/// <summary>
		/// Non-null only while playback has a sync sound running; Process starts, restarts and
		/// stops it.
		/// </summary>
		Audio.Channel SyncSoundChannel = null;
		/// <summary>
		/// Per node amputation flags captured from the Thing when it is chosen, and written onto
		/// every state GenerateNodeStates produces.
		/// </summary>
		bool[] amputatedStates;

		public AnimTimeline() {
			InitializeComponent();
		}

		/// <summary>
		/// The file's root element is SFA; Load expects that element and hands it to FromXML.
		/// </summary>
		public void Save(string filename) {
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("SFA");
			doc.AppendChild(root);
			this.ToXML(root);
			doc.Save(filename);
		}
		public void Load(string filename) {
			var doc = new XmlDocument();
			doc.Load(filename);
			this.FromXML(doc.SelectSingleNode("SFA"));
		}

		/// <summary>
		/// Saves Duration, TimeSnap, the sync sound name and all tracks in order. The playhead, the
		/// visible window and the selection are not written.
		/// </summary>
		public void ToXML(XmlElement root) {
			XmlDocument doc = root.OwnerDocument;
			XmlElement e;

			e = doc.CreateElement("Duration");
			e.InnerText = this.Duration.ToString();
			root.AppendChild(e);

			e = doc.CreateElement("TimeSnap");
			e.InnerText = this.TimeSnap.ToString();
			root.AppendChild(e);

			e = doc.CreateElement("SyncSound");
			e.InnerText = this.SyncSound;
			root.AppendChild(e);

			foreach (var track in this.Tracks) {
				e = doc.CreateElement("Track");
				track.ToXML(e);
				root.AppendChild(e);
			}
		}
		/// <summary>
		/// Reset rebuilds tracks from the current Thing and Tracks.Clear then discards them, so the
		/// file's tracks replace everything. Reset sets Duration to 10 before clearing, so
		/// keyframes past 10 s in the old tracks can raise the Duration prompt first. Tracks are
		/// read after TimeSnap is applied, so loaded times stay as stored until the next
		/// SnapEverything.
		/// </summary>
		public void FromXML(XmlNode root) {
			this.Reset();
			this.Tracks.Clear();
			this.UpdatingControls = true;

			XmlNode n;

			n = root.SelectSingleNode("Duration");
			if (n != null) this.Duration = Double.Parse(n.InnerText);

			n = root.SelectSingleNode("TimeSnap");
			if (n != null) this.TimeSnap = Double.Parse(n.InnerText);

			n = root.SelectSingleNode("SyncSound");
			if (n != null) this.SyncSound = n.InnerText;
			
			foreach (XmlNode tn in root.SelectNodes("Track")) {
				this.Tracks.Add(Track.FromXML(tn));
			}

			this.UpdatingControls = false;
		}

		/// <summary>
		/// Lets other code feed a key event through the same shortcut handling as OnKeyDown.
		/// </summary>
		public void PeekKeyDown(KeyEventArgs e) {
			this.OnKeyDown(e);
		}

		/// <summary>
		/// Keyframes strictly past the new value are collected per track; a key exactly at the new
		/// duration is kept. On Cancel, adjustedValue falls back to the old duration and is written
		/// back to animDuration, so the input reverts. On OK, those keyframes are removed.
		/// </summary>
		public double Duration {
			get {
				return this._Duration;
			}
			set {
				if (value == _Duration) return;

				bool removeOverrun = false;
				var fuckedTracksKeyframes = new List<Keyframe>[this.NumTracks];
				for (int i = 0; i < this.NumTracks; i++) {
					fuckedTracksKeyframes[i] = new List<Keyframe>();
					foreach (Keyframe k in this.Tracks[i]) {
						if (k.Time > value) {
							removeOverrun = true;
							fuckedTracksKeyframes[i].Add(k);
						}
					}
				}

				double adjustedValue = value;
				if (removeOverrun) {
					if (MessageBox.Show("There are keyframes that are past the new duration.\n\nAccepting the new duration will remove them.", "Remove out of range keyframes", MessageBoxButtons.OKCancel) != DialogResult.OK) {
						adjustedValue = this._Duration;
					} else {
						for (int i = 0; i < this.NumTracks; i++) {
							foreach (Keyframe k in fuckedTracksKeyframes[i]) {
								this.Tracks[i].Remove(k);
							}
						}
					}
				}

				UpdatingControls = true;
				Program.MainForm.animDuration.Value = (decimal)adjustedValue;
				this._Duration = adjustedValue;
				Invalidate();
				UpdatingControls = false;
			}
		}
		/// <summary>
		/// Has no field of its own: the value is the main form's animSyncSound text, or empty when
		/// there is no main form.
		/// </summary>
		public string SyncSound {
			get {
				if (Program.MainForm == null) return String.Empty;
				return Program.MainForm.animSyncSound.Text;
			}
			set {
				if (Program.MainForm == null) return;
				Program.MainForm.animSyncSound.Text = value;
			}
		}
		/// <summary>
		/// Setting a new step updates the main form input and immediately snaps every keyframe and
		/// the playhead to the new grid.
		/// </summary>
		public double TimeSnap {
			get {
				return this._TimeSnap;
			}
			set {
				if (this._TimeSnap == value) return;
				this._TimeSnap = value;
        
				UpdatingControls = true;
				Program.MainForm.animTimeSnap.Value = (decimal)this._TimeSnap;
				UpdatingControls = false;

				this.SnapEverything();
			}
		}

		/// <summary>
		/// Rounds to the nearest multiple of TimeSnap. Example: step 0.1 with t 0.26 gives
		/// Math.Round(2.6) = 3, so 0.3 (as a floating-point product). Math.Round's default sends
		/// exact halves to the even multiple.
		/// </summary>
		public double SnapTime(double t) {
			return Math.Round(t / this.TimeSnap) * this.TimeSnap;
		}
		/// <summary>
		/// After snapping, a keyframe is removed when its time equals the one just before it in
		/// list order, keeping the earlier one. Because lists are unsorted, equal times that are
		/// not neighbours both stay. The playhead goes through the same rounding as SnapTime.
		/// </summary>
		public void SnapEverything() {
			foreach (var track in this.Tracks) {
				foreach (var k in track) {
					k.Time = SnapTime(k.Time);
				}
				for (int i = 1; i < track.Count; i++) {
					if (track[i].Time == track[i - 1].Time) {
						track.RemoveAt(i);
						i--;
					}
				}
			}
			this.ReferenceTime = Math.Round(this.ReferenceTime / this.TimeSnap) * this.TimeSnap;
			this.Invalidate();
		}

		/// <summary>
		/// Uses the current Thing's model; with no Thing, only the Markers track is created.
		/// </summary>
		public void Reset() {
			Model m = null;
			if (_Thing != null) m = _Thing.Model;
			this.Reset(m);
		}

		/// <summary>
		/// Builds track i for model node i (ModelNodeId = i), each seeded with a keyframe at 0
		/// holding that node's state from model.GenerateNodeStates, then appends Markers last. Pick
		/// depends on this index match. TimeSnap and the visible window are left as they were.
		/// </summary>
		public void Reset(Model model) {
			this.Duration = 10.0;
			this.ReferenceTime = 0.0;
			this.SelectedTrack = null;
			this.SelectedKeyframes.Clear();
			this.Tracks.Clear();

			if (model != null) {
				var originalNodeStates = model.GenerateNodeStates();

				// Load nodes.
				for (int i = 0; i < model.Nodes.Count; i++) {
					var t = new Track();
					t.Name = model.Nodes[i].Name;
					t.ModelNodeId = i;
					this.Tracks.Add(t);

					var kf = new Keyframe(t);
					kf.Time = 0.0;
					kf.Position = originalNodeStates[i].Position;
					kf.Orientation = originalNodeStates[i].Orientation;
					t.Add(kf);
				}
			}

			// Load our magical Markers track.
			var markersTrack = new Track();
			markersTrack.Name = "Markers";
			this.Tracks.Add(markersTrack);
		}
		/// <summary>
		/// Tracks are cleared before Duration is set, so the Duration setter finds no overrun and
		/// never prompts. TimeSnap = 1 / FPS makes one snap step equal one frame; its
		/// SnapEverything runs on empty tracks.
		/// </summary>
		public void Import(Animation anim) {
			this.Tracks.Clear();
			// Looping is checked unless the flags say not looping.
			Program.MainForm.animLooping.Checked = (anim.Flags & Animation.Flag.NotLooping) == 0;
			this.Duration = anim.Length;

			this.TimeSnap = 1.0 / anim.FPS;

			foreach (var n in anim.Nodes) {
				var t = new Track();
				t.Import(n, anim.FPS, anim.Length);
				this.Tracks.Add(t);
			}

			var markersTrack = new Track();
			markersTrack.Name = "Markers";
			foreach (var marker in anim.Markers) {
				Keyframe kf = new Keyframe(markersTrack);
				// Marker frames become seconds. For example, frame 45 at 30 FPS is 1.5 s.
				kf.Time = marker.Frame / anim.FPS;
				kf.MarkerId = marker.Type;
				markersTrack.Add(kf);
			}
			this.Tracks.Add(markersTrack);
		}
		/// <summary>
		/// The reverse of Import: an animation of one frame per TimeSnap step, Duration long. Each
		/// node track becomes a node whose entries are its keyframes in time order, each with the
		/// per-frame change up to the next keyframe (orientation the closest way round, as
		/// DetermineTransform plays it). A keyframe at the end (frame NumFrames) gets no entry of
		/// its own: the change of the entry before reaches it, and Import rebuilds it from that.
		/// Keyframes on the same frame keep the first. Markers come from every track.
		/// </summary>
		public Animation Export(string name) {
			var anim = new Animation();
			anim.Name = name;
			anim.FPS = 1.0 / this.TimeSnap;
			// Example: Duration 2 s with TimeSnap 1/30 gives FPS 30 and 60 frames.
			anim.NumFrames = (int)Math.Round(this.Duration * anim.FPS);
			anim.Flags = Program.MainForm.animLooping.Checked ? Animation.Flag.Looping : (Animation.Flag.SpeedFromVelocity | Animation.Flag.NotLooping);
			// Every body part, so nodes of any type are posed.
			anim.Type = Model.NodeType.UpperBodyMask | Model.NodeType.LowerBodyMask;

			foreach (var track in this.Tracks) {
				// Works on a sorted copy so the track's own list order is left alone.
				var keyframes = new List<Keyframe>(track);
				keyframes.Sort((a, b) => a.Time.CompareTo(b.Time));
				foreach (var k in keyframes) {
					// Markers are taken from every track, node tracks included, and their frame is
					// not rounded.
					if (k.MarkerId != Animation.MarkerType.None) anim.Markers.Add(new Animation.Marker { Frame = k.Time * anim.FPS, Type = k.MarkerId });
				}
				// Tracks with no model node, such as Markers, contribute markers only.
				if (track.ModelNodeId < 0) continue;

				var node = new Animation.Node { ModelNodeId = track.ModelNodeId, Name = track.Name };
				Animation.Entry prior = null;
				foreach (var k in keyframes) {
					double frame = Math.Round(k.Time * anim.FPS);
					if (prior != null) {
						if (frame == prior.Frame) continue;
						// Per-frame change up to the next keyframe. Example: prior at frame 0 with
						// x=0 and next at frame 10 with x=5 gives 0.5 per frame.
						prior.DeltaPosition = (k.Position - prior.Position) / (frame - prior.Frame);
						prior.DeltaOrientation = Orient.SubtractClosest(k.Orientation, prior.Orientation) / (frame - prior.Frame);
						// A change flag is set only for a component whose delta is nonzero.
						prior.Flags = (prior.DeltaPosition != Vec3.Zero ? Animation.Entry.Flag.PositionChanges : 0) | (prior.DeltaOrientation != Orient.Zero ? Animation.Entry.Flag.OrientationChanges : 0);
					}
					// This runs after the delta for prior is filled in, so a keyframe at or past
					// NumFrames still sets the last entry's slope, but gets no entry itself and
					// stops the loop. The final entry of a node keeps Entry's default deltas and
					// flags when nothing follows it.
					if (frame >= anim.NumFrames) break;
					prior = new Animation.Entry { Frame = frame, Position = k.Position, Orientation = k.Orientation };
					node.Entries.Add(prior);
				}
				anim.Nodes.Add(node);
			}
			// Markers from all tracks are merged into one list ordered by frame.
			anim.Markers.Sort((a, b) => a.Frame.CompareTo(b.Frame));
			return anim;
		}

		/// <summary>
		/// Starts from the tracks of whatever Thing is already set, or just the Markers track.
		/// </summary>
		public void Init() {
			this.Reset();
			this.Invalidate();
		}

		/// <summary>
		/// Layout starts here: the left 20% of the client area holds track labels, and the rest
		/// holds the strip, the ruler and the track rows.
		/// </summary>
		private Box2 WholeRC {
			get {
				return new Box2(this.ClientRectangle);
			}
		}
		private Box2 LeftRC {
			get {
				Box2 rc = this.WholeRC;
				rc.Right = rc.Left + (rc.Width * 0.20);
				return rc;
			}
		}
		private Box2 RightRC {
			get {
				Box2 rc = this.WholeRC;
				rc.Left = LeftRC.Right;
				return rc;
			}
		}

		/// <summary>
		/// Overview strip: the top 5% of the right area, always mapping the whole Duration across
		/// its width.
		/// </summary>
		private Box2 WindowingRC {
			get {
				Box2 rc = this.RightRC;
				rc.Bottom = rc.Top + (rc.Height * 0.05);
				return rc;
			}
		}

		/// <summary>
		/// Square handles, one strip-height wide, centred on the window's start and end fractions
		/// within the strip.
		/// </summary>
		private Box2 WindowingRCLeft {
			get {
				return Box2.Around(this.WindowingRC.FromUL(WorkspaceStartPos, 0.5), new Vec2(1, 1) * this.WindowingRC.Height);
			}
		}
		private Box2 WindowingRCRight {
			get {
				return Box2.Around(this.WindowingRC.FromUL(WorkspaceEndPos, 0.5), new Vec2(1, 1) * this.WindowingRC.Height);
			}
		}
		/// <summary>
		/// The draggable span between the two handles' inner edges.
		/// </summary>
		private Box2 WindowingRCMid {
			get {
				Box2 rc = WindowingRC;
				rc.Left = WindowingRCLeft.Right;
				rc.Right = WindowingRCRight.Left;
				return rc;
			}
		}

		/// <summary>
		/// Ruler band directly below the strip, also 5% of the full height; the playhead is dragged
		/// here.
		/// </summary>
		private Box2 RulerRC {
			get {
				Box2 rc = this.RightRC;
				rc.Top = WindowingRC.Bottom;
				rc.Bottom = rc.Top + (rc.Height * 0.05);
				return rc;
			}
		}

		public double ReferenceAnimPos {
			get {
				return _ReferenceAnimPos;
			}
			set {
				if (_ReferenceAnimPos == value) return;
				_ReferenceAnimPos = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Playhead in window coordinates: 0 at the window's left edge and 1 at its right, and
		/// outside that range when the playhead is off-screen.
		/// </summary>
		private double ReferenceWorkspacePos {
			get {
				return this.AnimPosToWorkspacePos(this.ReferenceAnimPos);
			}
			set {
				this.ReferenceAnimPos = this.WorkspacePosToAnimPos(value);
			}
		}
		/// <summary>
		/// Seconds, derived from the anim fraction and Duration.
		/// </summary>
		public double ReferenceTime {
			get {
				return this.ReferenceAnimPos * this.Duration;
			}
			set {
				this.ReferenceAnimPos = value / this.Duration;
			}
		}
		private Box2 ReferenceRC {
			get {
				return Box2.Around(this.RulerRC.FromUL(this.ReferenceWorkspacePos, 0.5), new Vec2(1, 1) * RulerRC.Height);
			}
		}

		private Box2 WorkspaceIncludingRulerRC {
			get {
				Box2 rc = RightRC;
				rc.Top = RulerRC.Top;
				return rc;
			}
		}
		/// <summary>
		/// Area below the ruler holding the track rows. TracksRC below has the same top and so
		/// covers the same area.
		/// </summary>
		private Box2 WorkspaceRC {
			get {
				Box2 rc = RightRC;
				rc.Top = RulerRC.Bottom;
				return rc;
			}
		}

		/// <summary>
		/// Left column cut to start at the same top as the track rows, so labels line up with them.
		/// </summary>
		private Box2 TrackLabelsRC {
			get {
				Box2 rc = this.LeftRC;
				rc.Top = this.TracksRC.Top;
				return rc;
			}
		}
		private Box2 TracksRC {
			get {
				Box2 rc = WorkspaceRC;
				rc.Top = RulerRC.Bottom;
				return rc;
			}
		}
		public int NumTracks {
			get {
				return this.Tracks.Count;
			}
		}
		/// <summary>
		/// Divides by at least 25, so up to 25 tracks keep a fixed row height and leave space
		/// below. Example: 500 px of label area gives 20 px rows whether there are 3 tracks or 25;
		/// 50 tracks give 10 px rows.
		/// </summary>
		private double TrackHeight {
			get {
				return this.TrackLabelsRC.Height / Math.Max(this.NumTracks, 25);
			}
		}
		/// <summary>
		/// Row x of the label column; Box2.Empty when there are no tracks.
		/// </summary>
		private Box2 TrackLabelRC(int x) {
			if (this.NumTracks == 0) {
				return Box2.Empty;
			}
			Box2 rc = this.TrackLabelsRC;
			rc.Bottom = rc.Top + this.TrackHeight;
			rc.Offset(0, x * rc.Height);
			return rc;
		}
		/// <summary>
		/// Row x of the keyframe area, with the same height and offset as TrackLabelRC.
		/// </summary>
		private Box2 TrackRC(int x) {
			if (this.NumTracks == 0) {
				return Box2.Empty;
			}
			Box2 rc = this.TracksRC;
			rc.Bottom = rc.Top + this.TrackHeight;
			rc.Offset(0, x * rc.Height);
			return rc;
		}

		/// <summary>
		/// These setters store fractions of Duration and apply no clamping; callers clamp where
		/// needed.
		/// </summary>
		public double WorkspaceStartTime {
			get {
				return this.WorkspaceStartPos * this.Duration;
			}
			set {
				this.WorkspaceStartPos = value / this.Duration;
			}
		}
		public double WorkspaceEndTime {
			get {
				return this.WorkspaceEndPos * this.Duration;
			}
			set {
				this.WorkspaceEndPos = value / this.Duration;
			}
		}

		/// <summary>
		/// Maps a fraction of the animation to a fraction of the visible window. Example: window
		/// 0.25..0.75 and animPos 0.5 give 0.5. A window with zero or negative width returns 0
		/// instead of dividing by zero.
		/// </summary>
		private double AnimPosToWorkspacePos(double animPos) {
			if (this.WorkspaceEndPos <= this.WorkspaceStartPos) {
				return 0.0;
			}
			return (animPos - this.WorkspaceStartPos) / (this.WorkspaceEndPos - this.WorkspaceStartPos);
		}
		/// <summary>
		/// Inverse of AnimPosToWorkspacePos. With a window of 0.25..0.75, workspace 0.5 maps back
		/// to 0.5.
		/// </summary>
		private double WorkspacePosToAnimPos(double workspacePos) {
			return (workspacePos * (this.WorkspaceEndPos - this.WorkspaceStartPos)) + this.WorkspaceStartPos;
		}

		private double TimeAnimPos(double time) {
			return time / this.Duration;
		}
		private double TimeWorkspacePos(double time) {
			return this.AnimPosToWorkspacePos(this.TimeAnimPos(time));
		}

		/// <summary>
		/// Dots for the overview strip, placed by time over the whole Duration and by the row
		/// fraction track / NumTracks, independent of the visible window.
		/// </summary>
		private Vec2 WindowingKeyframePt(int track, double time) {
			Box2 rc = this.WindowingRC;
			rc.Inflate(new Vec2(0, -0.05));
			return new Vec2(rc.Left + ((time / this.Duration) * rc.Width), rc.Top + ((double)track / (double)this.NumTracks) * rc.Height);
		}
		/// <summary>
		/// Centre of a keyframe in its row. Times outside the window land outside the workspace,
		/// and OnPaint's clip hides them.
		/// </summary>
		private Vec2 WorkspaceKeyframePt(int track, double time) {
			return this.TrackRC(track).FromUL(this.TimeWorkspacePos(time), 0.5);
		}
		/// <summary>
		/// Hit box of 85% of the row height; OnPaint shrinks it further when drawing the dot.
		/// </summary>
		private Box2 WorkspaceKeyframeRC(int track, double time) {
			return Box2.Around(this.WorkspaceKeyframePt(track, time), new Vec2(1, 1) * (this.TrackRC(track).Height * 0.85));
		}

		public enum UIComponent {
			None,
			Reference,
			WindowingLeft, WindowingRight, WindowingMid,
			Track,
			Node,
		}
		/// <summary>
		/// Updated only on mouse moves with no button held, so the component under a press stays
		/// fixed for the whole drag.
		/// </summary>
		private AnimTimeline.UIComponent hoverComponent = UIComponent.None;
		private int hoverTrack = -1;
		private int hoverNode = -1;

		/// <summary>
		/// The test order is ruler, left handle, right handle, window span, then rows. Locked
		/// tracks are skipped entirely, so presses on them fall through to None. Within a row, the
		/// first keyframe in list order whose box contains the point wins; a press on the label
		/// counts for the row as well.
		/// </summary>
		private AnimTimeline.UIComponent HitTest(Vec2 pt, out int trackIndex, out int nodeIndex) {
			trackIndex = -1;
			nodeIndex = -1;

			if (this.RulerRC.Intersect(pt)) {
				return AnimTimeline.UIComponent.Reference;
			}
			if (this.WindowingRCLeft.Intersect(pt)) {
				return AnimTimeline.UIComponent.WindowingLeft;
			}
			if (this.WindowingRCRight.Intersect(pt)) {
				return AnimTimeline.UIComponent.WindowingRight;
			}
			if (this.WindowingRCMid.Intersect(pt)) {
				return AnimTimeline.UIComponent.WindowingMid;
			}

			for (int i = 0; i < this.NumTracks; i++) {
				if (this.Tracks[i].Locked) continue;

				if (this.TrackLabelRC(i).Intersect(pt) || this.TrackRC(i).Intersect(pt)) {
					trackIndex = i;
					for (int k = 0; k < this.Tracks[i].Count; k++) {
						if (this.WorkspaceKeyframeRC(i, this.Tracks[i][k].Time).Intersect(pt)) {
							nodeIndex = k;
							return AnimTimeline.UIComponent.Node;
						}
					}
					return AnimTimeline.UIComponent.Track;
				}
			}

			return AnimTimeline.UIComponent.None;
		}

		/// <summary>
		/// Mouse position from the previous move event, used for drag deltas, the marquee and the
		/// time tooltip.
		/// </summary>
		private Vec2 lastMousePt = Vec2.Zero;

		/// <summary>
		/// While a Thing is under edit its collisions are switched off, and the saved type is
		/// restored when it is replaced or cleared. Things that move along a path are put back at
		/// their original position and orientation.
		/// </summary>
		public Thing Thing {
			get {
				return this._Thing;
			}
			set {
				if (this._Thing == value) return;
				if (this._Thing != null) {
					this._Thing.CollideType = this._ThingPreviousCollide;
				}
				this._Thing = value;
				if (this._Thing != null) {
					this._ThingPreviousCollide = this._Thing.CollideType;
					this._Thing.CollideType = Thing.Collide.None;

					if (this._Thing.Move == Thing.MoveType.Path) {
						this._Thing.Position = this._Thing.OriginalPosition;
						this._Thing.Orientation = this._Thing.OriginalOrientation;
					}
				}
			}
		}
		/// <summary>
		/// Writes the six main form inputs into the selected track's keyframe at the playhead,
		/// creating one seeded from the interpolated pose when none lies within 1e-6 s.
		/// </summary>
		public void UpdateFrame() {
			var track = this.SelectedTrack;
			if (track == null) return;

			var kf = track.GetOrCreate(this.ReferenceTime);
			kf.Position.x = (double)Program.MainForm.trackPosX.Value;
			kf.Position.y = (double)Program.MainForm.trackPosY.Value;
			kf.Position.z = (double)Program.MainForm.trackPosZ.Value;
			kf.Orientation.pitch = (double)Program.MainForm.trackOrientP.Value;
			kf.Orientation.yaw = (double)Program.MainForm.trackOrientY.Value;
			kf.Orientation.roll = (double)Program.MainForm.trackOrientR.Value;

			this.Invalidate();
		}

		/// <summary>
		/// Called every tick; dt advances playback. With no Thing, only MeshMovePreviewTime
		/// changes.
		/// </summary>
		public void Process(double dt, double truedt) {
			this.MeshMovePreviewTime += dt;

			var oldReferenceTime = this.ReferenceTime;

			if (this.Thing == null) {
				return;
			}

			if (Program.MainForm.animPlay.Checked) {
				// The sync sound starts only when playback is at exactly 0. Starting play
				// mid-animation stays silent until the loop wraps to 0 and the next tick starts
				// it.
				if (this.ReferenceTime == 0 && this.SyncSoundChannel == null && !String.IsNullOrEmpty(this.SyncSound)) {
					this.SyncSoundChannel = Audio.PlaySound(this.SyncSound, Audio.DimensionMode._2D, false, false, -1);
				}

				double newTime = this.ReferenceTime + dt;

				// When looping, any overshoot past Duration is dropped and the playhead returns to
				// 0, with the sound restarted only if one was playing. Otherwise the playhead
				// stops at Duration and Play is unchecked.
				if (newTime >= this.Duration) {
					if (Program.MainForm.animLooping.Checked) {
						newTime = 0;
						// Stop sound and restart.
						if (this.SyncSoundChannel != null) {
							this.SyncSoundChannel.Stop();
							this.SyncSoundChannel = Audio.PlaySound(this.SyncSound, Audio.DimensionMode._2D, false, false, -1);
						}
					} else {
						newTime = this.Duration;
						Program.MainForm.animPlay.Checked = false;
					}
				}

				// Markers on any track fire when their time falls in (old time, new time]. A
				// marker at 0 therefore never fires. On a wrap, newTime is 0, so markers between
				// the old time and Duration do not fire on that tick.
				foreach (var track in this.Tracks) {
					foreach (var k in track) {
						if (this.ReferenceTime < k.Time && newTime >= k.Time) {
							if (k.MarkerId != Animation.MarkerType.None) {
								ModelState.TriggerMarker(this.Thing, k.MarkerId);
							}
						}
					}
				}

				this.ReferenceTime = newTime;
			} else {
				// Pausing stops and forgets the sound, so the next play at 0 starts it fresh.
				if (this.SyncSoundChannel != null) {
					this.SyncSoundChannel.Stop();
					this.SyncSoundChannel = null;
				}
			}

			// Runs while paused too, so edits show on the Thing immediately.
			this.Thing.ModelState.NodeStates = this.GenerateNodeStates(this.ReferenceTime);

			this.UpdatingControls = true;
			var track_ = this.SelectedTrack;
			if (track_ == null) {
				Program.MainForm.animTrackControls.Enabled = false;
			} else {
				Program.MainForm.animTrackControls.Enabled = !track_.Locked;

				Vec3 position;
				Orient orientation;
				// The inputs show the interpolated pose at the playhead, not only values stored in
				// keyframes.
				track_.DetermineTransform(this.ReferenceTime, out position, out orientation);
				Program.MainForm.trackPosX.Value = (decimal)position.x;
				Program.MainForm.trackPosY.Value = (decimal)position.y;
				Program.MainForm.trackPosZ.Value = (decimal)position.z;
				Program.MainForm.trackOrientP.Value = (decimal)orientation.pitch;
				Program.MainForm.trackOrientY.Value = (decimal)orientation.yaw;
				Program.MainForm.trackOrientR.Value = (decimal)orientation.roll;

				// Only update our dropdown if it isn't dropped down.
				if (!Program.MainForm.trackMarker.DroppedDown) {
					// 0 is shown when no keyframe sits at the playhead; the dropdown index is
					// taken as the MarkerType's integer value.
					var existingKeyframe = track_.Get(this.ReferenceTime);
					var intMarkerId = existingKeyframe == null ? 0 : (int)existingKeyframe.MarkerId;
					if (intMarkerId != Program.MainForm.trackMarker.SelectedIndex) {
						Program.MainForm.trackMarker.SelectedIndex = intMarkerId;
					}
				}
			}
			this.UpdatingControls = false;

			// Handle auto scroll and wrap.
			if (Program.MainForm.animatorAutoScroll.Checked) {
				var newReferenceTime = this.ReferenceTime;
				var shift = newReferenceTime - oldReferenceTime;
				this.WorkspaceStartTime += shift;
				this.WorkspaceEndTime += shift;
			}
		}

		/// <summary>
		/// Starts from the model's generated states and overrides only nodes that have a track with
		/// a valid id. Needs a non-null Thing.
		/// </summary>
		public ModelState.NodeState[] GenerateNodeStates(double time) {
			var nodeStates = this.Thing.Model.GenerateNodeStates();
			for (int i = 0; i < this.NumTracks; i++) {
				var track = this.Tracks[i];
				if (track.ModelNodeId < 0 || track.ModelNodeId >= nodeStates.Length) continue;

				var ns = nodeStates[track.ModelNodeId];
				track.DetermineTransform(time, out ns.Position, out ns.Orientation);
				if (amputatedStates != null && track.ModelNodeId < amputatedStates.Length) {
					ns.Amputated = amputatedStates[track.ModelNodeId];
				}
			}
			return nodeStates;
		}

		public void Render(Renderer r) {
			var t = this.Thing;
		}

		private Vec2 lastMeshPickDcPt = Vec2.Zero;

		/// <summary>
		/// Dist is the distance from the ray start to the hit, or 999999 for faces that were not
		/// hit but were still collected.
		/// </summary>
		private class MeshFacePickResult {
			public double Dist;
			public int NodeIndex;
			public Model.Mesh Mesh;
			public Model.Mesh.Face Face;
			public CollisionSurface cs;
		}
		/// <summary>
		/// Builds a pick ray from the screen point and tests every face of the first geoset. Each
		/// mesh uses the first node that references it, and meshes with no node or no node matrix
		/// are skipped. The face transform is the node matrix followed by the Thing's orientation
		/// and translation.
		/// </summary>
		private List<MeshFacePickResult> GetMeshPickingRaw(Vec2 dcPt, Thing thing, bool collectAllFaces) {
			this.lastMeshPickDcPt = dcPt;

			Vec3 start, delta;
			Game.WorldRenderer.GetPickRay(dcPt, out start, out delta);

			List<MeshFacePickResult> results = new List<MeshFacePickResult>();

			Mat4 trans = thing.Orientation.Matrix * Mat4.Translation(thing.Position);

			for (int i = 0; i < thing.Model.Geosets[0].Meshes.Count; i++) {
				var mesh = thing.Model.Geosets[0].Meshes[i];

				int nodeIndex = -1;
				for (int j = 0; j < thing.Model.Nodes.Count; j++) {
					if (thing.Model.Nodes[j].MeshIndex == i) {
						nodeIndex = j; break;
					}
				}
				if (nodeIndex == -1) continue;

				var nm = thing.ModelState.GetNodeMatrix(nodeIndex);
				var matrix = nm == null ? (Mat4?)null : ((Mat4)nm * trans);
				if (matrix == null) continue;

				foreach (var f in mesh.Faces) {
					var cs = new CollisionSurface(thing, matrix.Value, f);
					Vec3 hit = default(Vec3);
					bool intersects = cs.IntersectLine(start, delta, ref hit, true);

					if (!collectAllFaces && !intersects) continue;

					var r = new MeshFacePickResult();
					r.NodeIndex = nodeIndex;
					r.Mesh = mesh;
					r.Dist = !intersects ? 999999 : (hit - start).Magnitude;
					r.Face = f;
					r.cs = cs;
					results.Add(r);
				}
			}
			// Sorts by descending distance, so the farthest hit comes first and the nearest last;
			// with collectAllFaces, misses (999999) lead.
			results.Sort((a, b) => {
				if (a.Dist > b.Dist) return -1;
				if (a.Dist < b.Dist) return 1;
				return 0;
			});

			return results;
		}
		/// <summary>
		/// Two modes. While animChooseThing is checked, the click chooses the Thing under the ray,
		/// unchecks the box so each check allows one choice, and rebuilds all tracks from the new
		/// Thing's model, discarding the current ones. Otherwise the click selects the track of a
		/// mesh under the pointer.
		/// </summary>
		public void Pick(Vec2 dcPt) {
			Vec3 start, delta;
			Game.WorldRenderer.GetPickRay(dcPt, out start, out delta);

			if (Program.MainForm.animChooseThing.Checked) {
				var result = Game.Level.CastLineClosest(null, start, delta, false, false, Program.MainForm.animChooseThing.Checked, false, true, true, true, false, false, false, Game.WorldRenderer.CameraMode == WorldRenderer.CameraModeType.FirstPerson ? Game.LocalPlayer : null);
				Program.MainForm.animChooseThing.Checked = false;
				if (result != null && result.Thing != null) {
					Program.MainForm.chosenThingLabel.Text = "Chosen Thing: (" + result.Thing.ID + ") " + result.Thing.TemplateName;
					
					this.Thing = result.Thing;
					
					this.Reset(this.Thing.Model);

					// Captures the chosen Thing's amputation flags, so GenerateNodeStates keeps
					// them while the animation is previewed.
					var originalNodeStates = this.Thing.ModelState.NodeStates;
					this.amputatedStates = null;
					if (originalNodeStates != null) {
						this.amputatedStates = new bool[originalNodeStates.Length];
						for (int i = 0; i < originalNodeStates.Length; i++) {
							this.amputatedStates[i] = originalNodeStates[i].Amputated;
						}
					}
				} else {
					Program.MainForm.chosenThingLabel.Text = "Chosen Thing: none";
					this.Thing = null;
				}
				this.Invalidate();
				return;
			}

			if (this.Thing == null) return;

			var mfprs = this.GetMeshPickingRaw(dcPt, this.Thing, false);
			// Hits arrive farthest first and each unlocked one overwrites SelectedTrack, so the
			// nearest unlocked hit wins. Tracks[NodeIndex] relies on track i matching node i, as
			// Reset builds them.
			for (int i = 0; i < mfprs.Count; i++) {
				var mfpr = mfprs[i];

				var track = this.Tracks[mfpr.NodeIndex];

				if (track.Locked) {
					continue;
				}
				this.SelectedTrack = track;
			}
		}

		/// <summary>
		/// Just the last track; after Reset or Import that is the Markers track, and after Load it
		/// is whatever the file listed last.
		/// </summary>
		public Track MarkersTrack {
			get {
				if (this.Tracks.Count == 0) return null;
				return this.Tracks[this.Tracks.Count - 1];
			}
		}

		/// <summary>
		/// A marquee starts once the left button has moved at least 4 px from where it was pressed,
		/// and only when the press began on empty space or on a track row.
		/// </summary>
		private bool IsDraggingMarquee {
			get {
				return (this.LeftDown && (this.lastMousePt - this.leftDownPt).Magnitude >= 4) && (this.hoverComponent == UIComponent.None || this.hoverComponent == UIComponent.Track);
			}
		}

		private bool LeftDown = false;
		/// <summary>
		/// Setting this field directly bypasses the locked check in SelectedTrack's setter.
		/// </summary>
		public int SelectedTrackIndex = -1;
		public List<Keyframe> SelectedKeyframes = new List<Keyframe>();
		private Vec2 leftDownPt = Vec2.Zero;

		/// <summary>
		/// Out-of-range indices read as null. Setting a locked track or null clears the selection,
		/// and a track not in Tracks gives IndexOf's -1, which also clears it.
		/// </summary>
		public Track SelectedTrack {
			get {
				if (this.SelectedTrackIndex < 0 || this.SelectedTrackIndex >= this.NumTracks) {
					return null;
				}
				return this.Tracks[this.SelectedTrackIndex];
			}
			set {
				if (value == this.SelectedTrack) return;

				if (value == null || value.Locked) {
					this.SelectedTrackIndex = -1;
				} else {
					this.SelectedTrackIndex = this.Tracks.IndexOf(value);
				}
				this.Invalidate();
			}
		}

		/// <summary>
		/// Releasing Ctrl snaps everything, so Ctrl-key edits that leave times off the grid are
		/// aligned at that moment.
		/// </summary>
		public void DoKeyUp(KeyEventArgs e) {
			if (e.KeyCode == Keys.ControlKey) {
				this.SnapEverything();
			}
		}

		protected override void OnKeyUp(KeyEventArgs e) {
			base.OnKeyUp(e);
			this.DoKeyUp(e);
		}
		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);

			if ((ModifierKeys & Keys.Control) != 0) {
				if (e.KeyCode == Keys.X || e.KeyCode == Keys.C) {
					e.Handled = true;

					// Groups the selected keyframes of unlocked tracks by name, ignoring case. A
					// second track whose name matches an earlier one this way makes Add throw.
					var tracksToKeyframes = new Dictionary<string, List<Keyframe>>(StringComparer.InvariantCultureIgnoreCase);
					for (int tIndex = 0; tIndex < this.NumTracks; tIndex++) {
						var track = this.Tracks[tIndex];
						if (track.Locked) continue;

						var keyframes = new List<Keyframe>();
						foreach (var k in track) {
							if (k.Selected) {
								keyframes.Add(k);
							}
						}
						if (keyframes.Count != 0) {
							tracksToKeyframes.Add(track.Name, keyframes);
						}
					}

					// Clip times are made relative to the earliest selected keyframe. Example:
					// keys at 2.0 s and 2.5 s are stored as 0 and 0.5.
					double shift = this.Duration;
					foreach (var uid in tracksToKeyframes.Keys) {
						foreach (var k in tracksToKeyframes[uid]) {
							if (k.Time < shift) shift = k.Time;
						}
					}

					XmlDocument doc = new XmlDocument();
					XmlElement root = doc.CreateElement("SFAClip");
					doc.AppendChild(root);
					foreach (var uid in tracksToKeyframes.Keys) {
						var keyframes = tracksToKeyframes[uid];

						XmlElement telement = doc.CreateElement("Track");
						telement.SetAttribute("Name", uid);
						root.AppendChild(telement);

						foreach (var setting in keyframes) {
							// A throwaway keyframe with no track, built only to reuse ToXML; it is
							// never added anywhere.
							var setting2 = new Keyframe(null);
							setting2.Time = setting.Time - shift;
							setting2.MarkerId = setting.MarkerId;
							setting2.Position = setting.Position;
							setting2.Orientation = setting.Orientation;

							var kelement = doc.CreateElement("KF");
							setting2.ToXML(kelement);
							telement.AppendChild(kelement);
						}
					}

					Clipboard.SetText(doc.OuterXml);

					// Cut removes every keyframe in SelectedKeyframes after the copy has been
					// written.
					if (e.KeyCode == Keys.X) {
						foreach (Keyframe ki in this.SelectedKeyframes.ToArray()) {
							ki.Destroy();
						}
						this.SelectedKeyframes.Clear();
						this.Invalidate();
					}
				}

				if (e.KeyCode == Keys.V) {
					e.Handled = true;
					
					// Hacky!
					try {
						// The selection is replaced by the pasted keyframes.
						this.SelectedKeyframes.Clear();

						XmlDocument doc = new XmlDocument();
						// Text that is not XML throws here, and the empty catch below swallows it;
						// keyframes added before a failure stay.
						doc.LoadXml(Clipboard.GetText());
						XmlNode root = doc.SelectSingleNode("SFAClip");
						if (root != null) {
							foreach (XmlNode telement in root.SelectNodes("Track")) {
								// A Track element without a Name attribute throws and is caught
								// below, ending the paste.
								string uid = telement.Attributes["Name"].InnerText;
								Track track = null;
								foreach (var t in this.Tracks) {
									// Tracks are matched by exact, case-sensitive name, taking the
									// first match; unmatched clip tracks are ignored, and locked
									// tracks are not skipped.
									if (t.Name == uid) {
										track = t;
										break;
									}
								}
								if (track != null) {
									foreach (XmlNode kelement in telement.SelectNodes("KF")) {
										var setting = Keyframe.FromXML(track, kelement);
										// Places the clip so its earliest keyframe lands on the
										// playhead.
										setting.Time += this.ReferenceTime;
										track.Add(setting);
										this.SelectedKeyframes.Add(setting);
									}
								}
							}
						}

						this.SnapEverything();
					} catch {
					}
					this.Invalidate();
				}

				// Ctrl+plus widens the span of the selected times by one snap step on each side,
				// and Ctrl+minus narrows it, keeping each key's relative position. Example: keys
				// 1.0, 1.5, 2.0 with step 0.1 widen to 0.9, 1.5, 2.1. The span must be non-zero
				// before and after. Times are snapped when Ctrl is released.
				if (e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.OemMinus) {
					e.Handled = true;
					if (this.SelectedKeyframes.Count > 0) {
						double oldT1 = Double.MaxValue;
						double oldT2 = Double.MinValue;
						foreach (var kf in this.SelectedKeyframes) {
							oldT1 = Math.Min(oldT1, kf.Time);
							oldT2 = Math.Max(oldT2, kf.Time);
						}
						if (oldT2 > oldT1) {
							double newT1;
							double newT2;
							double shift = this.TimeSnap;
							if (e.KeyCode == Keys.Oemplus) {
								newT1 = oldT1 - shift;
								newT2 = oldT2 + shift;
							} else {
								newT1 = oldT1 + shift;
								newT2 = oldT2 - shift;
							}

							if (newT2 > newT1) {
								foreach (var kf in this.SelectedKeyframes) {
									double ratio = (kf.Time - oldT1) / (oldT2 - oldT1);
									kf.Time = (ratio * (newT2 - newT1)) + newT1;
								}
							}
						}
						this.Invalidate();
					}
				}

				// Ctrl+Left and Ctrl+Right nudge every selected keyframe by one snap step, then
				// snap.
				if (e.KeyCode == Keys.Left) {
					foreach (var kf in this.SelectedKeyframes) {
						kf.Time -= this.TimeSnap;
					}
					this.SnapEverything();
				}

				if (e.KeyCode == Keys.Right) {
					foreach (var kf in this.SelectedKeyframes) {
						kf.Time += this.TimeSnap;
					}
					this.SnapEverything();
				}
			} else {
				// Delete removes the selected keyframes. With none selected, it removes the
				// keyframe at the playhead on the selected track, or on every unlocked track when
				// Shift is held.
				if (e.KeyCode == Keys.Delete) {
					// Delete.
					e.Handled = true;
					if (this.SelectedKeyframes.Count > 0) {
						var kfs = this.SelectedKeyframes.ToArray();
						this.SelectedKeyframes.Clear();
						foreach (var kf in kfs) {
							kf.Destroy();
						}
					} else {
						for (int i = 0; i < NumTracks; i++) {
							var track = this.Tracks[i];
							if (track.Locked) continue;
							if ((ModifierKeys & Keys.Shift) != 0 || i == this.SelectedTrackIndex) {
								var kf = track.Get(this.ReferenceTime);
								if (kf != null) kf.Destroy();
							}
						}
					}
					this.Invalidate();
				}

				if (e.KeyCode == Keys.Right) {
					// Move reference time right.
					e.Handled = true;
					if (Program.MainForm.animLooping.Checked) {
						// With looping on, stepping past either end wraps around; otherwise it
						// stops at 0 or Duration.
						this.ReferenceTime = MathLib.Wrap(this.ReferenceTime + this.TimeSnap, 0, this.Duration);
					} else {
						this.ReferenceTime = MathLib.Clamp(this.ReferenceTime + this.TimeSnap, 0, this.Duration);
					}
				}
				if (e.KeyCode == Keys.Left) {
					// Move reference time left.
					e.Handled = true;
					if (Program.MainForm.animLooping.Checked) {
						this.ReferenceTime = MathLib.Wrap(this.ReferenceTime - this.TimeSnap, 0, this.Duration);
					} else {
						this.ReferenceTime = MathLib.Clamp(this.ReferenceTime - this.TimeSnap, 0, this.Duration);
					}
				}

				// Cycles through unlocked tracks only, wrapping at both ends. With no valid
				// selection, the first unlocked track is chosen. Example: unlocked indices [0, 2,
				// 5] with track 0 selected; Up gives -1 + 3 = 2, so track 5.
				if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) {
					e.Handled = true;
					var unlockedIndices = new List<int>();
					for (int i = 0; i < this.NumTracks; i++) {
						if (!this.Tracks[i].Locked) unlockedIndices.Add(i);
					}
					if (unlockedIndices.Count > 0) {
						var index = unlockedIndices.IndexOf(this.SelectedTrackIndex);
						if (index == -1) {
							this.SelectedTrack = this.Tracks[unlockedIndices[0]];
						} else {
							int shift = (e.KeyCode == Keys.Down) ? +1 : -1;
							int otherIndex = index + shift;
							if (otherIndex < 0) otherIndex += unlockedIndices.Count;
							this.SelectedTrack = this.Tracks[unlockedIndices[otherIndex % unlockedIndices.Count]];
						}
					}
				}

				if (e.KeyCode == Keys.OemOpenBrackets || e.KeyCode == Keys.OemCloseBrackets) {
					// Jump to the previous or next keyframe across all tracks.
					e.Handled = true;
					bool goingAfter = e.KeyCode == Keys.OemCloseBrackets;
					// With no keyframe after the playhead on any track, it goes to Duration; with
					// none before, it goes to 0.
					double t = goingAfter ? this.Duration : 0.0;
					foreach (var track in this.Tracks) {
						if (goingAfter) {
							var k = track.GetAfter(this.ReferenceTime);
							if (k != null && k.Time < t) t = k.Time;
						} else {
							var k = track.GetPrior(this.ReferenceTime);
							if (k != null && k.Time > t) t = k.Time;
						}
					}
					this.ReferenceTime = t;
				}

				if (e.KeyCode == Keys.Home) {
					e.Handled = true;
					this.ReferenceTime = 0;
				}
				if (e.KeyCode == Keys.End) {
					e.Handled = true;
					this.ReferenceTime = this.Duration;
				}

				// Copies the nearest previous (comma) or next (period) keyframe onto the playhead.
				// This applies to the selected track, or with Shift to every unlocked track except
				// the Markers track.
				if (e.KeyCode == Keys.Oemcomma || e.KeyCode == Keys.OemPeriod) {
					bool goingAfter = e.KeyCode == Keys.OemPeriod;

					var tracks = new List<Track>();
					if ((ModifierKeys & Keys.Shift) != 0) {
						foreach (var track in this.Tracks) {
							if (track != this.MarkersTrack && !track.Locked) tracks.Add(track);
						}
					} else {
						if (this.SelectedTrack != null) {
							tracks.Add(this.SelectedTrack);
						}
					}

					foreach (var track in tracks) {
						var k = goingAfter ? track.GetAfter(this.ReferenceTime) : track.GetPrior(this.ReferenceTime);
						if (k != null) {
							// Clone previous or next.
							k.Clone().Time = this.ReferenceTime;
						}
					}
					this.Invalidate();
				}
				if (e.KeyCode == Keys.Space) {
					e.Handled = true;
					Program.MainForm.animPlay.Checked = !Program.MainForm.animPlay.Checked;
				}
			}
		}

		/// <summary>
		/// Acts on the component found by the last button-free move.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);

			if (e.Button == MouseButtons.Left) {
				this.LeftDown = true;
				this.leftDownPt = new Vec2(e.Location);
				if (this.hoverComponent == UIComponent.Node) {
					if ((ModifierKeys & (Keys.Control | Keys.Shift | Keys.Alt)) == 0) {
						// A plain click clears a single selection first, so clicking another
						// keyframe replaces it, but a multi-selection is kept so the group can be
						// dragged together.
						if (this.SelectedKeyframes.Count == 1) {
							this.SelectedKeyframes.Clear();
						}
					}
					// Remembered so the first drag movement clones the selection and moves the
					// copies instead.
					this.startedDragWithShift = (ModifierKeys & Keys.Shift) != 0;

					this.Tracks[this.hoverTrack][this.hoverNode].Selected = true;
				}
				if (this.hoverComponent == UIComponent.Track) {
					this.SelectedTrackIndex = this.hoverTrack;
				}
				if (this.hoverComponent == UIComponent.Reference) {
					// Maps the press x into the visible window. Example: window 2..6 s with the
					// press 25% across gives 2 + 0.25 * 4 = 3 s.
					var time = this.WorkspaceStartTime + ((this.leftDownPt.x - this.WorkspaceRC.Left) / this.WorkspaceRC.Width) * (this.WorkspaceEndTime - this.WorkspaceStartTime);
					this.ReferenceTime = Math.Max(0, Math.Min(this.Duration, time));
				}
				if (this.hoverComponent == UIComponent.None) {
					this.SelectedTrackIndex = -1;
				}
				this.Invalidate();
			} else if (e.Button == MouseButtons.Right) {
				// A right-click on a label toggles that track's lock.
				for (int i = 0; i < this.NumTracks; i++) {
					if (this.TrackLabelRC(i).Intersect(new Vec2(e.Location))) {
						this.Tracks[i].Locked = !this.Tracks[i].Locked;
						this.Invalidate();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Spans the press point and the current point, whichever direction the drag went.
		/// </summary>
		public Box2 MarqueeBox {
			get {
				Box2 bounds = Box2.Expandable;
				bounds.Expand(this.leftDownPt);
				bounds.Expand(this.lastMousePt);
				return bounds;
			}
		}

		private bool startedDragWithShift = false;

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);

			if (e.Button == MouseButtons.Left) {
				// Collects the keyframes of unlocked tracks whose boxes touch the marquee. Shift
				// adds them, Alt removes them, Ctrl toggles each, and no modifier replaces the
				// selection list object outright.
				if (this.IsDraggingMarquee) {
					var bounds = this.MarqueeBox;
					List<Keyframe> keyframes = new List<Keyframe>();
					foreach (var track in this.Tracks) {
						if (track.Locked) continue;
						foreach (var kf in track) {
							if (kf.Locked) continue;
							if (bounds.Intersect(kf.WorkspaceRC)) {
								keyframes.Add(kf);
							}
						}
					}
					if ((ModifierKeys & Keys.Shift) != 0) {
						foreach (var kf in keyframes) kf.Selected = true;
					} else if ((ModifierKeys & Keys.Alt) != 0) {
						foreach (var kf in keyframes) kf.Selected = false;
					} else if ((ModifierKeys & Keys.Control) != 0) {
						foreach (var kf in keyframes) kf.Selected = !kf.Selected;
					} else {
						this.SelectedKeyframes = keyframes;
					}
				} else {
					if (this.hoverComponent == UIComponent.Node) {
						var kf = this.Tracks[this.hoverTrack][this.hoverNode];
						if ((ModifierKeys & Keys.Control) != 0) {
							kf.Selected = !kf.Selected;
						}
						if ((ModifierKeys & Keys.Shift) != 0) {
							kf.Selected = true;
						} else if ((ModifierKeys & Keys.Alt) != 0) {
							kf.Selected = false;
						} else if (!kf.Selected) {
							this.SelectedKeyframes.Clear();
							this.SelectedKeyframes.Add(kf);
						}
					}
					// Releasing over empty space or a bare track row clears the keyframe
					// selection.
					if (this.hoverComponent == UIComponent.None || this.hoverComponent == UIComponent.Track) {
						this.SelectedKeyframes.Clear();
					}
				}

				// Snapping on every left release puts dragged keyframes and the playhead back on
				// the grid.
				this.SnapEverything();
				this.LeftDown = false;
				this.Invalidate();
			}
		}
		protected override void OnMouseEnter(EventArgs e) {
			base.OnMouseEnter(e);
			// Taking focus on entry lets the key shortcuts reach the control without a click.
			this.Focus();
		}
		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);
		}
		/// <summary>
		/// Each wheel notch (delta 120) moves both window ends 0.2 s inward for positive deltas
		/// (zoom in) or outward for negative ones, clamped to 0..Duration. Example: 0..10 becomes
		/// 0.2..9.8. The change is rejected if the window would become narrower than 0.1 s.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e) {
			base.OnMouseWheel(e);

			var startPos = Math.Max(0, this.WorkspaceStartTime + ((double)e.Delta / 120.0) * 0.2);
			var endPos = Math.Min(this.Duration, this.WorkspaceEndTime - ((double)e.Delta / 120.0) * 0.2);
			if (endPos >= startPos + 0.1) {
				this.WorkspaceStartTime = startPos;
				this.WorkspaceEndTime = endPos;
				this.Invalidate();
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			Vec2 pt = new Vec2(e.Location);
			Vec2 delta = pt - this.lastMousePt;

			if (e.Button == MouseButtons.None) {
				this.hoverComponent = this.HitTest(pt, out this.hoverTrack, out this.hoverNode);
			}

			if (e.Button == MouseButtons.Right) {
				// Right-drag pans the window while keeping its width: dragging across the full
				// workspace width moves it by one window width, stopping at 0 or 1.
				double shift = -delta.x / this.WorkspaceRC.Width * (this.WorkspaceEndPos - this.WorkspaceStartPos);
				if (shift < 0) {
					double newStart = this.WorkspaceStartPos + shift;
					if (newStart < 0.0) newStart = 0.0;
					double change = newStart - this.WorkspaceStartPos;
					this.WorkspaceStartPos += change;
					this.WorkspaceEndPos += change;
				} else {
					double newEnd = this.WorkspaceEndPos + shift;
					if (newEnd > 1.0) newEnd = 1.0;
					double change = newEnd - this.WorkspaceEndPos;
					this.WorkspaceStartPos += change;
					this.WorkspaceEndPos += change;
				}
			}

			if (e.Button == MouseButtons.Left) {
				if (this.hoverComponent == UIComponent.WindowingLeft || this.hoverComponent == UIComponent.WindowingMid|| this.hoverComponent == UIComponent.WindowingRight) {
					// Strip coordinates are fractions of the whole animation, so a handle follows
					// the mouse exactly. The left handle stays within [0, end], and the right
					// handle within [start, 1].
					var oldpos = (this.lastMousePt.x - this.WindowingRC.Left) / this.WindowingRC.Width;
					var newpos = (pt.x - this.WindowingRC.Left) / this.WindowingRC.Width;
					var shift = newpos - oldpos;
					if (this.hoverComponent == UIComponent.WindowingLeft) this.WorkspaceStartPos = Math.Max(0.0, Math.Min(this.WorkspaceEndPos, this.WorkspaceStartPos + shift));
					if (this.hoverComponent == UIComponent.WindowingRight) this.WorkspaceEndPos = Math.Min(1.0, Math.Max(this.WorkspaceStartPos, this.WorkspaceEndPos + shift));
					if (this.hoverComponent == UIComponent.WindowingMid) {
						if (shift < 0) {
							double newStart = this.WorkspaceStartPos + shift;
							if (newStart < 0.0) newStart = 0.0;
							double change = this.WorkspaceStartPos - newStart;
							this.WorkspaceStartPos -= change;
							this.WorkspaceEndPos -= change;
						} else {
							double newEnd = this.WorkspaceEndPos + shift;
							if (newEnd > 1.0) newEnd = 1.0;
							double change = newEnd - this.WorkspaceEndPos;
							this.WorkspaceStartPos += change;
							this.WorkspaceEndPos += change;
						}
					}
				}
				if (this.hoverComponent == UIComponent.Node || this.hoverComponent == UIComponent.Reference) {
					// Converts both the previous and the current mouse x into seconds within the
					// visible window; their difference is the drag shift.
					var oldTime = this.WorkspaceStartTime + ((this.lastMousePt.x - this.WorkspaceRC.Left) / this.WorkspaceRC.Width) * (this.WorkspaceEndTime - this.WorkspaceStartTime);
					var newTime = this.WorkspaceStartTime + ((pt.x - this.WorkspaceRC.Left) / this.WorkspaceRC.Width) * (this.WorkspaceEndTime - this.WorkspaceStartTime);
					var shift = newTime - oldTime;

					if (this.hoverComponent == UIComponent.Node) {
						// A Shift-drag clones the selection once, then moves the clones, leaving
						// the originals in place.
						if (this.startedDragWithShift) {
							this.startedDragWithShift = false;
							Keyframe[] newSelection = this.SelectedKeyframes.ToArray();
							this.SelectedKeyframes.Clear();
							foreach (var kf in newSelection) {
								var kf2 = kf.Clone();
								this.SelectedKeyframes.Add(kf2);
							}
						}
						foreach (var kf in this.SelectedKeyframes) {
							// Each key is clamped to 0..Duration on its own, so a group pushed
							// against an edge bunches up there.
							kf.Time = Math.Max(0, Math.Min(this.Duration, kf.Time + shift));
						}
					}
					if (this.hoverComponent == UIComponent.Reference) {
						this.ReferenceTime = Math.Max(0, Math.Min(this.Duration, newTime));
					}
				}
			}
			// Updated last so the next event's deltas are measured from this one.
			this.lastMousePt = pt;
			this.Invalidate();
		}
		/// <summary>
		/// Draws everything into an offscreen bitmap first and copies it to the screen in one step.
		/// Layers go back to front: black background, hatched ruler and strip, overview dots, strip
		/// playhead, window highlight and handles, track rows and labels, clipped keyframe dots,
		/// playhead line, time labels, marquee, mouse-time tooltip.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe) {
			if (this.ClientRectangle.Width <= 0 || this.ClientRectangle.Height <= 0) return;

			Bitmap bmp = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
			var r = Graphics.FromImage(bmp);

			r.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			r.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
			r.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
			r.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

			r.FillRectangle(new SolidBrush(Color.Black), this.WholeRC);

			r.FillRectangle(new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.DarkUpwardDiagonal, Color.FromArgb(30, 30, 30), Color.FromArgb(40, 40, 40)), this.RulerRC);

			r.FillRectangle(new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.Trellis, Color.FromArgb(30, 30, 30), Color.FromArgb(40, 40, 40)), this.WindowingRC);

			for (int trackIndex = 0; trackIndex < this.NumTracks; trackIndex++) {
				var track = this.Tracks[trackIndex];
				foreach (var kf in track) {
					r.FillEllipse(new SolidBrush(Color.FromArgb(100, Color.Gray)), Box2.Around(this.WindowingKeyframePt(trackIndex, kf.Time), Vec2.One * 2.5));
				}
			}

			r.DrawLine(new Pen(Color.Red, 2.0f), this.WindowingRC.FromUL(this.ReferenceAnimPos, 0.0), this.WindowingRC.FromUL(this.ReferenceAnimPos, 1.0));

			// The window highlight turns white while pressed, orange while hovered, and dark
			// orange otherwise; the handle lines follow the same scheme.
			r.FillRectangle(new SolidBrush(Color.FromArgb(70, (this.hoverComponent == UIComponent.WindowingMid) ? ((this.LeftDown) ? Color.White : Color.Orange) : Color.DarkOrange)), new Box2(this.WindowingRC.FromUL(this.WorkspaceStartPos, 0), this.WindowingRC.FromUL(this.WorkspaceEndPos, 1.0)));
			r.DrawLine(new Pen(Color.FromArgb(100, (this.hoverComponent == UIComponent.WindowingLeft) ? ((this.LeftDown) ? Color.White : Color.LightYellow) : Color.Yellow), 2.0f), this.WindowingRC.FromUL(this.WorkspaceStartPos, 0), this.WindowingRC.FromUL(this.WorkspaceStartPos, 1.0));
			r.DrawLine(new Pen(Color.FromArgb(100, (this.hoverComponent == UIComponent.WindowingRight) ? ((this.LeftDown) ? Color.White : Color.LightYellow) : Color.Yellow), 2.0f), this.WindowingRC.FromUL(this.WorkspaceEndPos, 0), this.WindowingRC.FromUL(this.WorkspaceEndPos, 1.0));

			var format = new StringFormat();
			format.LineAlignment = StringAlignment.Center;
			format.Alignment = StringAlignment.Near;
			for (int trackIndex = 0; trackIndex < this.NumTracks; trackIndex++) {
				Box2 trackLabelRC = this.TrackLabelRC(trackIndex);
				Box2 track = this.TrackRC(trackIndex);
				var trackData = this.Tracks[trackIndex];

				bool even = trackIndex % 2 != 0;

				// Rows alternate shade by index parity, and locked tracks use red tones.
				r.FillRectangle(new SolidBrush(trackData.Locked ? (even ? Color.FromArgb(80, 20, 20) : Color.FromArgb(90, 30, 30)) : (even ? Color.FromArgb(60, 60, 60) : Color.FromArgb(70, 70, 70))), trackLabelRC);
				r.FillRectangle(new SolidBrush(trackData.Locked ? (even ? Color.FromArgb(40, 10, 10) : Color.FromArgb(50, 20, 20)) : (even ? Color.FromArgb(30, 30, 30) : Color.FromArgb(40, 40, 40))), track);

				// Label colours: red when locked, yellow when selected, otherwise white.
				r.DrawString(trackData.Name, new Font("Verdana", (float)(trackLabelRC.Height * 0.8), FontStyle.Regular, GraphicsUnit.Pixel), new SolidBrush((trackData.Locked) ? Color.Red : ((trackIndex == this.SelectedTrackIndex) ? Color.Yellow : Color.White)), trackLabelRC, format);
			}

			// The clip keeps dots and labels for times outside the window from spilling over the
			// label column.
			r.SetClip(this.WorkspaceIncludingRulerRC);
			for (int t = 0; t < this.NumTracks; t++) {
				var track = this.Tracks[t];
				foreach (var kf in track) {
					Color c = Color.White;
					if (kf.Selected) c = Color.Yellow;
					// The locked colour wins over the selected colour.
					if (track.Locked) c = Color.DarkRed;
					Box2 rc = this.WorkspaceKeyframeRC(t, kf.Time);
					r.FillEllipse(new SolidBrush(c), rc.Inflated(rc.Size * -0.35));
				}
			}

			double refX = this.ReferenceWorkspacePos;
			r.DrawLine(new Pen(new SolidBrush(Color.Red), 4.0f), this.RulerRC.FromUL(refX, 0.0), this.WorkspaceRC.FromUL(refX, 1.0));

			format.LineAlignment = StringAlignment.Center;
			format.Alignment = StringAlignment.Center;
			var labelFont = new Font("Verdana", (float)(this.RulerRC.Height * 0.8), FontStyle.Regular, GraphicsUnit.Pixel);
			string labelText = this.ReferenceTime.ToString("0.0");
			var labelSize = new Vec2(r.MeasureString(labelText, labelFont));
			Box2 labelRC = Box2.Around(this.RulerRC.FromUL(refX, 0.5), labelSize);
			r.DrawString(labelText, labelFont, new SolidBrush(Color.White), labelRC, format);

			{
				labelText = this.WorkspaceStartTime.ToString("0.0");
				labelSize = new Vec2(r.MeasureString(labelText, labelFont));
				// The window's start and end times are drawn inside the ruler's left and right
				// edges, shifted by half their width.
				labelRC = Box2.Around(this.RulerRC.FromUL(0, 0.5) + new Vec2(labelSize.x / 2, 0), labelSize);
				r.DrawString(labelText, labelFont, new SolidBrush(Color.White), labelRC, format);
			}
			{
				labelText = this.WorkspaceEndTime.ToString("0.0");
				labelSize = new Vec2(r.MeasureString(labelText, labelFont));
				labelRC = Box2.Around(this.RulerRC.FromUL(1, 0.5) - new Vec2(labelSize.x / 2, 0), labelSize);
				r.DrawString(labelText, labelFont, new SolidBrush(Color.White), labelRC, format);
			}

			r.ResetClip();

			if (this.IsDraggingMarquee) {
				var marqueeBox = this.MarqueeBox;
				var marqueePen = new Pen(Color.Yellow, 1.5f);
				marqueePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				r.DrawRectangle(marqueePen, (Rectangle)marqueeBox);
				marqueePen.Dispose();
			}

			// The tooltip shows the time under the pointer, only while the pointer is over the
			// workspace.
			if (this.WorkspaceRC.Intersect(this.lastMousePt)) {
				double posX = (this.lastMousePt.x - this.WorkspaceRC.Left) / this.WorkspaceRC.Width;
				double posAtMouse = this.WorkspacePosToAnimPos(posX) * this.Duration;
				string labelText2 = posAtMouse.ToString("0.0");
				var labelFont2 = new Font("Verdana", 14.0f, FontStyle.Regular, GraphicsUnit.Pixel);
				var labelSize2 = new Vec2(r.MeasureString(labelText2, labelFont2));
				var labelRC2 = Box2.Around(this.lastMousePt - (labelSize2 * 0.5), labelSize2);
				r.FillRectangle(new SolidBrush(Color.FromArgb(100, 0, 0, 0)), labelRC2);
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				r.DrawString(labelText2, labelFont2, new SolidBrush(Color.White), labelRC2, format);
				labelFont2.Dispose();
			}

			pe.Graphics.DrawImage(bmp, new Point(0, 0));
			labelFont.Dispose();
			format.Dispose();
			r.Dispose();
			bmp.Dispose();
		}

		/// <summary>
		/// Left empty so the background is never painted separately; OnPaint covers the whole
		/// client area itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent) {
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (this.components != null) {
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		private System.ComponentModel.IContainer components;
	}
}
