/*
 * Runs a fixed-size launcher dialog with three large image buttons; clicking one sets the matching
 * public valvilio, ned or exit flag and ends the dialog with OK or Cancel, and the caller reads
 * those flags afterwards. A 10 ms timer drives the rest. Each tick measures a clamped frame delta,
 * loads settings once, follows focus with the looping splash music's volume, fires random ambient
 * sounds, moves snowflakes and the rotating contributor card, then repaints. Painting builds one
 * off-screen frame from cached bitmaps; when music plays, the top strip becomes an FFT spectrum
 * split by the outline of the current card's text. Music channel, reverb DSP, chosen track and
 * flake bitmap are static, so they carry over between splash instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Valvilio.NED;
using System.IO;
using System.Net;
using System.Threading;
using System.Diagnostics;

namespace Valvilio
{
public class StartupSplash : Valvilio.GUI.BaseForm
{
	/// <summary>
	/// Set by the constructor to the most recently created splash; EmblemDisclaimer uses it as the
	/// owner of its modal window.
	/// </summary>
	public static StartupSplash inst = null;

	/// <summary>
	/// Outcome flags: MouseUp sets the one that matches the clicked panel, and EmblemUpdate can
	/// also set exit. Once any of them is true, Paint stops drawing hover art and shows selected or
	/// disabled art for all three panels.
	/// </summary>
	public bool valvilio = false;
	public bool ned = false;
	public bool exit = false;

	/// <summary>
	/// Backing caches for the lazily loaded bitmap properties in the Loading Bitmaps region; null
	/// means not loaded yet.
	/// </summary>
	private Bitmap _bmptop = null;
    private Bitmap _bmpleft = null;
    private Bitmap _bmpright = null;
    private Bitmap _bmpbttom = null;
    private Bitmap _bmpsmithnormal = null;
    private Bitmap _bmpnednormal = null;
    private Bitmap _bmpexitnormal = null;
    private Bitmap _bmpsmithdisabled = null;
    private Bitmap _bmpneddisabled = null;
    private Bitmap _bmpexitdisabled = null;
    private Bitmap _bmpsmithhighlight = null;
    private Bitmap _bmpnedhighlight = null;
    private Bitmap _bmpexithighlight = null;
    private Bitmap _bmpsmithselected = null;
    private Bitmap _bmpnedselected = null;
    private Bitmap _bmpexitselected = null;

    /// <summary>
    /// Clickable hotspots in client pixels, read as x, y, width, height. ButtonAt tests them in
    /// this order, only after the three panels and the artist hotspot, and skips any whose Enabled
    /// is false. The EmblemUpdate entry is therefore inert unless a newer version is available.
    /// </summary>
    public static Emblem[] Emblems = new Emblem[]{
    	new EmblemURL(Box2.At(150,645,130,50),"https://fmod.com/"),
    	new EmblemURL(Box2.At(284,645,130,50),"https://github.com/ValveSoftware/openvr"),
    	new EmblemURL(Box2.At(434,641,140,55),"https://valvilio.example/"),
    	new EmblemURL(Box2.At(598,610,110,97),"http://libsmacker.sourceforge.net/"),
    	new EmblemDisclaimer(Box2.At(909,677,92,33)),
    	new EmblemUpdate(Box2.At(0,669,130,40))
    	};

    List<snowflake> snowflakes = new List<snowflake>();
    /// <summary>
    /// A falling flake measured in client pixels. Its gravity scales with size, so bigger flakes
    /// speed up faster: a flake of size 20 gains 4.8*20 = 96 px/s of downward speed each second.
    /// </summary>
    private class snowflake{
    	public Vec2 pos = Vec2.Zero;
    	public Vec2 vel = Vec2.Zero;
    	public double rot = 0;
    	public double rotvel = 0;
    	public double size = 1;
    	public Box2 rc{get{return Box2.Around(pos,Vec2.One*size);}}
    	public void process(double dt){
    		// Velocity is updated before position, so each step moves by the already accelerated
    		// velocity.
    		vel += new Vec2(0,4.8)*size*dt;
    		rot += rotvel * dt;
    		pos += vel * dt;
    	}
    	public void render(Graphics gfx){
    		gfx.DrawImage(flakebmp,rc);
    	}
    }
    /// <summary>
    /// Keeps the last client rectangle that had area. While the form is minimized, the client area
    /// is empty; without this value, flakes would be culled and respawned against an empty box.
    /// </summary>
    Box2 lastgoodflakebounds = Box2.Empty;
    Box2 snowflakesbounds{get{
    	Box2 r = new Box2(this.ClientRectangle);
    	if(r.HasArea){
    		lastgoodflakebounds = r;
    	}
    	return lastgoodflakebounds;
    }}
    /// <summary>
    /// Inflates horizontally by 10% of the width and shifts up by one full height, so new flakes
    /// start above the visible area. For the 1000x709 client the inflate amount is 100 px and the
    /// box sits 709 px higher.
    /// </summary>
    Box2 snowflakesspawnbounds{get{
    	Box2 r = snowflakesbounds;
    	r.Inflate(new Vec2(r.Width*0.1,0));
    	r.Offset(0,-r.Height);
    	return r;
    }}
    /// <summary>
    /// Pre-runs 150 steps of 0.1 s, about 15 simulated seconds, so falling flakes already cover the
    /// screen on first show instead of all starting above the top edge.
    /// </summary>
    void initsnowflakes(){
    	makesnowflakes();
    	for(int i=0;i<150;i++){
    		processsnowflakes(0.1);
    	}
    }
    void makesnowflakes(){
    	// Tops the population back up to 80. Each new flake gets a random point in the spawn box,
    	// a horizontal speed in [-80, 80), an extra downward speed in [0, 10) and a size in [13,
    	// 43).
    	while(snowflakes.Count<80){
    		snowflake f = new snowflake();
    		snowflakes.Add(f);
    		f.pos = snowflakesspawnbounds.Point(new Vec2(Program.random.NextDouble(),Program.random.NextDouble()));
    		f.vel.x += (Program.random.NextDouble()-0.5)*2 * 80;
    		f.vel.y += Program.random.NextDouble() * 10;
    		f.size = 13 + Program.random.NextDouble()*30;
    	}
    }
    void processsnowflakes(double dt){
    	for(int i=0;i<snowflakes.Count;i++){
    		// Culls flakes more than 30 px below the bottom. The i-- makes up for RemoveAt moving
    		// the next flake into slot i, so none is skipped. Refilling happens before the physics
    		// step, so every step moves exactly 80 flakes.
    		if(snowflakes[i].pos.y>snowflakesbounds.Bottom + 30){
    			snowflakes.RemoveAt(i--);
    		}
    	}
    	makesnowflakes();
    	foreach(snowflake f in snowflakes){
    		f.process(dt);
    	}
    }
    void rendersnowflakes(Graphics gfx){
    	foreach(snowflake f in snowflakes){
    		f.render(gfx);
    	}
    }

    /// <summary>
    /// ClientSize is set after InitializeComponent, so it replaces the designer's 455x396 with the
    /// 1000x709 that the fixed panel rectangles and emblem hotspots assume.
    /// </summary>
    public StartupSplash(){
        inst = this;
        InitializeComponent();
        this.ClientSize = new Size(1000,709);
    }
    /// <summary>
    /// Intentionally empty so the form never erases its background before Paint; the Paint handler
    /// blits a buffer covering the whole client area, which avoids flicker.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e){
    }
    /// <summary>
    /// Pauses the shared music channel while the window is minimized and resumes it on any other
    /// resize or restore.
    /// </summary>
    protected override void OnResize(EventArgs e){
        base.OnResize(e);

        
        if(WindowState == FormWindowState.Minimized){
            if(musicchan!=null){
                musicchan.Paused = true;
            }
        }else{
            if(musicchan!=null){
                musicchan.Paused = false;
            }
        }
    }
#region Loading Bitmaps
	/// <summary>
	/// Each bitmap property loads its asset on first use and caches it. The xsplash_ variant is
	/// chosen when Program.IsXmas is true at that first access, and the choice is kept for the life
	/// of this instance because the cache is never cleared.
	/// </summary>
	Bitmap bmptop{get{
		if(_bmptop==null){
			if(Program.IsXmas){
				_bmptop = Program.LoadAssetImage("xsplash_top.jpg");
			}else{
				_bmptop = Program.LoadAssetImage("splash_top.jpg");
			}
		}
		return _bmptop;
	}}
	Bitmap bmpleft{get{
		if(_bmpleft==null){
			if(Program.IsXmas){
				_bmpleft = Program.LoadAssetImage("xsplash_left.jpg");
			}else{
				_bmpleft = Program.LoadAssetImage("splash_left.jpg");
			}
		}
		return _bmpleft;
	}}
	Bitmap bmpright{get{
		if(_bmpright==null){
			if(Program.IsXmas){
				_bmpright = Program.LoadAssetImage("xsplash_right.jpg");
			}else{
				_bmpright = Program.LoadAssetImage("splash_right.jpg");
			}
		}
		return _bmpright;
	}}
	Bitmap bmpbttom{get{
		if(_bmpbttom==null){
			if(Program.IsXmas){
				_bmpbttom = Program.LoadAssetImage("xsplash_bottom.jpg");
			}else{
				_bmpbttom = Program.LoadAssetImage("splash_bottom.jpg");
			}
		}
		return _bmpbttom;
	}}
	Bitmap bmpsmithnormal{get{
		if(_bmpsmithnormal==null){
			if(Program.IsXmas){
				_bmpsmithnormal = Program.LoadAssetImage("xsplash_normal_valvilio.jpg");
			}else{
				_bmpsmithnormal = Program.LoadAssetImage("splash_normal_valvilio.jpg");
			}
		}
		return _bmpsmithnormal;
	}}
	Bitmap bmpnednormal{get{
		if(_bmpnednormal==null){
			if(Program.IsXmas){
				_bmpnednormal = Program.LoadAssetImage("xsplash_normal_ned.jpg");
			}else{
				_bmpnednormal = Program.LoadAssetImage("splash_normal_ned.jpg");
			}
		}
		return _bmpnednormal;
	}}
	Bitmap bmpexitnormal{get{
		if(_bmpexitnormal==null){
			if(Program.IsXmas){
				_bmpexitnormal = Program.LoadAssetImage("xsplash_normal_exit.jpg");
			}else{
				_bmpexitnormal = Program.LoadAssetImage("splash_normal_exit.jpg");
			}
		}
		return _bmpexitnormal;
	}}
	Bitmap bmpsmithdisabled{get{
		if(_bmpsmithdisabled==null){
			if(Program.IsXmas){
				_bmpsmithdisabled = Program.LoadAssetImage("xsplash_disabled_valvilio.jpg");
			}else{
				_bmpsmithdisabled = Program.LoadAssetImage("splash_disabled_valvilio.jpg");
			}
		}
		return _bmpsmithdisabled;
	}}
	Bitmap bmpneddisabled{get{
		if(_bmpneddisabled==null){
			if(Program.IsXmas){
				_bmpneddisabled = Program.LoadAssetImage("xsplash_disabled_ned.jpg");
			}else{
				_bmpneddisabled = Program.LoadAssetImage("splash_disabled_ned.jpg");
			}
		}
		return _bmpneddisabled;
	}}
	Bitmap bmpexitdisabled{get{
		if(_bmpexitdisabled==null){
			if(Program.IsXmas){
				_bmpexitdisabled = Program.LoadAssetImage("xsplash_disabled_exit.jpg");
			}else{
				_bmpexitdisabled = Program.LoadAssetImage("splash_disabled_exit.jpg");
			}
		}
		return _bmpexitdisabled;
	}}
	Bitmap bmpsmithhighlight{get{
		if(_bmpsmithhighlight==null){
			if(Program.IsXmas){
				_bmpsmithhighlight = Program.LoadAssetImage("xsplash_highlight_valvilio.jpg");
			}else{
				_bmpsmithhighlight = Program.LoadAssetImage("splash_highlight_valvilio.jpg");
			}
		}
		return _bmpsmithhighlight;
	}}
	Bitmap bmpnedhighlight{get{
		if(_bmpnedhighlight==null){
			if(Program.IsXmas){
				_bmpnedhighlight = Program.LoadAssetImage("xsplash_highlight_ned.jpg");
			}else{
				_bmpnedhighlight = Program.LoadAssetImage("splash_highlight_ned.jpg");
			}
		}
		return _bmpnedhighlight;
	}}
	Bitmap bmpexithighlight{get{
		if(_bmpexithighlight==null){
			if(Program.IsXmas){
				_bmpexithighlight = Program.LoadAssetImage("xsplash_highlight_exit.jpg");
			}else{
				_bmpexithighlight = Program.LoadAssetImage("splash_highlight_exit.jpg");
			}
		}
		return _bmpexithighlight;
	}}
	Bitmap bmpsmithselected{get{
		if(_bmpsmithselected==null){
			if(Program.IsXmas){
				_bmpsmithselected = Program.LoadAssetImage("xsplash_selected_valvilio.jpg");
			}else{
				_bmpsmithselected = Program.LoadAssetImage("splash_selected_valvilio.jpg");
			}
		}
		return _bmpsmithselected;
	}}
	Bitmap bmpnedselected{get{
		if(_bmpnedselected==null){
			if(Program.IsXmas){
				_bmpnedselected = Program.LoadAssetImage("xsplash_selected_ned.jpg");
			}else{
				_bmpnedselected = Program.LoadAssetImage("splash_selected_ned.jpg");
			}
		}
		return _bmpnedselected;
	}}
	Bitmap bmpexitselected{get{
		if(_bmpexitselected==null){
			if(Program.IsXmas){
				_bmpexitselected = Program.LoadAssetImage("xsplash_selected_exit.jpg");
			}else{
				_bmpexitselected = Program.LoadAssetImage("splash_selected_exit.jpg");
			}
		}
		return _bmpexitselected;
	}}
#endregion
	/// <summary>
	/// Returns early when minimized or zero-sized, because a Bitmap cannot be created with zero
	/// width or height.
	/// </summary>
	private void StartupSplash_Paint(object sender, PaintEventArgs e){
		if(WindowState == FormWindowState.Minimized || this.ClientRectangle.Width <= 0 || this.ClientRectangle.Height <= 0){
			return;
		}
		// The whole frame is composed into an off-screen bitmap the size of the client area and
		// drawn to the screen once, so partly drawn frames never show.
		using(Bitmap dbuf = new Bitmap(this.ClientRectangle.Width,this.ClientRectangle.Height)){
		Box2 rc = Box2.At(Vec2.Zero,new Vec2(this.ClientRectangle.Size));
		using(Graphics gfx = Graphics.FromImage(dbuf)){
			// The top strip is drawn first: a spectrum, or the plain top bitmap when there is no
			// FFT channel. The track line and later layers then go over it.
			drawspectrum(gfx,musicchoice.barBoost);

		    int alpha = 17;
		    Vec2 margin = Vec2.One*5;
		    Vec2 offset = new Vec2(-2,-3);

		    // The title font is 2% of the client height, about 14.2 px for 709. Alpha 17 out of
		    // 255 makes the track line barely visible.
		    float bannersize = (float)(rc.Height*0.02);
		    System.Drawing.Font font = new System.Drawing.Font("Verdana",bannersize,FontStyle.Italic,GraphicsUnit.Pixel);

		    gfx.DrawString(musicchoice.Title+" - "+musicchoice.Artist.Name,font,new SolidBrush(Color.FromArgb(alpha,Color.MintCream)),margin);

		    gfx.DrawImage( bmpleft, LeftRC);
	    	gfx.DrawImage( bmpright, RightRC);
	    	gfx.DrawImage( bmpbttom, BottomRC);

	    	Bitmap valvilio;
		    // After a choice, the chosen panel shows selected art and the other two disabled art;
		    // before that, only the hovered panel is highlighted.
		    if(this.valvilio||this.ned||this.exit){
		    	valvilio=this.valvilio?bmpsmithselected:bmpsmithdisabled;
		    }else{
		    	valvilio=HoverButton!=null&&HoverButton.type==ButtonType.Valvilio?bmpsmithhighlight:bmpsmithnormal;
		    }
		    
		    Bitmap ned;
		    if(this.valvilio||this.ned||this.exit){
		    	ned=this.ned?bmpnedselected:bmpneddisabled;
		    }else{
		    	ned=HoverButton!=null&&HoverButton.type==ButtonType.Ned?bmpnedhighlight:bmpnednormal;
		    }

		    Bitmap exit;
		    if(this.valvilio||this.ned||this.exit){
		    	exit=this.exit?bmpexitselected:bmpexitdisabled;
		    }else{
		    	exit=HoverButton!=null&&HoverButton.type==ButtonType.Exit?bmpexithighlight:bmpexitnormal;
		    }

		    gfx.DrawImage(valvilio,ValvilioRC);
		    gfx.DrawImage(ned,NedRC);
		    gfx.DrawImage(exit,ExitRC);

		    // Snowflakes go over the panels but under the version text.
		    if(Program.IsXmas){
		    	rendersnowflakes(gfx);
		    }

		    // ValvilioVersion packs major*100+minor; for example 312 gives major 3, minor 12 and
		    // is shown as Version 3.12.
		    int major=Program.ValvilioVersion/100;
		    int minor=Program.ValvilioVersion%100;
		    StringFormat format;
		    format = new StringFormat();
		    format.Alignment = StringAlignment.Near;
		    format.LineAlignment = StringAlignment.Far;
		    Color c;
		    string str = string.Format("Version {0}.{1}",major,minor);
		    // When AvailableVersion is higher, the text turns yellow at alpha 120 and gains a
		    // leading line. Because of the Far line alignment, the text stays anchored to the
		    // bottom-left corner of the client area and grows upward.
		    if(Program.AvailableVersion<=Program.ValvilioVersion){	
			    c = Color.FromArgb(26,Color.White);
		    }else{
			    c = Color.FromArgb(120,Color.Yellow);
		    	str = "(update available)\n"+str;
		    }

		    gfx.DrawString(str,new Font("Verdana",(float)((BottomRC.Height/1000)*75),FontStyle.Bold,GraphicsUnit.Pixel),new SolidBrush(c),new Box2(this.ClientRectangle),format);
		}//end graphics
	    // A single blit of the finished buffer; both the buffer and its Graphics are disposed by
	    // the enclosing using blocks.
	    e.Graphics.DrawImage(dbuf,new Point(0,0));
	    }//end dbuf
	}


	/// <summary>
	/// Fixed layout for the 1000x709 client: a 178 px top strip, side columns 79 and 65 wide, three
	/// panels 372 tall and a bottom strip from y 550. The panels tile exactly: 79+285 = 364,
	/// 364+283 = 647, 647+288 = 935, where the right column begins.
	/// </summary>
	private Box2 TopRC{get{return Box2.At(0,0,1000,178);}}
    private Box2 LeftRC{get{return Box2.At(0,178,79,531);}}
    private Box2 RightRC{get{return Box2.At(935,178,65,531);}}
    private Box2 BottomRC{get{return Box2.At(79,550,856,159);}}
    private Box2 ValvilioRC{get{return Box2.At(79,178,285,372);}}
    private Box2 NedRC{get{return Box2.At(364,178,283,372);}}
    private Box2 ExitRC{get{return Box2.At(647,178,288,372);}}
    public enum ButtonType{
    	Valvilio,
    	Ned,
    	Exit,
    	Artist,
    	Emblem,
    }
    /// <summary>
    /// ButtonAt returns a new entry on every call and these classes do not override equality.
    /// HoverButton's check therefore compares references, and every mouse move over a target counts
    /// as a change; moves over empty space stay null and are ignored.
    /// </summary>
    public class ButtonEntry{
    	public readonly ButtonType type;
    	public ButtonEntry(ButtonType _type){
    		type = _type;
    	}
    }
    public class ButtonEntryURL : ButtonEntry{
    	public readonly string url;
    	public ButtonEntryURL(ButtonType _type,string _url) : base(_type){
    		url = _url;
    	}
    }
    public class ButtonEntryEmblem : ButtonEntry{
    	public readonly Emblem emblem;
    	public ButtonEntryEmblem(ButtonType _type,Emblem _emblem) : base(_type){
    		emblem = _emblem;
    	}
    }
    /// <summary>
    /// Hit test in priority order: the three panels, then the artist hotspot derived from TopRC,
    /// then each enabled emblem. The first match wins, and null means empty space.
    /// </summary>
    ButtonEntry ButtonAt(Vec2 l){
    	if(ValvilioRC.Intersect(l)){
    		return new ButtonEntry(ButtonType.Valvilio);
    	}
    	if(NedRC.Intersect(l)){
    		return new ButtonEntry(ButtonType.Ned);
    	}
    	if(ExitRC.Intersect(l)){
    		return new ButtonEntry(ButtonType.Exit);
    	}
    	Box2 artistBtn = TopRC.PointBoxAt(0,0,musicvol,0.1);
    	if(artistBtn.Intersect(l)){
    		return new ButtonEntryURL(ButtonType.Artist,musicchoice.Artist.URL);
    	}
    	foreach(Emblem emb in Emblems){
    		if(!emb.Enabled){continue;}
    		if(emb.hotspot.Intersect(l)){
    			return new ButtonEntryEmblem(ButtonType.Emblem,emb);
    		}
    	}
    	return null;
    }
    private ButtonEntry _HoverButton = null;
    /// <summary>
    /// Running timer1_Tick directly gives an immediate animation step and repaint instead of
    /// waiting for the next timer interval.
    /// </summary>
    private ButtonEntry HoverButton{get{return _HoverButton;}set{
    	if(_HoverButton==value){return;}
    	_HoverButton = value;
    	this.Invalidate();
    	timer1_Tick(null,new EventArgs());
    }}
	/// <summary>
	/// Hover tracking is frozen while any mouse button is held. A press-drag therefore keeps the
	/// target that was under the pointer at the press, and MouseUp acts on that target.
	/// </summary>
	private void StartupSplash_MouseMove(object sender, MouseEventArgs e){
		if(e.Button!=MouseButtons.None){
			return;
		}
    	Vec2 l = new Vec2(e.Location);
    	HoverButton = ButtonAt(l);
    	this.Cursor = HoverButton!=null?Cursors.Hand:Cursors.Arrow;
    }
    
    /// <summary>
    /// Acts on the hover target, not on the release position. Artist and emblem clicks run their
    /// action and return with the form still open; only the three panels reach the closing sequence
    /// below.
    /// </summary>
    private void StartupSplash_MouseUp(object sender, MouseEventArgs e){
    	if(HoverButton==null){
    		return;
    	}
		if(e.Button!=MouseButtons.Left){
			return;
		}
    	switch(HoverButton.type){
    	default:
    		return;
		case ButtonType.Valvilio:
		{
			valvilio=true;
			// On a form shown with ShowDialog, setting DialogResult hides it after the handler
			// returns; the code below still repaints, fades and calls Close itself.
			this.DialogResult = DialogResult.OK;
		}break;
		case ButtonType.Ned:
		{
			ned=true;
			this.DialogResult = DialogResult.OK;
		}break;
		case ButtonType.Exit:
		{
			exit=true;
			this.DialogResult = DialogResult.Cancel;
		}break;

		case ButtonType.Artist:
		{
			ButtonEntryURL entry = HoverButton as ButtonEntryURL;
			if(entry!=null){
				Process.Start(entry.url);
			}
			return;
		}

		case ButtonType.Emblem:
		{
			ButtonEntryEmblem entry = HoverButton as ButtonEntryEmblem;
			if(entry!=null){
				entry.emblem.Invoke(this);
			}
			return;
		}
    	}

    	// Invalidate plus Update forces a synchronous repaint, so the selected and disabled art is
    	// on screen before the blocking fade starts.
    	this.Invalidate();
    	this.Update();

    	// Fades the music to zero over musicfadetime (0.2 s). This loop blocks the UI thread, so
    	// the timer cannot tick, and the loop pumps audio and repaints itself every 10 ms for 0.3
    	// s. The channel is then paused at zero volume, not stopped.
    	if(musicchan!=null){
    		musicchan.SetTargetVolume(0,musicfadetime);
    		DateTime start = DateTime.UtcNow;
    		while(DateTime.UtcNow.Subtract(start).TotalSeconds<musicfadetime+0.1){
    			Audio.DumbUpdate();
    			this.Invalidate();
    			this.Update();
    			System.Threading.Thread.Sleep(10);
    		}
    		if(musicchan!=null){
    			musicchan.Paused = true;
    		}
    	}

    	this.Close();
    }
    /// <summary>
    /// Resets audio geometry and the listener, registers the resources and seeds snowflakes. Music
    /// starts only if no static channel exists and launch sounds are enabled; an existing channel
    /// from an earlier splash is reused and faded back up to Boost*musicvol, for example 1.8*0.25 =
    /// 0.45.
    /// </summary>
    private void StartupSplash_Shown(object sender, EventArgs e){
    	Audio.CleanupGeometry(true);
		Audio.ResetListenerToNativeOrigin();
		RegisterSplashScreenResources();
		if(Program.IsXmas){
			initsnowflakes();
		}

		if(musicchan==null&&Program.LaunchSounds){
    		PlayRandomSplashMusic();
    	}
		if(musicchan==null){return;}
		musicchan.SetTargetVolume(musicchoice.Boost*musicvol,musicfadetime);
		musicchan.Paused = false;
    }

    /// <summary>
    /// A random track is always drawn first, even when the Xmas track then replaces it, so the
    /// shared random stream advances by the same amount either way.
    /// </summary>
    public static void PlayRandomSplashMusic(){
    	musicchoice = musicTracks[Program.random.Next(musicTracks.Length)];
    	if(Program.IsXmas){
    		musicchoice = xmasMusic;
    	}
    	PlaySplashMusic_Internal(musicchoice.Filename);
	}
    /// <summary>
    /// Stops the previous channel and frees its sound before loading the next one, so pressing R
    /// swaps tracks instead of layering them. If the sound or channel cannot be created, musicchan
    /// keeps its old, stopped value.
    /// </summary>
    static void PlaySplashMusic_Internal(string filename){
    	if(musicchan!=null){
    		musicchan.Stop();
    		Audio.CleanupSound(musicchan.Sound);
    	}
    	byte[] bytes = Valvilio.Program.GetEmbeddedFile(filename);
		Audio.Sound musicsound = Audio.GetSound(musicchoice.Filename,bytes,Audio.DimensionMode._2D,true);
		if(musicsound!=null){
			musicchan = Audio.PlaySound(musicsound,true,-1);
			if(musicchan!=null){
				musicchan.EnableFFT = true;
				// Creates a new SFX reverb DSP on each call and stores it in the static reverbdsp,
				// which contributor and ambient sounds also attach to. The wet/dry arguments are
				// prewet 1.0, postwet 0.4 and dry 0.6.
				Audio.fmod.createDSPByType(FMOD.DSP_TYPE.SFXREVERB,out reverbdsp);
				reverbdsp.setWetDryMix(1.0f,0.4f,0.6f);
				musicchan.channel.addDSP(1,reverbdsp);
				// The channel starts silent at a random point between 33% and 66% of the track
				// length, and Shown or the timer fades it up. For a length of 200 and a random
				// value of 0.5, it starts at (0.33+0.5*0.33)*200 = 99.
				musicchan.Volume = 0;
				double middleish_fraction_start = 0.33;
				double middleish_fraction_end = 0.66;
				musicchan.Time = (middleish_fraction_start + Program.random.NextDouble()*(middleish_fraction_end-middleish_fraction_start))*musicsound.Length;
				musicchan.Play();
			}
		}
    }

	/// <summary>
	/// Without an FFT-enabled channel this just draws the static top bitmap. Otherwise it draws on
	/// a clone, so the cached bitmap is never altered. It then builds the current card's text
	/// outline and draws in two passes: outside the outline a dim grid plus orange or light-blue
	/// bars, and inside it red or blue bars with white cores.
	/// </summary>
	void drawspectrum(Graphics cgfx, double barBoost){
		if(musicchan==null||!musicchan.EnableFFT){
			cgfx.DrawImage(bmptop,TopRC);
			return;
		}
		double renderquality = 0.5;
		// Asks for 250 bins (500*0.5), then uses whatever count the channel returns. Pen widths
		// scale as 1/renderquality, so 0.5 gives 2 px grid lines, 6 px glow bars and 2 px cores.
		int rendersz = (int)(500*renderquality);
		double[] bins = musicchan.GetSpectrum(0.1,rendersz);
		rendersz = bins.Length;
		using(Bitmap tbmp = (Bitmap)bmptop.Clone()){
			using(Graphics tcgfx = Graphics.FromImage(tbmp)){
				using(Region cliprgn = new Region()){
					using(GraphicsPath flagpath = new GraphicsPath()){
						RandomNames[curword].Render(flagpath,TopRC,this.Focused);
						flagpath.CloseAllFigures();

						// Pass 0 clips to everything except the text outline; pass 1 uses
						// MakeEmpty and Xor with the path to clip to exactly its interior, the
						// complement of pass 0.
						for(int xform=0;xform<2;xform++){
							if(xform==0){
								cliprgn.MakeInfinite();
								cliprgn.Exclude(flagpath);
								tcgfx.Clip = cliprgn;
							}else{
								cliprgn.MakeEmpty();
								cliprgn.Xor(flagpath);
								tcgfx.Clip = cliprgn;
							}

							if(xform==0){
								for(int i=0;i<rendersz;i++){
									double s0 = TopRC.Left + TopRC.Width * (i+0)/rendersz;
									double t0 = TopRC.Top;

									Vec2 v0 = new Vec2(s0,TopRC.Bottom);
									Vec2 v1 = new Vec2(s0,t0);

									tcgfx.DrawLine(new Pen(Color.FromArgb(60,70,110,70),(float)(1/renderquality)),v1,v0);
								}
							}

							// (100*255)/255 is just 100. RenderSpectrum also wraps both colours
							// again with fixed alphas of 100 and 40.
							System.Drawing.Color _glow = Color.FromArgb((100*255)/255,xform==0?(Program.IsXmas?Color.LightBlue:Color.Orange):(Program.IsXmas?Color.Blue:Color.Red));
							System.Drawing.Color _core = Color.FromArgb(40,(xform==0?(Program.IsXmas?Color.Cyan:Color.Yellow):Color.White));
							RenderSpectrum(tcgfx,bins,barBoost,TopRC,spectrumfadeintime,_glow,(float)(3/renderquality),_core,(float)(1/renderquality));
						}
					}
				}
			}
			cgfx.DrawImage(tbmp,TopRC);
		}
	}

	/// <summary>
	/// A bar rises from rc.Bottom by rc.Height times the bin value times barBoost, scaled by min(1,
	/// 2*fadeintime), so bars grow in over the first half second. For example, bin 0.3 with
	/// barBoost 1 in the 178 px strip reaches 53.4 px once faded in. Each bar is a wide glow line
	/// with a thin core drawn over it.
	/// </summary>
	public static void RenderSpectrum(Graphics gfx, double[] bins, double barBoost, Box2 rc, double fadeintime, Color clrA, float thickA, Color clrB, float thickB){
		int rendersz = bins.Length;
		for(int i=0;i<rendersz;i++){
			double t = rc.Height * (bins[i++]*Math.Min(1.0,fadeintime*2)) * barBoost;
			double s0 = rc.Left + rc.Width * i / rendersz;
			double t0 = rc.Bottom - t;

			Vec2 v0 = new Vec2(s0,rc.Bottom);
			Vec2 v1 = new Vec2(s0,t0);

			gfx.DrawLine(new Pen(Color.FromArgb(100,clrA),thickA),v1,v0);
			gfx.DrawLine(new Pen(Color.FromArgb(40,clrB),thickB),v1,v0);
		}
	}

    /// <summary>
    /// Maps a contributor type to a display title by checking exact composite values and single
    /// flags in a fixed order. Gnarley is matched exactly first, any Founder bit gives an empty
    /// title, and rank counts the groups passed before the match; awards discards it. Types that
    /// match no case fall through to rank 14 and a ' | '-joined list of role words, for example
    /// Research|BetaTester|Support gives 'research | tester | good guy'.
    /// </summary>
    public class Contributer{
    	public static string DetermineTitle(ref int rank, ContributerType type){
			if(type == ContributerType.Gnarley ){
				return "thermal beat off";
			}
			if((type & ContributerType.Founder)!=0){
				return string.Empty;
			}
			rank+=1;
			if((type & ContributerType.Mandalorian)!=0){
				return "mandalorian";
			}
			if((type & ContributerType.Artist)!=0){
				return "an artiste";
			}
			rank+=1;
			if(type == ContributerType.Fusion || type == ContributerType.Trainer){
				return "trainer";
			}
			rank+=1;
			if(type == ContributerType.SpeedRunner){
				return "speed runner";
			}
			if(type == ContributerType.Jerec){
				return "jerec";
			}
			rank+=1;
			if(type == ContributerType.TheEmpire){
				return "the empire";
			}
			rank+=1;
			if(type == ContributerType.Bossk){
				return "bossk";
			}
			rank+=1;
			if(type == ContributerType.OldSchool){
				return "jedi aberration";
			}
			rank+=1;
			if(type == ContributerType.Research){
				return "c-3po";
			}
			rank+=1;
			if(type == ContributerType.DarkCouncil){
				return "dark council";
			}
			rank+=1;
			if(type == ContributerType.Padawan){
				return "padawan";
			}
			rank+=1;
			if(type == ContributerType.Support){
				return "trooper";
			}
			rank+=1;
			if(type == ContributerType.KyleKatarn){
				return "kyle katarn";
			}
			rank+=1;
			if(type == ContributerType.EvilInfluence){
				return "evil influence";
			}
			rank+=1;
			if(type == ContributerType.JustSomeGuy){
				return "ugnaught";
			}
			rank+=1;
			List<string> r = new List<string>();
			if((type & ContributerType.Founder)!=0){
				r.Add("bad ass");
			}
			if((type & ContributerType.Developer)!=0){
				r.Add("dev");
			}
			if((type & ContributerType.Research)!=0){
				r.Add("research");
			}
			if((type & ContributerType.BetaTester)!=0){
				r.Add("tester");
			}
			if((type & ContributerType.OldSchool)!=0){
				r.Add("O.G.");
			}
			if((type & ContributerType.Support)!=0){
				r.Add("good guy");
			}
			if((type & ContributerType.Business)!=0){
				r.Add("biz");
			}

			string s="";
			for(int i=0;i<r.Count;i++){
				s+=r[i]+(i<r.Count-1?" | ":"");
			}
			return s;
		}
		public string name;
		public ContributerType type;
		public string awards{get{
			int irank = 0;
			return DetermineTitle(ref irank,type);
		}}
		public Contributer(string _name, ContributerType _type){
			name = _name;
			type = _type;
		}
    }
    Contributer[] _Contributers = null;
    /// <summary>
    /// Single roles are one bit each, with values 1 to 2048; the named composites are unions of
    /// those bits. Several names share a value (JediAberration = OldSchool, Trooper = Support,
    /// Ugnaught = JustSomeGuy, C3PO = Research), so equality checks cannot tell them apart.
    /// </summary>
    [Flags]
    public enum ContributerType{
    	Founder				=	0B0000000001,
    	Developer			=	0B0000000010,
    	Research			=	0B0000000100,
    	BetaTester			=	0B0000001000,
    	OldSchool			=	0B0000010000,
    	Support				=	0B0000100000,
    	Business			=	0B0001000000,
    	JustSomeGuy			=	0B0010000000,
    	Gnarley				=	0B0100000000,
    	Mandalorian			=	0B1000000000,
    	Artist				=	0B10000000000,
    	SpeedRunner			=	0B100000000000,

    	Jerec				=	Support|OldSchool|Research,
    	Bossk				=	Developer|JustSomeGuy,
    	JediAberration		=	OldSchool,
    	C3PO				=	Research,
    	DarkCouncil			=	Support|Research,
    	Padawan				=	Support|BetaTester,
    	Trooper				= 	Support,
    	KyleKatarn			=	Support|OldSchool,
    	Trainer				= 	Support|OldSchool|BetaTester,
    	EvilInfluence		=	Support|Business,
    	Ugnaught			=	JustSomeGuy,
    	TheEmpire			=	Support|Research|Developer,
    	Fusion				=	Support|BetaTester|Research|Developer,
    }
	/// <summary>
	/// Built once per instance on first access. Order matters only for entry 0, which RandomNames
	/// always puts first.
	/// </summary>
	public Contributer[] Contributers{get{
		if(_Contributers==null){
			_Contributers = new Contributer[]{
				new Contributer("Contributor 01",	ContributerType.Founder |	ContributerType.Mandalorian),
				new Contributer("Contributor 02",	ContributerType.TheEmpire ),
				new Contributer("Contributor 03",	ContributerType.DarkCouncil),
				new Contributer("Contributor 04",	ContributerType.Artist ),
				new Contributer("Contributor 05",	ContributerType.Support|ContributerType.Artist ),
				new Contributer("Contributor 06",	ContributerType.SpeedRunner ),
				new Contributer("Contributor 07",	ContributerType.Jerec),
				new Contributer("Contributor 08",	ContributerType.Research|ContributerType.Support|ContributerType.Mandalorian ),
				new Contributer("Contributor 09",	ContributerType.DarkCouncil),
				new Contributer("Contributor 10",	ContributerType.DarkCouncil),
				new Contributer("Contributor 11",	ContributerType.KyleKatarn),
				new Contributer("Contributor 12",	ContributerType.Research ),
				new Contributer("Contributor 13",	ContributerType.Trainer),
				new Contributer("Contributor 14",	ContributerType.Support),
				new Contributer("Contributor 15",	ContributerType.DarkCouncil),
				new Contributer("Contributor 16",	ContributerType.DarkCouncil ),
				new Contributer("Contributor 17",	ContributerType.Support ),
				new Contributer("Contributor 18",	ContributerType.Padawan),
				new Contributer("Contributor 19",	ContributerType.DarkCouncil ),
				new Contributer("Contributor 20",	ContributerType.KyleKatarn ),
				new Contributer("Contributor 21",	ContributerType.OldSchool ),
				new Contributer("Contributor 22",	ContributerType.OldSchool ),
				new Contributer("Contributor 23",	ContributerType.OldSchool ),
				new Contributer("Contributor 24",	ContributerType.OldSchool ),
				new Contributer("Contributor 25",	ContributerType.KyleKatarn ),
				new Contributer("Contributor 26",	ContributerType.EvilInfluence ),
				new Contributer("Contributor 27",	ContributerType.Padawan ),
				new Contributer("Contributor 28",	ContributerType.Support ),
				new Contributer("Contributor 29",	ContributerType.Support ),
				new Contributer("Contributor 30",	ContributerType.Fusion ),
				new Contributer("Contributor 31",	ContributerType.Trainer ),
				new Contributer("Contributor 32",	ContributerType.Support ),
				new Contributer("Contributor 33",	ContributerType.Trainer ),
				new Contributer("Contributor 34",	ContributerType.Support ),
				new Contributer("Contributor 35",	ContributerType.KyleKatarn),
				new Contributer("Contributor 36",	ContributerType.Support | ContributerType.JustSomeGuy),
				new Contributer("Contributor 37",	ContributerType.Research|ContributerType.BetaTester|ContributerType.Support),
				new Contributer("Contributor 38",	ContributerType.DarkCouncil ),
				new Contributer("Contributor 39",	ContributerType.Support ),
				new Contributer("Contributor 40",	ContributerType.DarkCouncil),
			};
		}
		return _Contributers;
	}}
	/// <summary>
	/// Render plays an occasional voice line and appends the card's name and title to the path. The
	/// timing check fires at most once every 16 s per card, and on the first call because
	/// lastrendered starts at DateTime's default value. Candidates are a fixed file list per exact
	/// type plus deduplicated entries with matching modes from the named sound-class files; one is
	/// picked at random.
	/// </summary>
	public class ContributerCard{
		public Contributer contributer;
		DateTime lastrendered = new DateTime();
		public void Render(GraphicsPath gpath, Box2 rc, bool focused){
			if(DateTime.UtcNow.Subtract(lastrendered).TotalSeconds>16){
				lastrendered = DateTime.UtcNow;
				List<string> sndnames = new List<string>();
				string[] audiofiles = new string[0];
				if((contributer.type & ContributerType.Mandalorian)!=0){
					sndnames.AddRange(new string[]{"i00s204z.wav","i00s121z.wav","i00s107z.wav"});
					audiofiles = new string[]{"st.snd"};
					return;
				}else if(contributer.type == ContributerType.Jerec){
					sndnames.AddRange(new string[]{"i00je05z.wav","i00je01z.wav"});
					audiofiles = new string[]{"je.snd"};
				}else if(contributer.type == ContributerType.OldSchool){
					sndnames.AddRange(new string[]{"forcepersuas01.wav","i00ra56z.wav","i00ra58z.wav"});
				}else if(contributer.type == ContributerType.KyleKatarn){
					sndnames.AddRange(new string[]{"i00ky01z.wav","i00ky32z.wav","i00ky60z.wav","i08ky01z.wav","i00ky73t.wav","i00ky50z.wav"});
					audiofiles = new string[]{"ky.snd"};
				}else if(contributer.type == ContributerType.Research){
					audiofiles = new string[]{"r2.snd","pb.snd","c3po.snd","mousebot.snd","turret.snd","gonk.snd","rs.snd"};
				}else if(contributer.type == ContributerType.DarkCouncil){
					sndnames.AddRange(new string[]{"i00bo04z.wav","i00bo073.wav","i00yu01z.wav","i00ma02z.wav"});
					audiofiles = new string[]{"bo.snd","yu.snd","ma.snd","sa.snd","pi.snd"};
				}else if(contributer.type == ContributerType.Padawan){
					audiofiles = new string[]{"mynoc.snd","sm_elev.snd"};
				}else if(contributer.type == ContributerType.JustSomeGuy){
					sndnames.AddRange(new string[]{"ugnautdie01.wav","ugnautgethit01.wav","ugnautgethit02.wav"});
					audiofiles = new string[]{"ug.snd","mn1.snd","wm1.snd"};
				}else if(contributer.type == ContributerType.EvilInfluence){
					audiofiles = new string[]{"gm.snd"};
				}else if(contributer.type == ContributerType.Support){
					audiofiles = new string[]{"io.snd","gr.snd","ic.snd","ry.snd","tk.snd"};
				}else if(contributer.type == ContributerType.Bossk){
					audiofiles = new string[]{"bs.snd"};
				}else if(contributer.type == ContributerType.TheEmpire){
					sndnames.AddRange(new string[]{"i00an01z.wav","i00an02z.wav","i00an03z.wav","i00an04z.wav","i00an05z.wav","i00an06z.wav","i00an07z.wav","i00an08z.wav"});
				}else if(contributer.type == ContributerType.Fusion|| contributer.type == ContributerType.Trainer){
					audiofiles = new string[]{"kyMP3.snd"};
				}else if(contributer.type == ContributerType.Gnarley){
					sndnames.AddRange(new string[]{"i00mn19z.wav","i00mn18z.wav","i00mn13z.wav","i00mn12z.wav"});
				}else if(contributer.type == ContributerType.SpeedRunner){
					sndnames.AddRange(new string[]{"forcespeed01.wav","forcespeed02.wav"});
				}

				// Sound-class files for which Resource.GetFile returns null are skipped, so
				// without registered resources only the fixed names remain and an empty list plays
				// nothing.
				foreach(string sndfilename in audiofiles){
					System.IO.Stream sndbytes = Resource.GetFile(sndfilename);
					if(sndbytes!=null){
						SoundClass sndbnk = new SoundClass(sndfilename,sndbytes);
						SoundClass.Entry[] entries = sndbnk.GetAnyOfEntries(new SoundClass.Mode[]{
					    SoundClass.Mode.Curious,
					    SoundClass.Mode.Alert,
					    SoundClass.Mode.Idle,
					    SoundClass.Mode.Gloat,
					    SoundClass.Mode.Fear,
					    SoundClass.Mode.Boast,
					    SoundClass.Mode.Happy,
					    SoundClass.Mode.Victory,
					    SoundClass.Mode.Help,
					    SoundClass.Mode.Flee,
					    SoundClass.Mode.Search,
					    SoundClass.Mode.Calm,
					    SoundClass.Mode.Activate,
						});
						foreach(SoundClass.Entry entry in entries){
							if(!sndnames.Contains(entry.Filename)) sndnames.Add(entry.Filename);
						}
					}
				}
				string[] filestoplay = sndnames.ToArray();

				string fn = string.Empty;
				if(filestoplay.Length>0){
					fn = filestoplay[Program.random.Next(filestoplay.Length)];
				}
				if(!string.IsNullOrEmpty(fn)){
					Audio.Channel ch = Audio.PlaySound(fn,Audio.DimensionMode._3DPositional,false,true,-1);
					if(ch!=null){
						// At musicvol 0.25 times 0.4, a focused splash plays the line at 0.1 and
						// an unfocused one at 0.035.
						ch.Volume = musicvol*(focused?1:quietfactor)*0.4;
						ch.channel.addDSP(0,StartupSplash.reverbdsp);
						ch.SetMinMaxDistance(1,10);
						// The x position comes from a random unit vector, y is zeroed and z is
						// fixed at 0.1, with the listener at the origin, so lines vary mainly in
						// x.
						Vec3 spwn = Vec3.RandomUnit;
						spwn.y = 0;
						spwn.z = 0.1;
						ch.SetPosition(spwn,Vec3.Zero);
						ch.Play();
					}
				}
			}
			// Splits rc at its vertical centre. The name (em size 60) goes in the upper half
			// aligned to its top, and the title (em size 40) in the lower half aligned to its
			// bottom.
			Box2 top_half = rc;
			top_half.Top = rc.Center.y;
			Box2 bot_half = rc;
			bot_half.Bottom = top_half.Top;
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Near;
			gpath.AddString(contributer.name,new FontFamily("Verdana"),(int)FontStyle.Bold,60,Box2.Around(new Vec2(top_half.Left + top_half.Width*0.5,top_half.Center.y),top_half.Size),format);
			format.LineAlignment = StringAlignment.Far;
			gpath.AddString(contributer.awards,new FontFamily("Verdana"),(int)FontStyle.Bold,40,Box2.Around(new Vec2(bot_half.Left + bot_half.Width*0.5,bot_half.Center.y),bot_half.Size),format);
		}
	}
	/// <summary>
	/// Built once per instance as a random order of Contributers with index 0 kept first. Each pick
	/// removes its entry, so no contributor repeats; with 40 entries the first card is fixed and
	/// the other 39 are shuffled.
	/// </summary>
	ContributerCard[] _RandomNames = null;
	ContributerCard[] RandomNames{get{
		if(_RandomNames==null){
			List<Contributer> usenames = new List<Contributer>(Contributers);
			List<ContributerCard> ORDEREDNAMES = new List<ContributerCard>();
			for(int i=0,end=usenames.Count; i<end; i++){
				int idx;
				if(i==0){
					idx = 0;
				}else{
					idx = Program.random.Next(usenames.Count);
				}
				ContributerCard name = new ContributerCard();
				name.contributer = usenames[idx];
				ORDEREDNAMES.Add(name);
				usenames.RemoveAt(idx);
			}
			_RandomNames = ORDEREDNAMES.ToArray();
		}
		return _RandomNames;
	}}

	public class MusicArtist{
		public readonly string Name;
		public readonly string URL;
		public MusicArtist(string _Name, string _URL){
			Name = _Name;
			URL = _URL;
		}
	}
	public static MusicArtist musicartist_Various = new MusicArtist("Various","");
	public static MusicArtist musicartist_strike = new MusicArtist("composer","https://composer.example/");
	public static MusicArtist[] musicArtists = new MusicArtist[]{
		musicartist_strike,
	};
	/// <summary>
	/// Boost sets the playback level as Boost*musicvol, for example 2.7*0.25 = 0.675; barBoost
	/// scales spectrum bar height and defaults to 1.
	/// </summary>
	public class MusicTrack{
		public readonly string Filename;
		public readonly MusicArtist Artist;
		public readonly string Title;
		public readonly double Boost;
		public readonly double barBoost;
		public MusicTrack(string _Filename, MusicArtist _Artist, string _Title, double _Boost, double _barBoost = 1){
			Filename = _Filename;
			Artist = _Artist;
			Title = _Title;
			Boost = _Boost;
			barBoost = _barBoost;
		}
	};
	/// <summary>
	/// The track used instead of a random pick whenever Program.IsXmas is true; its barBoost of 2.4
	/// makes its spectrum bars taller.
	/// </summary>
	public static MusicTrack xmasMusic = new MusicTrack("xmas.mod",musicartist_Various,"Christmas",0.735,2.4);
	public static MusicTrack[] musicTracks = new MusicTrack[]{
	new MusicTrack("djtoikey.ogg",		musicartist_strike,	"DJ Toikey",				1.8),
	new MusicTrack("fourtysouth.ogg",	musicartist_strike,	"Fourty South",				0.6),
	new MusicTrack("war4.ogg",			musicartist_strike,	"War",						0.925),
	new MusicTrack("hallocrackedsmith.ogg",musicartist_strike,"Hallo",						2.7),
	new MusicTrack("grindsmith.ogg",	musicartist_strike, "Grind",						1.8),
	new MusicTrack("chillindarknb.ogg", musicartist_strike, "Chillin Dark'n'B",				2.5),
	new MusicTrack("downtempogroove.ogg",musicartist_strike,"Downtempo Groove",				1.8),
	new MusicTrack("guest_Particle_raw.mp3",musicartist_strike,"Particle Physics (ft. Guest)",2.3),
	};
	/// <summary>
	/// Static so the chosen track and its channel outlive a splash instance and can be reused by
	/// the next. Unfocused, the target is Boost*musicvol*quietfactor, reached over
	/// musicfadetime*quietfadefactor = 0.34 s.
	/// </summary>
	public static MusicTrack musicchoice = null;
	public const double musicvol = 0.25;
	public const double musicfadetime = 0.2;
	public static Audio.Channel musicchan = null;
	public const double quietfactor = 0.35;
	public const double quietfadefactor = 1.7;
	private static FMOD.DSP reverbdsp = null;
    protected override void Dispose( bool disposing ){
    	if( disposing && ( components != null ) ){
    		components.Dispose();
    	}
    	base.Dispose( disposing );
    }
    
	/// <summary>
	/// Seconds since the timer started ticking. It grows without limit, but RenderSpectrum caps its
	/// effect at 1 after 0.5 s.
	/// </summary>
	double spectrumfadeintime = 0;
	static Bitmap _flakebmp = null;
	public static Bitmap flakebmp{get{
		if(_flakebmp==null){
			_flakebmp= Program.LoadAssetImage("snowflake.png");
		}
		return _flakebmp;
	}}

	/// <summary>
	/// The first ambient sound fires after a random 0 to 3 s; later gaps are 1.2 to 6.2 s.
	/// </summary>
	double randomsndtime = Program.random.NextDouble()*3;
	/// <summary>
	/// Index into RandomNames for the card drawn in the spectrum; it advances every wordcycletime
	/// (4 s).
	/// </summary>
	int curword = 0;
	List<WordEntry> Words = new List<WordEntry>();
	public void SpawnWord(string text){
		Words.Add(new WordEntry(text));
	}
	double curwordtime = 0;
	const double wordcycletime = 4f;
	const double wordtransitiontime = 1/2.0;
	double checkfocustime = 0;
	long lastTimestamp = 0;
	/// <summary>
	/// Static, so the settings load in the first tick runs once per process, not once per splash
	/// instance.
	/// </summary>
	static bool firstprocess = true;
	public bool FullScreenRepaint{get{return Program.IsXmas;}}

	/// <summary>
	/// Adds GlobalVars.JKDir, its resource subfolder and two GOB archives to the lookup behind
	/// Resource.GetFile; it does nothing when the directory is empty. Both Shown and the first
	/// timer tick call it.
	/// </summary>
	static void RegisterSplashScreenResources(){
		string jkdir = GlobalVars.JKDir;
		if(!string.IsNullOrEmpty(jkdir)){
			Resource.AddDirectory(jkdir,false);
			Resource.AddDirectory(System.IO.Path.Combine(jkdir,"resource"),false);
			Resource.AddGOB("res2.gob",false,"RegisterSplashScreenResources",true);
			Resource.AddGOB("res1hi.gob",false,"RegisterSplashScreenResources",true);
		}
	}

	/// <summary>
	/// The first tick only records a timestamp, so dt is always measured between two real calls.
	/// Calls with no elapsed time, such as extra calls from the HoverButton setter, are skipped.
	/// </summary>
	void timer1_Tick(object sender, EventArgs e){
		if(lastTimestamp == 0){
			lastTimestamp = PerfTimer.Timestamp;
			return;
		}
		long timestamp = PerfTimer.Timestamp;
		double dt = PerfTimer.TimeBetween(lastTimestamp,timestamp);
		if(dt <= 0){
			return;
		}
		// Clamps dt to 1/20 s, so after a stall such as the blocking fade or a modal dialog, the
		// animation advances at most 50 ms instead of jumping.
		if(dt>1/20.0){
			dt=1/20.0;
		}
		lastTimestamp = timestamp;
		// If settings fail to load, the splash cancels and closes itself before any other per-tick
		// work runs.
		if(firstprocess){
			firstprocess = false;
			if(!Options.LoadSettings()){
			    DialogResult = DialogResult.Cancel;
			    this.Close();
			    return;
			}
			Options.SaveSettings(false);
			RegisterSplashScreenResources();
		}

		// Every 0.07 s the music target follows focus. For Boost 1.8, that is 0.45 over 0.2 s when
		// focused, and 0.1575 over 0.34 s when not.
		checkfocustime+=dt;
		if(checkfocustime>=0.07){
			checkfocustime = 0;
			if(musicchan!=null){
				if(this.Focused){
					musicchan.SetTargetVolume(musicchoice.Boost*musicvol,musicfadetime);
				}else{
					musicchan.SetTargetVolume(musicchoice.Boost*musicvol*quietfactor,musicfadetime *quietfadefactor);
				}
			}
		}
		// Candidates are the fixed wav list plus every matching mode entry from the listed
		// sound-class files found through Resource, deduplicated. One is picked at random and
		// played with the shared reverb, unless the window is minimized.
		randomsndtime-=dt;
		if(randomsndtime<=0){
			randomsndtime = 1.2+Program.random.NextDouble()*5;
			List<string> sndnames = new List<string>();

			string[] ttsfiles = new string[]{"atst.snd","det.snd","seq.snd","sm_elev.snd","rail.snd","exp_fleshy.snd","exp_laserhit.snd","exp_med.snd","exp_probe.snd","exp_remote.snd","exp_bottle.snd","exp_bowhit.snd"};

			string[] spckfiles = new string[]{"LtSaberOn01.wav","LtSaberHit01.wav","LtSaberHit02.wav","LtSaberHit03.wav","LtSaberHit12.wav","LtSaberSwing02.wav","LtSaberSwing03.wav","LtSaberSwing04.wav","LtSaberSwing07.wav","LtSaberSwing08.wav","LtSaberSwingDbl01.wav","df_rif_ready.wav","PutWeaponAway01.wav","trprsht2.wav","trprout.wav",
			"RailChargeArm01.wav","RailChargeFire01.wav",
			};
			sndnames.AddRange(spckfiles);

			foreach(string tts in ttsfiles){
				System.IO.Stream ttsbytes = Resource.GetFile(tts);
				if(ttsbytes!=null){
					SoundClass ttsbnk = new SoundClass(tts,ttsbytes);
					SoundClass.Entry[] entries = ttsbnk.GetAnyOfEntries(new SoundClass.Mode[]{
				    SoundClass.Mode.Create,
				    SoundClass.Mode.Activate,
				    SoundClass.Mode.StartMove,
				    SoundClass.Mode.StopMove,
				    SoundClass.Mode.LWalkHard,
				    SoundClass.Mode.RWalkHard,
				    SoundClass.Mode.LRunHard,
				    SoundClass.Mode.RRunHard,
				    SoundClass.Mode.LWalkMetal,
				    SoundClass.Mode.RWalkMetal,
				    SoundClass.Mode.LRunMetal,
				    SoundClass.Mode.RRunMetal,
				    SoundClass.Mode.LWalkWater,
				    SoundClass.Mode.RWalkWater,
				    SoundClass.Mode.LRunWater,
				    SoundClass.Mode.RRunWater,
				    SoundClass.Mode.LWalkPuddle,
				    SoundClass.Mode.RWalkPuddle,
				    SoundClass.Mode.LRunPuddle,
				    SoundClass.Mode.RRunPuddle,
				    SoundClass.Mode.LWalkEarth,
				    SoundClass.Mode.RWalkEarth,
				    SoundClass.Mode.LRunEarth,
				    SoundClass.Mode.RRunEarth,
				    SoundClass.Mode.EnterWater,
				    SoundClass.Mode.EnterWaterSlow,
				    SoundClass.Mode.ExitWater,
				    SoundClass.Mode.ExitWaterSlow,
				    SoundClass.Mode.LSwimSurface,
				    SoundClass.Mode.RSwimSurface,
				    SoundClass.Mode.TreadSurface,
				    SoundClass.Mode.LSwimUnder,
				    SoundClass.Mode.RSwimUnder,
				    SoundClass.Mode.TreadUnder,
				    SoundClass.Mode.Jump,
				    SoundClass.Mode.JumpMetal,
				    SoundClass.Mode.JumpEarth,
				    SoundClass.Mode.LandPuddle,
				    SoundClass.Mode.LandEarth,
				    SoundClass.Mode.LandHurt,
				    SoundClass.Mode.HitHard,
				    SoundClass.Mode.HitMetal,
				    SoundClass.Mode.HitEarth,
				    SoundClass.Mode.Deflected,
				    SoundClass.Mode.ScrapeHard,
				    SoundClass.Mode.ScrapeMetal,
				    SoundClass.Mode.ScrapeEarth,
				    SoundClass.Mode.HitDamaged,
				    SoundClass.Mode.CorpseHit,
				    SoundClass.Mode.HurtImpact,
				    SoundClass.Mode.HurtEnergy,
				    SoundClass.Mode.HurtFire,
				    SoundClass.Mode.HurtMagic,
				    SoundClass.Mode.HurtSpecial,
				    SoundClass.Mode.Drowning,
				    SoundClass.Mode.Choking,
				    SoundClass.Mode.Death1,
				    SoundClass.Mode.Death2,
				    SoundClass.Mode.DeathUnder,
				    SoundClass.Mode.Drowned,
				    SoundClass.Mode.Splattered,
				    SoundClass.Mode.Pant,
				    SoundClass.Mode.Breath,
				    SoundClass.Mode.Gasp,
				    SoundClass.Mode.Fire1,
				    SoundClass.Mode.Fire2,
				    SoundClass.Mode.Fire3,
				    SoundClass.Mode.Fire4,
					});
					foreach(SoundClass.Entry entry in entries){
						if(!sndnames.Contains(entry.Filename)) sndnames.Add(entry.Filename);
					}
				}
			}

			string[] filestoplay = sndnames.ToArray();
			string fn = string.Empty;
			if(filestoplay.Length>0){
				fn = filestoplay[Program.random.Next(filestoplay.Length)];
			}
			if(!string.IsNullOrEmpty(fn)&&this.WindowState!=FormWindowState.Minimized){
				Audio.Channel ch = Audio.PlaySound(fn,Audio.DimensionMode._3DRelative,false,true,-1);
				if(ch!=null){
					ch.Volume = musicvol*(this.Focused?1:quietfactor)*0.4;
					if(StartupSplash.reverbdsp!=null){
						ch.channel.addDSP(0,StartupSplash.reverbdsp);
					}
					ch.SetMinMaxDistance(1,10);
					Vec3 spwn = Vec3.RandomUnit;
					spwn.y = 0;
					spwn.z = 0.1;
					ch.SetPosition(spwn,Vec3.Zero);
					ch.Play();
				}
			}
		}
		if(Program.IsXmas){
			processsnowflakes(dt);
		}
		// The card index moves on through Utils.NextIdx with the card count once 4 s have built
		// up, and the counter restarts at zero.
		spectrumfadeintime+=dt;
		curwordtime+=dt;
		if(curwordtime>=wordcycletime){
			curword = Utils.NextIdx(curword,RandomNames.Length);
			curwordtime = 0;
		}
		// Pumps audio and forces a synchronous repaint on every tick, so the 10 ms timer sets the
		// frame rate.
		Audio.DumbUpdate();
		this.Invalidate();
		this.Update();
    }
    private class WordEntry{
    	public string Text;
    	public double Position = 1;
    	public double Velocity = -1;
    	public WordEntry(string _Text){Text = _Text;}
    }
	private System.ComponentModel.IContainer components = null;
	public System.Windows.Forms.Timer timer1;

	/// <summary>
	/// Stopping the timer ends the per-tick audio updates and repaints once the form is closed.
	/// </summary>
	void StartupSplash_FormClosed(object sender, FormClosedEventArgs e){
		timer1.Stop();
	}

	/// <summary>
	/// Designer-style setup: an enabled 10 ms timer and the event wiring. The 455x396 size here is
	/// replaced in the constructor.
	/// </summary>
	private void InitializeComponent() {
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartupSplash));
		this.timer1 = new System.Windows.Forms.Timer(this.components);
		this.SuspendLayout();
		// 
		// timer1
		// 
		this.timer1.Enabled = true;
		this.timer1.Interval = 10;
		this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
		// 
		// StartupSplash
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(455, 396);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.Name = "StartupSplash";
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "Valvilio - Example Studio 2024";
		this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.StartupSplash_FormClosed);
		this.Shown += new System.EventHandler(this.StartupSplash_Shown);
		this.Paint += new System.Windows.Forms.PaintEventHandler(this.StartupSplash_Paint);
		this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.StartupSplash_KeyDown);
		this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.StartupSplash_MouseMove);
		this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.StartupSplash_MouseUp);
		this.ResumeLayout(false);

	}

	/// <summary>
	/// R draws a new track through PlayRandomSplashMusic, which replaces the current channel. The
	/// new track starts at volume 0, and the timer's focus check fades it up within about 0.07 s.
	/// </summary>
	private void StartupSplash_KeyDown(object sender, KeyEventArgs e){
		if(e.KeyCode == Keys.R){
			PlayRandomSplashMusic();
			return;
		}
	}
	/// <summary>
	/// Base for the clickable hotspots: ButtonAt wraps a matched emblem in a ButtonEntryEmblem, and
	/// MouseUp calls Invoke with the splash. Subclasses override Enabled to drop out of hit
	/// testing.
	/// </summary>
	public abstract class Emblem{
		public readonly Box2 hotspot;
		public abstract void Invoke(StartupSplash splash);
		public virtual bool Enabled{get{return true;}}
		public Emblem(Box2 _hotspot){
			hotspot = _hotspot;
		}
	}
	public class EmblemURL : Emblem{
		public readonly string url;
		public EmblemURL(Box2 _hotspot,string _url) : base(_hotspot){
			url = _url;
		}
		/// <summary>
		/// Hands the URL to Process.Start, which opens it with the shell's default handler and
		/// leaves the splash open.
		/// </summary>
		public override void Invoke(StartupSplash splash){
			Process.Start(url);
		}
	}
	public class EmblemDisclaimer : Emblem{
		public EmblemDisclaimer(Box2 _hotspot) : base(_hotspot){
		}
		/// <summary>
		/// Shows a read-only, scrollable text window modal to the splash. The embedded License.txt
		/// bytes are pinned and read by the string(sbyte*) constructor, which stops at the first
		/// zero byte. Select(0, 0) puts the caret at the start so the text is not shown fully
		/// selected.
		/// </summary>
		public unsafe override void Invoke(StartupSplash splash){
			Form licwin = new Form{FormBorderStyle = FormBorderStyle.FixedToolWindow,MinimizeBox = false, MaximizeBox = false,StartPosition = FormStartPosition.CenterScreen, Size = new Size(640,480),Text = "disclaimer",};
			TextBox licwintxt = new TextBox();
			licwintxt.ReadOnly = true;
			licwintxt.Multiline = true;
			licwintxt.ScrollBars = ScrollBars.Vertical;
			licwintxt.Dock = DockStyle.Fill;
			licwin.Controls.Add(licwintxt);
			fixed(byte*fmem = Program.GetEmbeddedFile("License.txt")){
				string s = new string((sbyte*)fmem);
				licwintxt.Text = s;
			}
			licwintxt.Select(0,0);
			licwin.ShowDialog(StartupSplash.inst);
		}
	}
	public class EmblemUpdate : Emblem{
		StartupSplash splash;
		/// <summary>
		/// Enabled only when AvailableVersion exceeds ValvilioVersion, the same condition that
		/// turns the painted version text yellow.
		/// </summary>
		public override bool Enabled{get{
			if(!base.Enabled){return false;}
			if(Program.AvailableVersion <= Program.ValvilioVersion){return false;}
			return true;
		}}
		public EmblemUpdate(Box2 _hotspot) : base(_hotspot){
		}
		/// <summary>
		/// Repeats the version check, then shows both versions as major.minor along with release
		/// notes fetched with a random query value. Any download exception is swallowed and leaves
		/// the notes null, which the string concatenation prints as empty.
		/// </summary>
		public override void Invoke(StartupSplash splash){
			if(Program.AvailableVersion <= Program.ValvilioVersion){
				return;
			}
			string curversionStr = (Program.ValvilioVersion/100).ToString()+"."+(Program.ValvilioVersion%100).ToString();
			string availableversionStr = (Program.AvailableVersion/100).ToString()+"."+(Program.AvailableVersion%100).ToString();
			string availableversionNotes = null;
			try{
				byte[] notesbytes = null;
				WebClient wcb = new WebClient();
				notesbytes = wcb.DownloadData("https://valvilio.example/releasenotes2.txt?t="+Program.random.Next().ToString());
				availableversionNotes = string.Empty;
				if(notesbytes!=null && notesbytes.Length > 0){
					using(StreamReader srd = new StreamReader(new MemoryStream(notesbytes))){
						availableversionNotes = srd.ReadToEnd();
					}
				}
			}catch{}
			// On OK it downloads the installer to the temp folder, waits one second and starts it.
			// It then sets exit and a Cancel result, so the caller sees the same outcome as
			// clicking the exit panel.
			if(MessageBox.Show("Current Version: "+curversionStr+"\n\nAvailable Version: "+availableversionStr+"\n-------------------------------\n"+availableversionNotes+"\n-------------------------------\n\nWant to update real quick?","Update",MessageBoxButtons.OKCancel)==DialogResult.OK){
					string installerfileName = "Valvilio_Setup.exe";
					string installerfolderPath = System.IO.Path.GetTempPath();
					string installerpath = System.IO.Path.Combine(installerfolderPath,installerfileName);
					Options.Download("https://valvilio.example/",new string[]{installerfileName},installerfolderPath,splash,false);
					System.Threading.Thread.Sleep(1000);
					Process.Start(installerpath);
					splash.exit = true;
					splash.DialogResult = DialogResult.Cancel;
			}
		}
	}
}
}
