/*
 * Draws one of the ten looping card illustrations the switch handles, chosen by Scene, as a
 * procedurally generated UI mesh. Each frame Update advances a wrapping clock and marks the
 * vertices dirty, so the mesh is rebuilt through OnPopulateMesh. That method records the rect's
 * half-size and aspect ratio and passes the clock to the scene method. Scenes work in a normalized
 * space where -1..1 spans the rect on both axes, and build every shape from a few primitives that
 * all end in P, which maps normalized points to pixels. Character and MacroBullet set the shared
 * stage fields so that P moves, rotates and scales whatever they draw, then reset them to
 * identity.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TelvaTro {
    /// <summary>
    /// Scene is read on every rebuild, so changing it at runtime takes effect on the next frame,
    /// and the clock rewraps to the new Duration.
    /// </summary>
    public sealed class WarpCardArt : MaskableGraphic {
        public CardArtScene Scene;
        /// <summary>
        /// Loop length for every scene except VoidKing and VoidLeaper, which run 12 s (see
        /// Duration).
        /// </summary>
        public const float LoopSeconds = 9.6f;
        /// <summary>
        /// Seconds into the current loop, kept in [0, Duration) by Update.
        /// </summary>
        private float clock;
        /// <summary>
        /// Disabling raycastTarget keeps this purely decorative graphic out of UI pointer raycasts.
        /// </summary>
        protected override void Awake() { base.Awake(); raycastTarget=false; }
        private void Update() {
            // Unscaled time keeps the art animating when timeScale is zero, and the 0.1 s cap
            // stops a long hitch from skipping a chunk of the animation. Example: clock 9.55 + 0.1
            // = 9.65, which wraps to 0.05 for a 9.6 s loop.
            clock=(clock+Mathf.Min(Time.unscaledDeltaTime,.1f))%Duration;
            // Re-stretches the graphic to fill its parent every frame, but only when the parent is
            // a RectTransform.
            if(transform.parent is RectTransform){rectTransform.anchorMin=Vector2.zero;rectTransform.anchorMax=Vector2.one;rectTransform.offsetMin=Vector2.zero;rectTransform.offsetMax=Vector2.zero;}
            // Forces OnPopulateMesh to run again so the new clock value is drawn.
            SetVerticesDirty();
        }
        /// <summary>
        /// sx and sy are half the rect size in pixels, and aspect converts a y-unit length into x
        /// units so that circles stay round. Example: a 200×300 rect gives sx=100, sy=150 and
        /// aspect=1.5. The early return leaves an empty mesh for a zero-sized rect, before aspect
        /// would divide by zero. The stage is reset so that no transform from an earlier build
        /// leaks in.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper mesh) { mesh.Clear(); sx=rectTransform.rect.width*.5f; sy=rectTransform.rect.height*.5f; if(sx<=0||sy<=0)return; aspect=sy/sx; stageZoom=1f; stageX=stageY=stageAngle=0f; DrawDirectedScene(mesh,clock); }

        /// <summary>
        /// A Scene value outside these cases leaves the mesh empty.
        /// </summary>
        private void DrawDirectedScene(VertexHelper m,float t) {
            switch(Scene) {
                case CardArtScene.Horizontal:FoldedHorizon(m,t);break;
                case CardArtScene.Vertical:VerticalMonument(m,t);break;
                case CardArtScene.VoidResistance:QuietStone(m,t);break;
                case CardArtScene.VoidJumper:SolarLeap(m,t);break;
                case CardArtScene.VoidDasher:BlueSlash(m,t);break;
                case CardArtScene.VoidLeaper:ImpossibleDoors(m,t);break;
                case CardArtScene.VoidHunter:BountyPortrait(m,t);break;
                case CardArtScene.WeakenedVoidBullets:FracturedRelic(m,t);break;
                case CardArtScene.VoidMagnet:BentField(m,t);break;
                case CardArtScene.VoidKing:Coronation(m,t);break;
            }
        }
        /// <summary>
        /// The 2.1-wide quad covers -1.05..1.05, so the background slightly overruns the frame
        /// edges.
        /// </summary>
        private void Base(VertexHelper m,Color c){Quad(m,0,0,2.1f,2.1f,c);}
        /// <summary>
        /// Draws count wedges of length 3, which reach past the frame. Each wedge fills 55% of its
        /// 2π/count share, which leaves gaps, and the colours alternate between a and b.
        /// </summary>
        private void Rays(VertexHelper m,Vector2 p,float turn,Color a,Color b,int count){for(int i=0;i<count;i++){float angle=i*Mathf.PI*2/count+turn,half=Mathf.PI/count*.55f;Polygon(m,new Vector2[]{p,Local(p,Mathf.Cos(angle-half)*3,Mathf.Sin(angle-half)*3),Local(p,Mathf.Cos(angle+half)*3,Mathf.Sin(angle+half)*3)},i%2==0?a:b);}}
        /// <summary>
        /// An upper half ring from angle 0 to π, plus two legs dropping by height from its ends;
        /// the legs sit at x ± radius*aspect so that they meet the ring.
        /// </summary>
        private void Arch(VertexHelper m,float x,float y,float radius,float height,float width,Color c){Ring(m,x,y,radius,width,0,Mathf.PI,c);Segment(m,x-radius*aspect,y,x-radius*aspect,y-height,width,c);Segment(m,x+radius*aspect,y,x+radius*aspect,y-height,width,c);}
        /// <summary>
        /// Four thin triangles, each running from the centre to a tip at size and back through a
        /// point at 0.23·size rotated 0.3 rad, form a four-pointed sparkle.
        /// </summary>
        private void Star(VertexHelper m,Vector2 p,float size,float a,Color c){for(int i=0;i<4;i++){float angle=a+i*Mathf.PI/2;Polygon(m,new Vector2[]{p,Local(p,Mathf.Cos(angle)*size,Mathf.Sin(angle)*size),Local(p,Mathf.Cos(angle+.3f)*size*.23f,Mathf.Sin(angle+.3f)*size*.23f)},c);}}

        /// <summary>
        /// The scene switches sides at half the loop, and a black wipe hides the switch.
        /// </summary>
        private void FoldedHorizon(VertexHelper m,float t) {
            Base(m,new Color(.16f,.065f,.24f));
            float drift=.16f*Mathf.Sin(t*Cycle);
            for(int band=-5;band<=5;band++) {
                float y=band*.25f;
                for(int cell=-5;cell<=5;cell++) {
                    // C# keeps the sign on %, so odd negative bands shift by -0.11 and odd
                    // positive bands by +0.11.
                    float x=cell*.25f+drift+(band%2)*.11f;
                    Polygon(m,new[]{new Vector2(x,y),new Vector2(x+.2f,y+.14f),new Vector2(x+.25f,y+.1f),new Vector2(x+.055f,y-.04f)},new Color(.23f,.105f,.33f));
                    Segment(m,x,y,x+.2f,y+.14f,.005f,new Color(.32f,.15f,.44f));
                }
            }
            // side is -1 in the first half and +1 in the second, and local restarts at 0 in each
            // half, so both halves replay the same timing mirrored.
            bool second=t>=Duration*.5f;float side=second?1:-1,local=second?t-Duration*.5f:t;
            Polygon(m,new[]{new Vector2(side*.35f,-1),new Vector2(side*.78f,1),new Vector2(side*1.3f,1),new Vector2(side*1.3f,-1)},Ink);
            // The face shows Shocked between 1.8 and 2.5 s of each half. The gaze points toward
            // the centre, and the aim is 0.16 rad on the left side or 2.98 rad (nearly π) on the
            // right side, so the gun points across the card.
            Character(m,new Vector2(side*.62f,-.56f),.57f,Purple,local>1.8f&&local<2.5f?FaceMood.Shocked:FaceMood.Curious,new Vector2(-side,.12f),side<0?.16f:2.98f,0,0,side*.1f,t);
            // The line sits on the opposite side at -side·0.61, and its wavy ticks point back
            // toward the centre.
            float edge=-side*.61f;Segment(m,edge,-1,edge,1,.012f,Lilac);
            for(int i=0;i<7;i++){float y=-.9f+i*.3f;Segment(m,edge,y,edge+side*.18f,y+.04f*Mathf.Sin(t*Cycle+i),.006f,Mint);}
            // The shot cycles every 3.3 s, starting 0.4 s into each half. Before that, Frac wraps
            // the negative value: at local 0, Frac(-0.121) ≈ 0.879, so the previous arc is still
            // finishing.
            float phase=Frac((local-.4f)/3.3f);
            // The shot travels from side·0.12 past the far edge to -side·1.2. Its height peaks
            // near 0.30 at phase ≈ 0.52 and ends at 0.13+0.65-0.62 = 0.16.
            float first=Mathf.Lerp(side*.12f,-side*1.2f,phase),firstY=.13f+.65f*phase-.62f*phase*phase;
            // The trail is drawn from tail to head so that the head lands on top. Each step back
            // shrinks the radius by 0.0025 and the alpha by 0.13.
            for(int i=6;i>=0;i--)Disc(m,first+side*i*.034f,firstY-.005f*i,.027f-i*.0025f,.027f-i*.0025f,Alpha(Paper,1-i*.13f));
            // The black quad widens with Ease(flash) around the mid-loop switch and around both
            // loop ends, so the wrap at Duration is hidden as well.
            float flash=Mathf.Max(Bell(t,Duration*.5f,.2f),Mathf.Max(Bell(t,0,.18f),Bell(t,Duration,.18f)));if(flash>0)Quad(m,0,0,2.05f*Ease(flash),2.1f,Ink);
        }
        /// <summary>
        /// The shot wraps from the top dashed line to the bottom one and back, and a ring pulses at
        /// each crossing.
        /// </summary>
        private void VerticalMonument(VertexHelper m,float t) {
            Base(m,new Color(.09f,.1f,.24f));float a=t*Cycle,sway=.22f*Mathf.Sin(a);
            for(int i=0;i<6;i++)Arch(m,-.24f,.46f+sway-i*.1f,.22f+i*.19f,1.5f,.035f,i%2==0?new Color(.24f,.19f,.4f):new Color(.16f,.17f,.32f));
            for(int i=0;i<8;i++){float y=-1.1f+i*.3f+.12f*Mathf.Sin(a);Segment(m,-1,y,-.59f,y+.1f,.032f,new Color(.25f,.24f,.45f));Segment(m,.45f,y+.15f,1,y+.04f,.025f,new Color(.14f,.21f,.36f));}
            // The shot starts 0.75 s into the loop, from the muzzle 0.49 units out at 1.35 rad
            // from the character.
            Vector2 origin=new Vector2(-.55f,-.55f);float local=t-.75f;Vector2 muzzle=Local(origin,.49f*Mathf.Cos(1.35f),.49f*Mathf.Sin(1.35f));
            // These are the roots of muzzle.y + 1.4u - 0.2u² = ±0.96: bright and dark are when the
            // unwrapped path crosses the top line going up and then coming down, and fall is when
            // it reaches the bottom line. With muzzle.y ≈ -0.072 this gives bright ≈ 0.84, dark ≈
            // 6.16 and fall ≈ 7.59, so the shot is gone well before local's maximum of 8.85.
            float bright=(1.4f-Mathf.Sqrt(1.96f-.8f*(.96f-muzzle.y)))/.4f,dark=(1.4f+Mathf.Sqrt(1.96f-.8f*(.96f-muzzle.y)))/.4f,fall=(1.4f+Mathf.Sqrt(1.96f+.8f*(.96f+muzzle.y)))/.4f;
            Vector2 apex=VerticalShot(muzzle,Mathf.Max(0,local),bright,dark);
            // While the shot flies the character aims at its current position; otherwise it aims
            // straight up.
            Character(m,origin,.2f,Purple,FaceMood.Curious,local>=0&&local<=fall?apex-origin:new Vector2(0,1),1.35f,0,0,0,t);
            Segment(m,-.87f,-.96f,-.22f,-.96f,.018f,Lilac);for(int i=0;i<5;i++){float x=-.8f+i*.35f;Segment(m,x,.96f,x+.2f,.96f,.008f,Lilac);Segment(m,x,-.96f,x+.2f,-.96f,.008f,Lilac);}
            // Eight samples are taken 0.026 s apart, and samples before the shot starts are
            // skipped. The head is drawn last in Paper and the tail in fading Mint.
            if(local>=0&&local<=fall)for(int i=7;i>=0;i--){float u=local-i*.026f;if(u<0)continue;Vector2 p=VerticalShot(muzzle,u,bright,dark);Disc(m,p.x,p.y,.022f-i*.0017f,.022f-i*.0017f,Alpha(i==0?Paper:Mint,1-i*.1f));}
            // A brief sparkle at the muzzle, centred on the firing moment at 0.75 s.
            float joy=Bell(t,.75f,.12f);if(joy>0)Star(m,muzzle,.07f*joy,0,Paper);
            // The rings peak at each crossing time and last ±0.18 s. Before 3 s the bright
            // crossing sets the x position, and after that the dark one does, matching
            // VerticalShot's x drift of 0.055 per second.
            float sound=Mathf.Max(Bell(local,bright,.18f),Bell(local,dark,.18f));
            if(sound>0){Ring(m,muzzle.x+.055f*(local<3?bright:dark),.96f,.07f+(1-sound)*.12f,.008f,0,Mathf.PI*2,Alpha(Mint,sound));Ring(m,muzzle.x+.055f*(local<3?bright:dark),-.96f,.07f+(1-sound)*.12f,.008f,0,Mathf.PI*2,Alpha(Mint,sound));}
        }
        /// <summary>
        /// Between the first and second crossings of y=0.96 the height is lowered by 1.92, the
        /// distance between the two lines. A shot leaving the top therefore reappears at the
        /// bottom, and when it later leaves the bottom it reappears at the top.
        /// </summary>
        private Vector2 VerticalShot(Vector2 origin,float u,float first,float second){float y=origin.y+1.4f*u-.2f*u*u;if(u>=first&&u<second)y-=1.92f;return new Vector2(origin.x+.055f*u,y);}
        /// <summary>
        /// A sleeping character on a rocky tile floor, with wavering shards and orbiting sparks.
        /// </summary>
        private void QuietStone(VertexHelper m,float t) {
            Base(m,new Color(.24f,.12f,.065f));
            for(int row=-4;row<=4;row++)for(int col=-5;col<=5;col++){float x=col*.25f+row%2*.12f,y=row*.28f;Polygon(m,new[]{new Vector2(x,y-.12f),new Vector2(x-.11f,y+.06f),new Vector2(x+.02f,y+.16f),new Vector2(x+.12f,y)},(row+col)%2==0?new Color(.32f,.17f,.08f):new Color(.2f,.095f,.05f));}
            Character(m,new Vector2(-.55f,-.49f+.018f*Mathf.Sin(t*Cycle)),.61f,Orange,FaceMood.Sleepy,new Vector2(1,0),.5f,0,0,-.08f,t);
            // Eight jagged dark shards extend from a waving edge to x=1.2, past the right side of
            // the frame.
            for(int i=0;i<8;i++){float y=-1.2f+i*.37f,x=.36f+.12f*Mathf.Sin(t*Cycle+i*.8f);Polygon(m,new[]{new Vector2(x,y-.1f),new Vector2(x-.2f,y+.07f),new Vector2(x+.04f,y+.22f),new Vector2(1.2f,y+.34f),new Vector2(1.2f,y-.16f)},i%2==0?Ink:new Color(.08f,.045f,.07f));Segment(m,x-.19f,y+.07f,x+.03f,y+.22f,.007f,Alpha(Orange,.45f));}
            for(int i=0;i<5;i++){float p=t*Cycle+i*1.26f;Diamond(m,.18f+.13f*Mathf.Cos(p),.75f-i*.35f,.025f,p,Orange);}
        }
        /// <summary>
        /// A jump toward the sun takes the first 62% of the loop; a fall back then lands exactly on
        /// the jump's starting pose.
        /// </summary>
        private void SolarLeap(VertexHelper m,float t) {
            Base(m,new Color(.29f,.2f,.035f));Rays(m,new Vector2(-.3f,-.48f),-.14f+.06f*Mathf.Sin(t*Cycle),new Color(.36f,.25f,.045f),new Color(.31f,.22f,.035f),16);
            for(int row=-4;row<=4;row++)for(int col=-4;col<=4;col++){float x=col*.33f+row%2*.14f,y=row*.3f;Stroke(m,new Vector2(x-.035f,y-.03f),new Vector2(x+.035f,y+.06f),.023f,new Color(.47f,.34f,.055f));}
            // phase runs 0..1 over the loop. rise eases in between phase 0.12 and 0.46, and flash
            // peaks at phase 0.44.
            float phase=Frac(t/Duration),flash=Bell(phase,.44f,.25f),rise=Ease(Mathf.Clamp01((phase-.12f)/.34f));
            Disc(m,.2f,.4f,.62f,.62f,new Color(.67f,.43f,.045f));Ring(m,.2f,.4f,.71f,.014f,-t*Cycle,Mathf.PI*1.65f,Yellow);
            if(phase<.62f){
                float py=Mathf.Lerp(-.73f,.38f,rise),pr=Mathf.Lerp(-.59f,.14f,rise);
                // Three afterimages trail down and left of the jumper. Their alpha grows with rise
                // and fades out between phase 0.48 and 0.62, and because it stays below 0.5 Avatar
                // draws only their silhouette.
                for(int i=3;i>0;i--)Character(m,new Vector2(pr-i*.09f,py-i*.18f),.19f,Alpha(Yellow,(.08f+i*.025f)*rise*(1-Ease((phase-.48f)/.14f))),FaceMood.Focused,new Vector2(0,1),1.1f,0,0,-.2f,t);
                // The stride oscillates 12 times per loop, so it repeats cleanly at the wrap.
                Character(m,new Vector2(pr,py),.23f,Yellow,phase<.2f?FaceMood.Focused:FaceMood.Joy,new Vector2(.2f,1),1.2f,Mathf.Sin(t*Cycle*12),0,-.17f*rise,t);
                Star(m,new Vector2(.6f,.76f),.11f,t*Cycle,Paper);
            }else{
                // The character shrinks from radius 0.56 to 0.23 while moving to (-0.59,-0.73),
                // with aim going to 1.2 and tilt to 0, which matches the jump's pose at rise 0 and
                // hides the loop seam.
                float fall=Ease((phase-.62f)/.38f);
                Character(m,new Vector2(Mathf.Lerp(.5f,-.59f,fall),Mathf.Lerp(-.56f,-.73f,fall)),Mathf.Lerp(.56f,.23f,fall),Yellow,phase>.9f?FaceMood.Focused:FaceMood.Joy,new Vector2(.2f,1),Mathf.Lerp(.8f,1.2f,fall),0,0,-.18f*(1-fall),t);
            }
            // The sparkle appears only while flash is above 0.65; the factor 2.85 scales the 0.35
            // remaining range back up to about 1.
            if(flash>.65f)Star(m,new Vector2(-.3f,.55f),.14f*(flash-.65f)*2.85f,0,Paper);
        }
        /// <summary>
        /// A dash to the right wall at x=0.96, an impact at 1.6 s, and a recoil back.
        /// </summary>
        private void BlueSlash(VertexHelper m,float t) {
            Base(m,new Color(.025f,.07f,.23f));
            for(int row=-3;row<=4;row++)for(int col=-3;col<=3;col++){float x=col*.38f+row%2*.19f,y=row*.41f;Disc(m,x,y,.17f,.27f,(row+col)%2==0?new Color(.05f,.15f,.44f):new Color(.04f,.12f,.35f));}
            // Streaks cross a span of 4 units (-2 to 2) twice per loop, so they wrap unseen off
            // the frame.
            for(int i=0;i<9;i++){float pos=Frac(i*.17f-t/Duration*2)*4-2f,y=-1.2f+i*.27f;Polygon(m,new[]{new Vector2(pos-.8f,y-.12f),new Vector2(pos+.65f,y+.28f),new Vector2(pos+.75f,y+.34f),new Vector2(pos-.7f,y-.03f)},i%2==0?new Color(.06f,.23f,.62f):new Color(.08f,.3f,.75f));}
            Segment(m,.96f,-1,.96f,1,.014f,Mint);
            // During the swing the ghosts lag 0.07 s apart, clamped at 1.6 s so they never fall
            // back onto the inbound path.
            bool swing=t>=1.6f&&t<2.95f;
            if(swing)for(int i=4;i>0;i--)Character(m,DashPosition(Mathf.Max(1.6f,t-i*.07f)),.26f,Alpha(Blue,.06f),FaceMood.Grit,new Vector2(-1,0),3.05f,0,0,-.2f,t);
            Vector2 at=DashPosition(t);
            bool turned=t>=1.6f&&t<3.5f;
            // The character faces left from the impact until 3.5 s. block peaks at 1.6 s, raising
            // the guard arm and drawing the guard ring.
            Character(m,at,.26f,Blue,t<3.5f?FaceMood.Grit:FaceMood.Joy,new Vector2(turned?-1:1,.05f),turned?3.05f:.12f,Mathf.Sin(t*Cycle*12)*.4f,Bell(t,1.6f,.24f),turned?-.22f:.08f,t);
            float flash=Bell(t,1.6f,.35f);
            if(flash>0){
                // This half ring spans -π/2..π/2, the side facing the wall, and grows as it fades.
                Ring(m,.94f,-.3f,.09f+(1-flash)*.28f,.013f,-Mathf.PI/2,Mathf.PI,Alpha(Mint,flash));
            }
        }
        /// <summary>
        /// Positions: an eased run from -0.6 to 0.8 ending at 1.6 s, then an ease-out cubic return
        /// to -0.72 with a 0.25-high arc, then a drift back to -0.6 by Duration so the loop closes.
        /// Example: at t=2.2, p=0.5 and eased=0.875, giving (-0.53, -0.05).
        /// </summary>
        private Vector2 DashPosition(float t) {
            if(t<1.6f)return new Vector2(Mathf.Lerp(-.6f,.8f,Ease(t/1.6f)),-.3f);
            if(t<2.8f){float p=(t-1.6f)/1.2f,eased=1-(1-p)*(1-p)*(1-p);return new Vector2(Mathf.Lerp(.8f,-.72f,eased),-.3f+.25f*Mathf.Sin(p*Mathf.PI));}
            return new Vector2(Mathf.Lerp(-.72f,-.6f,Ease((t-2.8f)/(Duration-2.8f))),-.3f);
        }
        /// <summary>
        /// The small door holds an upside-down character (tilt π), and a walker crosses the big
        /// door in each half of the loop.
        /// </summary>
        private void ImpossibleDoors(VertexHelper m,float t) {
            Base(m,new Color(.13f,.075f,.19f));float a=t*Cycle;
            for(int row=-3;row<=3;row++)for(int col=-4;col<=4;col++){
                float x=col*.3f+.04f*Mathf.Sin(a),y=row*.34f+.025f*Mathf.Cos(a);
                Segment(m,x-.1f,y-.12f,x-.1f,y+.12f,.008f,new Color(.27f,.17f,.34f));Segment(m,x-.1f,y+.12f,x+.11f,y+.12f,.008f,new Color(.27f,.17f,.34f));Segment(m,x+.11f,y+.12f,x+.11f,y-.02f,.008f,new Color(.27f,.17f,.34f));
            }
            // Switches at half of this scene's 12 s loop.
            bool second=t>=Duration*.5f;float local=second?t-Duration*.5f:t;
            Arch(m,.55f,.33f,.27f,.95f,.09f,new Color(.23f,.14f,.3f));Quad(m,.55f,-.1f,.45f,.87f,Ink);
            Character(m,new Vector2(.55f,-.12f),.115f,Purple,FaceMood.Curious,new Vector2(-1,0),3f,Mathf.Sin(t*Cycle*18),0,Mathf.PI,t);
            Arch(m,-.18f,.2f,.58f,1.2f,.12f,Lilac);Quad(m,-.18f,-.33f,.83f,1.05f,Ink);
            // The crossing eases over 4.5 s of each 6 s half. In the first half the small walker
            // faces left and moves from -0.08 to 0.52; in the second half it is larger, faces
            // right, and moves from -0.5 to 0.1.
            float crossing=Ease(local/4.5f),walkerX=second?Mathf.Lerp(-.5f,.1f,crossing):Mathf.Lerp(-.08f,.52f,crossing);
            Character(m,new Vector2(walkerX,-.38f+.03f*Mathf.Sin(t*Cycle*8)),second?.33f:.21f,Purple,FaceMood.Curious,new Vector2(second?1:-1,.1f),second?.1f:3.1f,Mathf.Sin(t*Cycle*18),0,second?-.1f:.08f,t);
            Quad(m,.9f,-.15f,.32f,2.3f,new Color(.29f,.16f,.35f));Segment(m,.73f,-1,.73f,1,.024f,Lilac);
            // Wipes at the switch and at both ends of the loop.
            float flash=Mathf.Max(Bell(t,Duration*.5f,.3f),Mathf.Max(Bell(t,0,.3f),Bell(t,Duration,.3f)));if(flash>0)Quad(m,-.18f,0,1.85f*Ease(flash),2.1f,Ink);
        }
        /// <summary>
        /// The outer arc turns once per loop and the inner arc turns twice per loop the opposite
        /// way. The four ticks run from 0.9r to 1.12r.
        /// </summary>
        private void Reticle(VertexHelper m,Vector2 p,float r,float t,Color c){Ring(m,p.x,p.y,r,.009f,t*Cycle,Mathf.PI*1.75f,c);Ring(m,p.x,p.y,r*.86f,.004f,-t*Cycle*2,Mathf.PI*1.6f,c);for(int i=0;i<4;i++){float a=i*Mathf.PI/2;Vector2 from=Local(p,Mathf.Cos(a)*r*.9f,Mathf.Sin(a)*r*.9f),to=Local(p,Mathf.Cos(a)*r*1.12f,Mathf.Sin(a)*r*1.12f);Segment(m,from.x,from.y,to.x,to.y,.012f,c);}}
        /// <summary>
        /// Eye, nose and teeth offsets are multiplied by aspect so the skull keeps its shape on
        /// non-square rects.
        /// </summary>
        private void Skull(VertexHelper m,Vector2 p,float r,Color c){Disc(m,p.x,p.y+r*.18f,r*.66f,r*.62f,c);Quad(m,p.x,p.y-r*.27f,r*.83f*aspect,r*.65f,c);Disc(m,p.x-r*.24f*aspect,p.y+r*.17f,r*.15f,r*.18f,Ink);Disc(m,p.x+r*.24f*aspect,p.y+r*.17f,r*.15f,r*.18f,Ink);Diamond(m,p.x,p.y-r*.1f,r*.1f,0,Ink);for(int i=-1;i<=1;i++)Quad(m,p.x+i*r*.2f*aspect,p.y-r*.52f,r*.07f*aspect,r*.21f,Ink);}
        /// <summary>
        /// From 4.6 to 7.3 s the character and the small orange target give way to a skull inside a
        /// second reticle.
        /// </summary>
        private void BountyPortrait(VertexHelper m,float t) {
            Base(m,new Color(.12f,.045f,.13f));
            for(int row=-4;row<=4;row++)for(int col=-4;col<=4;col++){Vector2 p=new Vector2(col*.3f+row%2*.15f,row*.28f);Segment(m,p.x-.045f,p.y,p.x+.045f,p.y,.004f,new Color(.3f,.1f,.23f));Segment(m,p.x,p.y-.045f,p.x,p.y+.045f,.004f,new Color(.3f,.1f,.23f));}
            Vector2 center=new Vector2(.06f,-.1f);Rays(m,center,t*Cycle,new Color(.16f,.055f,.18f),new Color(.2f,.065f,.22f),10);Reticle(m,center,.79f,t,Shade(Purple,.75f));
            bool clip=t>4.6f&&t<7.3f;
            if(!clip)Character(m,new Vector2(-.3f,-.58f),.57f,Purple,FaceMood.Hunter,new Vector2(.9f,.1f),.3f,0,0,.08f,t);
            else{Skull(m,center,.52f,Lilac);Reticle(m,center,.68f,t,Paper);}
            Reticle(m,new Vector2(.6f,.62f),.15f,t,Mint);if(!clip)Disc(m,.6f,.62f,.075f,.075f,Orange);
            // An expanding black disc, radius up to 1.8, covers the whole frame at both swap
            // times.
            float flash=Mathf.Max(Bell(t,4.6f,.2f),Bell(t,7.3f,.2f));if(flash>0)Disc(m,center.x,center.y,1.8f*Ease(flash),1.8f*Ease(flash),Ink);
        }
        /// <summary>
        /// Sets the stage so the five-band bullet is drawn in its own scaled, rotated frame.
        /// fracture (0..1) spreads the bands, sways them, and pushes the tip and tail apart.
        /// </summary>
        private void MacroBullet(VertexHelper m,Vector2 p,float scale,float angle,float fracture,float t) {
            stageX=p.x;stageY=p.y;stageAngle=angle;stageZoom=scale;
            for(int i=0;i<5;i++){float y=-.5f+i*.22f,drift=fracture*(i-2)*.035f;float sway=Mathf.Sin(i*1.9f+t*Cycle)*fracture*.1f;Quad(m,sway,y+drift,.37f,.18f,i%2==0?Purple:Lilac);Segment(m,sway-.18f,y+drift-.065f,sway+.18f,y+drift-.065f,.01f,Ink);}
            Disc(m,0,.55f+fracture*.1f,.185f,.28f,Lilac);Quad(m,0,.42f+fracture*.1f,.37f,.12f,Lilac);
            Polygon(m,new[]{new Vector2(-.18f*aspect,-.63f-fracture*.1f),new Vector2(-.34f*aspect,-.83f-fracture*.16f),new Vector2(0,-.73f-fracture*.1f),new Vector2(.34f*aspect,-.83f-fracture*.16f),new Vector2(.18f*aspect,-.63f-fracture*.1f)},Shade(Purple,.85f));
            Segment(m,-.085f*aspect,-.27f,-.085f*aspect,.37f,.019f,Paper);
            // The stage is reset to identity rather than to earlier values, so this expects to be
            // called with no other stage transform active.
            stageX=stageY=stageAngle=0;stageZoom=1;
        }
        private void FracturedRelic(VertexHelper m,float t) {
            Base(m,new Color(.17f,.1f,.22f));
            for(int i=0;i<8;i++)Ring(m,-.35f,.15f,.34f+i*.18f,.006f,t*Cycle+i*.33f,Mathf.PI*1.4f,i%2==0?new Color(.32f,.19f,.4f):new Color(.23f,.14f,.31f));
            // fracture peaks at 0.52·Duration and is zero outside ±0.34·Duration. For 9.6 s that
            // is a peak at ≈4.99 s and nonzero between ≈1.73 and ≈8.26 s.
            float fracture=Ease(Bell(t,Duration*.52f,Duration*.34f));MacroBullet(m,new Vector2(.04f,-.03f),1.04f,-.6f+.1f*Mathf.Sin(t*Cycle),fracture,t);
            for(int i=0;i<7;i++){float pos=i*.897f+t*Cycle,r=.38f+fracture*.27f;Diamond(m,Mathf.Cos(pos)*r*aspect,Mathf.Sin(pos)*r,.018f+fracture*.02f,pos,Lilac);}
            // The value named x is passed as the vertical coordinate, so the 30 segments form a
            // vertical helix turning once per loop. Only the half with cos(a) > 0 is drawn.
            for(int i=0;i<30;i++){float y=i/30f,x=-.7f+y*1.4f,a=y*9+t*Cycle,up=.3f*Mathf.Sin(a),down=.3f*Mathf.Sin(a+.3f);if(Mathf.Cos(a)>0)Segment(m,up,x,down,x+.047f,.012f,Mint);}
        }
        private void BentField(VertexHelper m,float t) {
            Base(m,new Color(.055f,.15f,.17f));float a=t*Cycle,pull=.045f*Mathf.Sin(a*2);Vector2 core=new Vector2(.54f,.26f);
            // Wave amplitude scales by max(0, 1-|baseY|): the centre row bends by 0.2, row ±4 by
            // about 0.008, and row ±5 stays flat.
            for(int row=-5;row<=5;row++){float baseY=row*.24f;for(int i=0;i<22;i++){float x=-1.2f+i*.115f,nx=x+.115f;float y=baseY+.2f*Mathf.Sin((x+.6f)*2+a)*Mathf.Max(0,1-Mathf.Abs(baseY));float endY=baseY+.2f*Mathf.Sin((nx+.6f)*2+a)*Mathf.Max(0,1-Mathf.Abs(baseY));Segment(m,x,y,nx,endY,.006f,row%2==0?new Color(.12f,.31f,.32f):new Color(.09f,.24f,.27f));}}
            for(int i=4;i>=0;i--)Ring(m,core.x,core.y,.24f+i*.075f+pull,.012f,a+i*.3f,Mathf.PI*1.7f,i%2==0?Lilac:Mint);
            Disc(m,core.x,core.y,.25f+pull,.25f+pull,Ink);Character(m,new Vector2(-.65f,-.6f),.46f,Purple,t<4.8f||t>8.8f?FaceMood.Focused:FaceMood.Hunter,new Vector2(.7f,.6f),.7f,0,0,-.18f,t);
            // The bullet spirals into the core, turning 7 rad over the loop while its radius eases
            // from 0.52 to 0.
            float phase=Frac(t/Duration),r=.52f*(1-Ease(phase));Vector2 bullet=Local(core,Mathf.Cos(phase*7)*r,Mathf.Sin(phase*7)*r);
            // The alpha ramps up over the first 8% of the loop and down over the last 8%, and the
            // radius shrinks to 30% by the end.
            Disc(m,bullet.x,bullet.y,.06f*(1-phase*.7f),.06f*(1-phase*.7f),Alpha(Orange,Mathf.Clamp01(phase/.08f)*Mathf.Clamp01((1-phase)/.08f)));
            // The Bell is nonzero only for phase 0.62..0.98, and the 0.65 gate trims its start.
            if(phase>.65f)Star(m,core,.13f*Bell(phase,.8f,.18f),a,Lilac);
        }
        private void Coronation(VertexHelper m,float t) {
            Base(m,new Color(.085f,.035f,.15f));float a=t*Cycle;
            for(int i=0;i<6;i++)Arch(m,0,.38f-i*.06f,.3f+i*.17f,1.6f,.024f,i%2==0?new Color(.26f,.12f,.35f):new Color(.17f,.07f,.25f));
            for(int i=0;i<7;i++){float x=-1.1f+i*.36f;Segment(m,x,-1,x,.9f,.006f,new Color(.26f,.14f,.33f));Diamond(m,x,.8f,.026f,Mathf.PI/4,Shade(Lilac,.7f));}
            // The character replaces the crown from 5.4 s to 10.8 s of the 12 s loop. The flashes
            // use the same times.
            bool black=t>=5.4f&&t<10.8f;
            if(!black){Vector2 center=new Vector2(0,-.08f+.035f*Mathf.Sin(a));Ring(m,center.x,center.y,.76f,.007f,-a,Mathf.PI*1.85f,Lilac);Crown(m,center,.54f,t);for(int i=0;i<3;i++)Star(m,new Vector2(-.65f+i*.64f,.63f+i%2*.14f),.04f,a,Paper);}
            else{Character(m,new Vector2(.06f,-.61f),.56f,Purple,FaceMood.Regal,new Vector2(-.3f,0),.4f,0,0,-.06f,t);Crown(m,new Vector2(.06f,.18f+.01f*Mathf.Sin(a*2)),.27f,t);for(int i=0;i<3;i++)Ring(m,.06f,-.5f,.72f+i*.075f,.004f,a+i*.4f,2.8f,Shade(Lilac,.6f));}
            float flash=Mathf.Max(Bell(t,5.4f,.23f),Bell(t,10.8f,.23f));
            // A black band's centre slides from y=0.8 to 0 while its height grows to 2.1, with a
            // lilac line near its lower edge, like a falling curtain.
            if(flash>0){Quad(m,0,.8f*(1-Ease(flash)),2.1f,2.1f*Ease(flash),Ink);Segment(m,-1f,.8f*(1-Ease(flash))-.9f*Ease(flash),1f,.8f*(1-Ease(flash))-.9f*Ease(flash),.018f,Lilac);}
        }
        /// <summary>
        /// Changing Scene changes this length, and Update wraps clock against it on the next frame.
        /// </summary>
        public float Duration=>Scene==CardArtScene.VoidKing||Scene==CardArtScene.VoidLeaper?12:LoopSeconds;
        /// <summary>
        /// One full turn per loop, so Sin(t·Cycle·k) for whole-number k matches at the wrap.
        /// </summary>
        private float Cycle=>Mathf.PI*2/Duration;

        /// <summary>
        /// Shade scales only RGB, clamped to 0..1, and keeps alpha; Alpha replaces alpha only.
        /// </summary>
        private static Color Alpha(Color c,float a)=>new Color(c.r,c.g,c.b,a);private static Color Shade(Color c,float v)=>new Color(Mathf.Clamp01(c.r*v),Mathf.Clamp01(c.g*v),Mathf.Clamp01(c.b*v),c.a);private static Color Blend(Color a,Color b,float p)=>new Color(Mathf.Lerp(a.r,b.r,p),Mathf.Lerp(a.g,b.g,p),Mathf.Lerp(a.b,b.b,p),Mathf.Lerp(a.a,b.a,p));
        /// <summary>
        /// Per-build state: the half-size in pixels, aspect = sy/sx, and the stage transform that P
        /// applies. OnPopulateMesh must set these before any drawing.
        /// </summary>
        private float sx,sy,aspect,stageX,stageY,stageAngle,stageZoom=1;

        /// <summary>
        /// Only the x offset is multiplied by aspect, so offsets are measured in y units on both
        /// axes.
        /// </summary>
        private Vector2 Local(Vector2 p, float x, float y) => new Vector2(p.x + x * aspect, p.y + y);

        /// <summary>
        /// Scales by the half-size and stageZoom, rotates in pixel space so that rotation keeps
        /// proportions, then adds the stage origin. Example: with sx=100, sy=150, the stage at
        /// (0.5,0) and angle π/2, the point (0.1,0) gives px=10, py=0, which maps to about (50,10).
        /// </summary>
        private Vector3 P(float x, float y) {
            float px=x*sx*stageZoom,py=y*sy*stageZoom,cos=Mathf.Cos(stageAngle),sin=Mathf.Sin(stageAngle);
            return new Vector3(stageX*sx+cos*px-sin*py,stageY*sy+sin*px+cos*py,0f);
        }
        /// <summary>
        /// Fan triangulation from the first point, correct only for convex outlines. Vertices are
        /// added before indices so that start+i refers to them.
        /// </summary>
        private void Polygon(VertexHelper m,Vector2[] points,Color c) {int start=m.currentVertCount;foreach(var p in points)m.AddVert(P(p.x,p.y),c,Vector2.zero);for(int i=1;i<points.Length-1;i++)Triangle(m,start,points[0],start+i,points[i],start+i+1,points[i+1]);}
        /// <summary>
        /// The sign of the 2D cross product picks the index order, so every triangle winds the same
        /// way whatever order the points came in.
        /// </summary>
        private static void Triangle(VertexHelper m,int a,Vector2 pa,int b,Vector2 pb,int c,Vector2 pc){if((pb.x-pa.x)*(pc.y-pa.y)-(pb.y-pa.y)*(pc.x-pa.x)<=0)m.AddTriangle(a,b,c);else m.AddTriangle(a,c,b);}
        /// <summary>
        /// The width is in x units with no aspect factor, so 2.1 spans the full width on any rect.
        /// </summary>
        private void Quad(VertexHelper m,float x,float y,float w,float h,Color c)=>Polygon(m,new[]{new Vector2(x-w/2,y-h/2),new Vector2(x-w/2,y+h/2),new Vector2(x+w/2,y+h/2),new Vector2(x+w/2,y-h/2)},c);
        /// <summary>
        /// There are 33 rim vertices for 32 triangles, and the last vertex repeats angle 0 to close
        /// the shape. The rim runs counter-clockwise, so (start, i+1, i) gives the same winding as
        /// Triangle.
        /// </summary>
        private void Disc(VertexHelper m,float x,float y,float rx,float ry,Color c){int start=m.currentVertCount;m.AddVert(P(x,y),c,Vector2.zero);for(int i=0;i<=32;i++){float a=i*Mathf.PI/16;m.AddVert(P(x+Mathf.Cos(a)*rx*aspect,y+Mathf.Sin(a)*ry),c,Vector2.zero);if(i>0)m.AddTriangle(start,start+i+1,start+i);}}
        /// <summary>
        /// The perpendicular is worked out with x divided by aspect and then scaled back, so the
        /// pixel width stays the same in any direction. Example: a vertical segment is offset
        /// ±w/2·aspect in x, while a horizontal one is offset ±w/2 in y; both come to w/2·sy
        /// pixels.
        /// </summary>
        private void Segment(VertexHelper m,float x,float y,float xx,float yy,float width,Color c){Vector2 d=new Vector2(-(yy-y),(xx-x)/aspect).normalized*(width*.5f);Polygon(m,new[]{new Vector2(x+d.x*aspect,y+d.y),new Vector2(xx+d.x*aspect,yy+d.y),new Vector2(xx-d.x*aspect,yy-d.y),new Vector2(x-d.x*aspect,y-d.y)},c);}
        private void Stroke(VertexHelper m,Vector2 a,Vector2 b,float width,Color c){Segment(m,a.x,a.y,b.x,b.y,width,c);Disc(m,a.x,a.y,width/2,width/2,c);Disc(m,b.x,b.y,width/2,width/2,c);}
        /// <summary>
        /// A quadratic Bezier sampled at 19 points becomes a strip: left vertices at start+2i and
        /// right vertices at start+2i+1, with round caps at both ends.
        /// </summary>
        private void CurvedArm(VertexHelper m,Vector2 a,Vector2 control,Vector2 b,float width,Color c){
            int start=m.currentVertCount;Vector2 left0=Vector2.zero,right0=Vector2.zero;
            // tangent is the curve's derivative; its perpendicular uses the same aspect correction
            // as Segment.
            for(int i=0;i<=18;i++){float u=i/18f,inv=1-u;Vector2 p=a*(inv*inv)+control*(2*inv*u)+b*(u*u),tangent=(control-a)*(2*inv)+(b-control)*(2*u);Vector2 d=new Vector2(-tangent.y,tangent.x/aspect).normalized*(width*.5f),left=new Vector2(p.x+d.x*aspect,p.y+d.y),right=new Vector2(p.x-d.x*aspect,p.y-d.y);m.AddVert(P(left.x,left.y),c,Vector2.zero);m.AddVert(P(right.x,right.y),c,Vector2.zero);if(i>0){int vertex=start+i*2;Triangle(m,vertex-2,left0,vertex,left,vertex-1,right0);Triangle(m,vertex-1,right0,vertex,left,vertex+1,right);}left0=left;right0=right;}
            Disc(m,a.x,a.y,width*.5f,width*.5f,c);Disc(m,b.x,b.y,width*.5f,width*.5f,c);
        }
        /// <summary>
        /// The arc runs counter-clockwise from start for length radians in 32 quads, with angle 0
        /// along +x. The inner radius is clamped at 0 so a wide band becomes a solid wedge.
        /// </summary>
        private void Ring(VertexHelper m,float x,float y,float r,float width,float start,float length,Color c){for(int i=0;i<32;i++){float a=start+length*i/32f,b=start+length*(i+1)/32f,inner=Mathf.Max(0,r-width*.5f),outer=r+width*.5f;Polygon(m,new[]{new Vector2(x+Mathf.Cos(a)*inner*aspect,y+Mathf.Sin(a)*inner),new Vector2(x+Mathf.Cos(a)*outer*aspect,y+Mathf.Sin(a)*outer),new Vector2(x+Mathf.Cos(b)*outer*aspect,y+Mathf.Sin(b)*outer),new Vector2(x+Mathf.Cos(b)*inner*aspect,y+Mathf.Sin(b)*inner)},c);}}
        /// <summary>
        /// The four corners are (dx,dy) rotated by 0°, 90°, 180° and 270°, with x scaled by aspect.
        /// </summary>
        private void Diamond(VertexHelper m,float x,float y,float r,float angle,Color c){float dx=Mathf.Cos(angle)*r,dy=Mathf.Sin(angle)*r;Polygon(m,new[]{new Vector2(x+dx*aspect,y+dy),new Vector2(x-dy*aspect,y+dx),new Vector2(x-dx*aspect,y-dy),new Vector2(x+dy*aspect,y-dx)},c);}
        /// <summary>
        /// Ease is smoothstep over a clamped input. Bell is a triangle that peaks at 1 at 'at' and
        /// reaches 0 at a distance of width; for example, Bell(1.7,1.6,0.24) ≈ 0.58. Frac uses
        /// Floor, so negative inputs wrap into 0..1.
        /// </summary>
        private static float Ease(float p){p=Mathf.Clamp01(p);return p*p*(3-2*p);}private static float Bell(float t,float at,float width)=>Mathf.Max(0,1-Mathf.Abs(t-at)/width);private static float Frac(float f)=>f-Mathf.Floor(f);private static Vector2 Mix(Vector2 a,Vector2 b,float p)=>a+(b-a)*Mathf.Clamp01(p);

        static readonly Color Ink=new Color(.035f,.025f,.065f), Purple=new Color(.54f,.12f,.77f), Lilac=new Color(.79f,.47f,.94f), Orange=new Color(.94f,.30f,.045f), Yellow=new Color(.98f,.74f,.055f), Blue=new Color(.09f,.35f,.94f), Paper=new Color(.94f,.90f,.78f), Mint=new Color(.26f,.74f,.68f);

        /// <summary>
        /// Draws the figure at the origin of a stage moved to 'at' and tilted, then resets the
        /// stage to identity.
        /// </summary>
        private void Character(VertexHelper m,Vector2 at,float radius,Color color,FaceMood mood,Vector2 gaze,float aim,float stride,float block,float tilt,float t,bool gun=true) {
            stageX=at.x;stageY=at.y;stageAngle=tilt;stageZoom=1;
            Avatar(m,radius,color,mood,gaze,aim,stride,block,t,gun);
            stageX=stageY=stageAngle=0;stageZoom=1;
        }

        private void Avatar(VertexHelper m, float radius, Color body, FaceMood mood, Vector2 gaze, float aim, float stride, float block, float t, bool gun) {
            // The figure's proportions assume radius 0.2, so every offset is multiplied by scale =
            // radius/0.2.
            float scale=radius/.2f;Vector2 p=Vector2.zero;
            // stride swings the feet in opposite directions and lifts whichever foot it moves
            // forward.
            Stroke(m,Local(p,-.073f*scale,-.13f*scale),Local(p,(-.08f+.045f*stride)*scale,(-.4f+.025f*Mathf.Max(0,stride))*scale),.019f*scale,body);
            Stroke(m,Local(p,.073f*scale,-.13f*scale),Local(p,(.08f-.045f*stride)*scale,(-.4f+.025f*Mathf.Max(0,-stride))*scale),.019f*scale,body);
            // The gun arm takes the side the aim points toward, and the guard arm goes opposite.
            float side=Mathf.Cos(aim)>=0?1:-1;
            // block (0..1) raises both hands from their rest pose to a guard held above the
            // shoulders.
            Vector2 guard=Local(p,-side*Mathf.Lerp(.255f,.28f,block)*scale,Mathf.Lerp(-.015f,.32f,block)*scale);
            Vector2 gunpoint=Local(p,Mathf.Lerp(Mathf.Cos(aim)*.31f,side*.23f,block)*scale,Mathf.Lerp(Mathf.Sin(aim)*.31f,.32f,block)*scale);
            Vector2 backShoulder=Local(p,-side*.1f*scale,.01f*scale);
            Vector2 frontShoulder=Local(p,side*.1f*scale,.01f*scale);
            Vector2 backControl=Local(p,-side*.37f*scale,Mathf.Lerp(-.17f,.06f,block)*scale);
            Vector2 frontControl=Local(p,Mathf.Lerp(side*.25f,side*.34f,block)*scale,Mathf.Lerp(Mathf.Min(0,Mathf.Sin(aim)*.2f)-.16f,.09f,block)*scale);
            // The arms are drawn before the body disc so that it covers the shoulders. A body with
            // alpha below 0.5 stops after the disc and is used for ghosts.
            CurvedArm(m,backShoulder,backControl,guard,.018f*scale,body);
            CurvedArm(m,frontShoulder,frontControl,gunpoint,.018f*scale,body);
            Disc(m,0,0,radius,radius,body);if(body.a<.5f)return;
            Face(m,p,radius,body,mood,gaze,t);
            Disc(m,guard.x,guard.y,.035f*scale,.035f*scale,Paper);
            Disc(m,gunpoint.x,gunpoint.y,.033f*scale,.033f*scale,Paper);
            // As block rises, the gun angle blends toward 1.2 rad, or its mirror π-1.2 when facing
            // left.
            if(gun)Pistol(m,gunpoint,Mathf.Lerp(aim,side>0?1.2f:Mathf.PI-1.2f,block),scale,body);
            if(block>0)Ring(m,0,0,radius+.12f*scale,.007f*scale,0,Mathf.PI*2,Alpha(Paper,block*.8f));
        }

        private void Pistol(VertexHelper m, Vector2 p, float a, float s, Color c) {
            // Flipping across when the gun points left keeps the grip below the barrel instead of
            // drawing the pistol upside down.
            Vector2 along=new Vector2(Mathf.Cos(a),Mathf.Sin(a)),across=new Vector2(-Mathf.Sin(a),Mathf.Cos(a));if(along.x<0)across*=-1;
            Stroke(m,Local(p,(-along.x*.02f-across.x*.075f)*s,(-along.y*.02f-across.y*.075f)*s),p,.039f*s,Shade(c,.8f));
            Vector2 from=Local(p,(-along.x*.025f+across.x*.025f)*s,(-along.y*.025f+across.y*.025f)*s),to=Local(p,(along.x*.145f+across.x*.025f)*s,(along.y*.145f+across.y*.025f)*s);Segment(m,from.x,from.y,to.x,to.y,.049f*s,c);
            for(int i=0;i<2;i++){Vector2 n=Local(p,(along.x*(.02f+i*.05f)+across.x*.06f)*s,(along.y*(.02f+i*.05f)+across.y*.06f)*s),f=Local(n,along.x*.019f*s,along.y*.019f*s);Segment(m,n.x,n.y,f.x,f.y,.014f*s,Shade(c,1.15f));}
        }

        private void Face(VertexHelper m, Vector2 p, float radius, Color body, FaceMood mood, Vector2 gaze, float t) {
            // phase is the time within the loop. The eye height drops to 6% around 87% of the
            // loop, for example near 8.35 s in a 9.6 s loop.
            float s=radius/ .2f,phase=Frac(t/Duration)*Duration,blink=1-.94f*Bell(phase,Duration*.87f,.065f);
            // gaze is normalized, so only its direction moves the iris, and a zero gaze leaves the
            // iris centred.
            Vector2 look=gaze.normalized;bool closed=mood==FaceMood.Sleepy||mood==FaceMood.Regal;
            for(int side=0;side<2;side++){
                Vector2 eye=Local(p,(-.065f+side*.13f)*s,.03f*s);
                if(closed){Ring(m,eye.x,eye.y+.026f*s,.048f*s,.01f*s,Mathf.PI*1.15f,Mathf.PI*.7f,Ink);Vector2 lash1=Local(eye,-.034f*s,.06f*s),lash2=Local(eye,.032f*s,.05f*s);Stroke(m,lash1,lash2,.012f*s,Ink);continue;}
                float open=mood==FaceMood.Shocked||mood==FaceMood.Joy?1.28f:1;
                Disc(m,eye.x,eye.y,.037f*s*open,.045f*s*blink,Paper);Vector2 iris=Local(eye,look.x*.015f*s,look.y*.014f*s);
                Disc(m,iris.x,iris.y,.015f*s,.023f*s*blink,Ink);
                // A lid in the body colour covers the top of the eye, and a mirrored brow slants
                // down toward the centre.
                if(mood==FaceMood.Hunter||mood==FaceMood.Focused||mood==FaceMood.Grit){Polygon(m,new[]{Local(eye,-.047f*s,.047f*s),Local(eye,.047f*s,.047f*s),Local(eye,.047f*s,.008f*s),Local(eye,-.047f*s,.028f*s)},body);Vector2 a=Local(eye,-.045f*s,(side==0?.059f:.025f)*s),b=Local(eye,.045f*s,(side==0?.025f:.059f)*s);Stroke(m,a,b,.01f*s,Ink);}
                else if(mood==FaceMood.Curious){Vector2 a=Local(eye,-.03f*s,(side==0?.085f:.07f)*s),b=Local(eye,.026f*s,(side==0?.09f:.06f)*s);Stroke(m,a,b,.009f*s,Ink);}
            }
            Vector2 mouth=Local(p,0,-.075f*s);
            // Shocked and Curious share an oval mouth, Shocked's being taller. Every mood not
            // matched below falls through to the smile arc.
            if(mood==FaceMood.Shocked||mood==FaceMood.Curious){Disc(m,mouth.x,mouth.y,.022f*s,(mood==FaceMood.Shocked?.052f:.028f)*s,Ink);}
            else if(mood==FaceMood.Grit){Disc(m,mouth.x,mouth.y,.064f*s,.03f*s,Ink);Disc(m,mouth.x,mouth.y,.053f*s,.02f*s,Paper);for(int i=-1;i<=1;i++)Segment(m,mouth.x+i*.025f*s*aspect,mouth.y-.02f*s,mouth.x+i*.025f*s*aspect,mouth.y+.02f*s,.006f*s,Ink);}
            else if(mood==FaceMood.Hunter){
                Stroke(m,Local(mouth,-.052f*s,.008f*s),Local(mouth,-.014f*s,-.008f*s),.01f*s,Ink);
                Stroke(m,Local(mouth,-.014f*s,-.008f*s),Local(mouth,.019f*s,.009f*s),.01f*s,Ink);
                Stroke(m,Local(mouth,.019f*s,.009f*s),Local(mouth,.052f*s,.017f*s),.01f*s,Ink);
            }else{Ring(m,mouth.x,mouth.y+.035f*s,.056f*s,mood==FaceMood.Joy?.019f*s:.01f*s,Mathf.PI*1.12f,Mathf.PI*.76f,Ink);if(mood==FaceMood.Regal)Stroke(m,Local(mouth,.02f*s,-.014f*s),Local(mouth,.062f*s,.005f*s),.009f*s,Ink);}
        }

        private void Crown(VertexHelper m, Vector2 p, float r, float t) {
            // Passes run from the largest size down, so the faint purple halos at 1.24r and 1.12r
            // sit behind the solid lilac crown.
            for(int pass=2;pass>=0;pass--){float rr=r*(1+pass*.12f);Color fill=pass==0?Lilac:Alpha(Purple,pass==1?.16f:.06f);Polygon(m,new[]{Local(p,-rr,-rr*.26f),Local(p,-rr*.7f,rr*.16f),Local(p,rr*.7f,rr*.16f),Local(p,rr,-rr*.26f)},fill);
                // left prong
                Polygon(m,new[]{Local(p,-rr,-rr*.26f),Local(p,-rr*1.17f,rr*.68f),Local(p,-rr*.45f,rr*.16f)},fill);
                // The centre prong rises to the full radius.
                Polygon(m,new[]{Local(p,-rr*.45f,rr*.16f),Local(p,0,rr),Local(p,rr*.45f,rr*.16f)},fill);
                Polygon(m,new[]{Local(p,rr*.45f,rr*.16f),Local(p,rr*1.17f,rr*.68f),Local(p,rr,-rr*.26f)},fill);}
            // The band line and the jewel are drawn once, after all passes, so they stay on top.
            Segment(m,p.x-r*aspect,p.y-r*.18f,p.x+r*aspect,p.y-r*.18f,r*.1f,Paper);
            Diamond(m,p.x,p.y+r*.13f,r*.11f,Mathf.PI/4,Ink);
        }
    }
}
