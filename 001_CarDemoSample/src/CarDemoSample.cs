/*
 * Builds three menu panels of the car demo's 2D interface: the main menu, a location picker and a
 * volume options screen. Panels do not hold references to each other. Each handler looks up its
 * target in the GameWorld singleton by name ("plane_menu", "plane_location", "plane_track_A" and
 * so on), shows it and hides itself. The panels share state through CarDemo.GameDefinition, which
 * holds the per-level enable flags, and CarDemo.GameOptions, which holds the volume levels. A Mode
 * string of "race" or "training" travels from the main menu to the location panel and then on to
 * the chosen track panel. At each hop the code sets Mode, then calls UpdateButtonStates, then
 * calls Show, so the panel appears with current data.
 */
using System;
using System.Drawing;
using Engine;
using Engine.Util;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;

namespace CarDemoSample
{
	#region class PlaneLocation

	/// <summary>
	/// Panel with four location buttons in a 2x2 grid plus a back button; forwards its Mode to the
	/// track panel of the chosen location.
	/// </summary>
	public class PlaneLocation : Plane2D
	{
		/// <summary>
		/// Set by PlaneMenu before this panel is shown and copied unchanged into the track panel
		/// when a location is clicked.
		/// </summary>
		private string mode;
		public string Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		private Color normalColor = Color.FromArgb( 153, 255, 255, 255 );
		private Color overColor = Color.FromArgb( 255, 255, 255, 255 );
		private Color pressedColor = Color.FromArgb( 153, 0, 0, 0 );
		private Color disabledColor = Color.FromArgb( 38, 255, 255, 255 );

		// constructor
		public PlaneLocation( string name, string textureFile )
			: base( name, textureFile )
		{
			// Size must be set before the children are placed, because the title and back button
			// positions are computed from Size.Width and Size.Height.
			this.Size = new Size( 380, 410 );

			// locations_title
			Graph2D locationsTitle = new Graph2D( "locations_title", "data\\gui\\TIT_Locations.dds" );
			// Centres the title horizontally: with a 200 pixel wide texture the x is (380 - 200) *
			// 0.5 = 90, and the cast truncates any half pixel.
			locationsTitle.Position = new Point( (int)( ( this.Size.Width - locationsTitle.Size.Width ) * 0.5f ), 1 );
			this.AddChild( locationsTitle );

			// A
			Button2D button = new Button2D( "A", "data\\gui\\locationA.dds" );
			// The button names "A" to "D" matter: the click handler builds the track panel name
			// from them, and UpdateButtonStates finds the buttons by these names through GetChild.
			button.Position = new Point( 40, 60 );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( LocationClickedEventHandler );

			// B
			button = new Button2D( "B", "data\\gui\\locationB.dds" );
			button.Position = new Point( 200, 60 );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( LocationClickedEventHandler );

			// C
			button = new Button2D( "C", "data\\gui\\locationC.dds" );
			button.Position = new Point( 40, 210 );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( LocationClickedEventHandler );

			// D
			button = new Button2D( "D", "data\\gui\\locationD.dds" );
			button.Position = new Point( 200, 210 );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( LocationClickedEventHandler );

			// back
			button = new Button2D( "race", "data\\gui\\BT_back.dds" );
			// The back button is centred by its own width and sits 20 pixels above the bottom edge.
			button.Position = new Point( (int)( ( this.Size.Width - button.Size.Width ) * 0.5f ), this.Size.Height - button.Size.Height - 20 );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( BackClickedEventHandler );

			// Sets the initial enabled states from the game definition; PlaneMenu calls this again
			// before each Show, so flags changed later are picked up.
			UpdateButtonStates();
		}

		// clicked eventhandler
		private void LocationClickedEventHandler( object sender, EventArgs e )
		{
			( GameWorld.Instance().GetObject2D( "plane_track_" + ( sender as Object2D ).Name ) as PlaneTrack ).Mode = Mode;
			( GameWorld.Instance().GetObject2D( "plane_track_" + ( sender as Object2D ).Name ) as PlaneTrack ).UpdateButtonStates();
			( GameWorld.Instance().GetObject2D( "plane_track_" + ( sender as Object2D ).Name ) as Plane2D ).Show();
			// The three lines above look up the track panel named "plane_track_" plus the clicked
			// button's name, so clicking B targets "plane_track_B". They copy Mode into it,
			// refresh its buttons and show it, and this panel then hides itself.
			Hide();
		}

		/// <summary>
		/// Returns to the main menu. Unlike the location handler, it hides this panel before
		/// showing the target.
		/// </summary>
		private void BackClickedEventHandler( object sender, EventArgs e )
		{
			Hide();
			( GameWorld.Instance().GetObject2D( "plane_menu" ) as Plane2D ).Show();
		}

		/// <summary>
		/// Enables or disables each location button from four level flags under /game/levels. A
		/// location is disabled only when all four of its levels (for example A1 to A4) have enable
		/// equal to 0. If any one of them is nonzero, the button returns to Normal.
		/// </summary>
		public void UpdateButtonStates()
		{
			// Example: A1 = 0 and A2 = 1 makes the && chain false, so button A becomes Normal; it
			// is Disabled only when A1, A2, A3 and A4 are all 0.
			if( CarDemo.GameDefinition.GetInt( "/game/levels/A1/enable" ) == 0 && CarDemo.GameDefinition.GetInt( "/game/levels/A2/enable" ) == 0 && CarDemo.GameDefinition.GetInt( "/game/levels/A3/enable" ) == 0 && CarDemo.GameDefinition.GetInt( "/game/levels/A4/enable" ) == 0 )
				( GetChild( "A" ) as Button2D ).State = ButtonState.Disabled;
			else
				( GetChild( "A" ) as Button2D ).State = ButtonState.Normal;

			if( CarDemo.GameDefinition.GetInt( "/game/levels/B1/enable" ) == 0 && CarDemo.GameDefinition.GetInt( "/game/levels/B2/enable" ) == 0 && CarDemo.GameDefinition.GetInt( "/game/levels/B3/enable" ) == 0 && CarDemo.GameDefinition.GetInt( "/game/levels/B4/enable" ) == 0 )
				( GetChild( "B" ) as Button2D ).State = ButtonState.Disabled;
			else
				( GetChild( "B" ) as Button2D ).State = ButtonState.Normal;

			if( CarDemo.GameDefinition.GetInt( "/game/levels/C1/enable" ) == 0 && CarDemo.GameDefinition.GetInt( "/game/levels/C2/enable" ) == 0 && CarDemo.GameDefinition.GetInt( "/game/levels/C3/enable" ) == 0 && CarDemo.GameDefinition.GetInt( "/game/levels/C4/enable" ) == 0 )
				( GetChild( "C" ) as Button2D ).State = ButtonState.Disabled;
			else
				( GetChild( "C" ) as Button2D ).State = ButtonState.Normal;

			if( CarDemo.GameDefinition.GetInt( "/game/levels/D1/enable" ) == 0 && CarDemo.GameDefinition.GetInt( "/game/levels/D2/enable" ) == 0 && CarDemo.GameDefinition.GetInt( "/game/levels/D3/enable" ) == 0 && CarDemo.GameDefinition.GetInt( "/game/levels/D4/enable" ) == 0 )
				( GetChild( "D" ) as Button2D ).State = ButtonState.Disabled;
			else
				( GetChild( "D" ) as Button2D ).State = ButtonState.Normal;
		}
	}

	#endregion

	#region class PlaneMenu

	/// <summary>
	/// Main menu panel with race, training, options, help, credits, exit and back buttons. It
	/// pauses the game when it opens over gameplay, and its back button resumes play.
	/// </summary>
	public class PlaneMenu : Plane2D
	{
		private Color normalColor = Color.FromArgb( 153, 255, 255, 255 );
		private Color overColor = Color.FromArgb( 255, 255, 255, 255 );
		private Color pressedColor = Color.FromArgb( 153, 0, 0, 0 );
		private Color disabledColor = Color.FromArgb( 38, 255, 255, 255 );

		// constructor
		public PlaneMenu( string name, string textureFile )
			: base( name, textureFile )
		{
			// The Activating handler runs each time the menu becomes active, which refreshes the
			// back button state and the pause flag on every opening.
			Activating += new EventHandler( ActivatingEventHandler );
			Deactivated += new EventHandler( DeactivatedEventHandler );

			this.Size = new Size( 512, 512 );

			// menu title
			Graph2D menuTitle = new Graph2D( "menu_title", "data\\gui\\TIT_carts.dds" );
			// Scale factor applied to the title and to every button: a 100x40 texture becomes
			// 120x48, with the int casts truncating fractions.
			float k = 1.2f;
			menuTitle.Size = new Size( (int)( menuTitle.Size.Width * k ), (int)( menuTitle.Size.Height * k ) );
			// Centred on the 512 pixel panel, then moved 17 pixels left and 5 pixels above the
			// panel's top edge.
			menuTitle.Position = new Point( (int)( ( this.Size.Width - menuTitle.Size.Width ) * 0.5f ) - 17, -5 );
			this.AddChild( menuTitle );

			Button2D button;

			// Row i sits at top + spacing*i = 85 + 50*i, so the sixth row is at 335. Every button
			// is shifted d pixels left of centre.
			int top = 85;
			int spacing = 50;
			int i = 0;
			int d = 24;

			// race
			button = new Button2D( "race", "data\\gui\\BT_race.dds" );
			button.Size = new Size( (int)( button.Size.Width * k ), (int)( button.Size.Height * k ) );
			// The post-increment gives race row 0 at y = 85 and leaves i at 1 for the next button,
			// so button order here fixes the vertical order.
			button.Position = new Point( (int)( ( this.Size.Width - button.Size.Width ) * 0.5f ) - d, top + spacing * i++ );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( RaceClickedEventHandler );
			// training
			button = new Button2D( "trening", "data\\gui\\BT_training.dds" );
			button.Size = new Size( (int)( button.Size.Width * k ), (int)( button.Size.Height * k ) );
			button.Position = new Point( (int)( ( this.Size.Width - button.Size.Width ) * 0.5f ) - d, top + spacing * i++ );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( TreningClickedEventHandler );

			// options
			button = new Button2D( "options", "data\\gui\\BT_options.dds" );
			button.Size = new Size( (int)( button.Size.Width * k ), (int)( button.Size.Height * k ) );
			button.Position = new Point( (int)( ( this.Size.Width - button.Size.Width ) * 0.5f ) - d, top + spacing * i++ );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( OptionsClickedEventHandler );

			// help
			button = new Button2D( "help", "data\\gui\\BT_help.dds" );
			button.Size = new Size( (int)( button.Size.Width * k ), (int)( button.Size.Height * k ) );
			button.Position = new Point( (int)( ( this.Size.Width - button.Size.Width ) * 0.5f ) - d, top + spacing * i++ );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( HelpClickedEventHandler );

			// credits
			button = new Button2D( "credits", "data\\gui\\BT_credits.dds" );
			button.Size = new Size( (int)( button.Size.Width * k ), (int)( button.Size.Height * k ) );
			button.Position = new Point( (int)( ( this.Size.Width - button.Size.Width ) * 0.5f ) - d, top + spacing * i++ );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( CreditsClickedEventHandler );

			// exit
			button = new Button2D( "exit", "data\\gui\\BT_exit.dds" );
			button.Size = new Size( (int)( button.Size.Width * k ), (int)( button.Size.Height * k ) );
			button.Position = new Point( (int)( ( this.Size.Width - button.Size.Width ) * 0.5f ) - d, top + spacing * i++ );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( ExitClickedEventHandler );

			// back
			button = new Button2D( "back", "data\\gui\\BT_backtogame.dds" );
			button.Size = new Size( (int)( button.Size.Width * k ), (int)( button.Size.Height * k ) );
			// By this point i is 6, so back sits at 20 + 85 + 50 * 6 = 405, 20 pixels lower than
			// the row pattern, which sets it apart from the other six.
			button.Position = new Point( (int)( ( this.Size.Width - button.Size.Width ) * 0.5f ) - d, 20 + top + spacing * i++ );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( BackClickedEventHandler );
		}

		// plane event handlers

		private void ActivatingEventHandler( object sender, EventArgs e )
		{
			// Back is disabled when there is nothing to return to. That covers no current logic,
			// the menu logic itself, or a race logic whose RacingInProgress is false. Any other
			// logic enables it.
			if( GameWorld.Instance().CurrentLogic == null || GameWorld.Instance().CurrentLogic is LogicMenu || ( GameWorld.Instance().CurrentLogic is LogicRace && !( GameWorld.Instance().CurrentLogic as LogicRace ).RacingInProgress ) )
				( GetChild( "back" ) as Button2D ).State = ButtonState.Disabled;
			else
				( GetChild( "back" ) as Button2D ).State = ButtonState.Normal;

			// Pauses the world whenever the menu opens over a logic that is not LogicMenu. A null
			// CurrentLogic also counts, because the is-test is false for null.
			// BackClickedEventHandler clears this pause again.
			if( !( GameWorld.Instance().CurrentLogic is LogicMenu ) )
				GameWorld.Instance().IsPause = true;
		}

		private void DeactivatedEventHandler( object sender, EventArgs e )
		{
		}

		private void RaceClickedEventHandler( object sender, EventArgs e )
		{
			// Each button handler starts with this guard and ignores the click while the menu's
			// Status equals Plane2D.OutStatus.
			Plane2D planeMenu = GameWorld.Instance().GetObject2D( "plane_menu" ) as Plane2D;
			if( planeMenu.Status == Plane2D.OutStatus )
				return;

			( GameWorld.Instance().GetObject2D( "plane_location" ) as PlaneLocation ).Mode = "race";
			( GameWorld.Instance().GetObject2D( "plane_location" ) as PlaneLocation ).UpdateButtonStates();
			( GameWorld.Instance().GetObject2D( "plane_location" ) as Plane2D ).Show();
			// The location panel gets its Mode and refreshed buttons before Show, so it appears
			// with current level flags and later passes "race" on to the track panel.
			Hide();
		}

		private void TreningClickedEventHandler( object sender, EventArgs e )
		{
			Plane2D planeMenu = GameWorld.Instance().GetObject2D( "plane_menu" ) as Plane2D;
			if( planeMenu.Status == Plane2D.OutStatus )
				return;

			( GameWorld.Instance().GetObject2D( "plane_location" ) as PlaneLocation ).Mode = "training";
			( GameWorld.Instance().GetObject2D( "plane_location" ) as PlaneLocation ).UpdateButtonStates();
			( GameWorld.Instance().GetObject2D( "plane_location" ) as Plane2D ).Show();
			// Same path as race, but the location panel receives the mode "training".
			Hide();
		}

		private void OptionsClickedEventHandler( object sender, EventArgs e )
		{
			Plane2D planeMenu = GameWorld.Instance().GetObject2D( "plane_menu" ) as Plane2D;
			if( planeMenu.Status == Plane2D.OutStatus )
				return;

			( GameWorld.Instance().GetObject2D( "plane_options" ) as Plane2D ).Show();
			// Options, help, credits and exit handlers all follow this pattern: pass the same
			// guard, show the named panel, then hide the menu.
			Hide();
		}

		private void HelpClickedEventHandler( object sender, EventArgs e )
		{
			Plane2D planeMenu = GameWorld.Instance().GetObject2D( "plane_menu" ) as Plane2D;
			if( planeMenu.Status == Plane2D.OutStatus )
				return;

			( GameWorld.Instance().GetObject2D( "plane_help" ) as Plane2D ).Show();
			Hide();
		}

		private void CreditsClickedEventHandler( object sender, EventArgs e )
		{
			Plane2D planeMenu = GameWorld.Instance().GetObject2D( "plane_menu" ) as Plane2D;
			if( planeMenu.Status == Plane2D.OutStatus )
				return;

			( GameWorld.Instance().GetObject2D( "plane_credits" ) as Plane2D ).Show();
			Hide();
		}

		private void ExitClickedEventHandler( object sender, EventArgs e )
		{
			Plane2D planeMenu = GameWorld.Instance().GetObject2D( "plane_menu" ) as Plane2D;
			if( planeMenu.Status == Plane2D.OutStatus )
				return;

			( GameWorld.Instance().GetObject2D( "plane_exit" ) as Plane2D ).Show();
			Hide();
		}

		private void BackClickedEventHandler( object sender, EventArgs e )
		{
			Plane2D planeMenu = GameWorld.Instance().GetObject2D( "plane_menu" ) as Plane2D;
			if( planeMenu.Status == Plane2D.OutStatus )
				return;

			// Clears the pause set in ActivatingEventHandler before hiding, so gameplay continues
			// once the menu is gone.
			GameWorld.Instance().IsPause = false;
			Hide();
		}
	}

	#endregion

	#region class PlaneOptions

	/// <summary>
	/// Options panel with two ten-step volume bars, one for sound effects and one for music, backed
	/// by /options/sound and /options/music in CarDemo.GameOptions. The values are saved when the
	/// panel is left through its back button.
	/// </summary>
	public class PlaneOptions : Plane2D
	{
		private Color normalColor = Color.FromArgb( 153, 255, 255, 255 );
		private Color overColor = Color.FromArgb( 255, 255, 255, 255 );
		private Color pressedColor = Color.FromArgb( 153, 0, 0, 0 );
		private Color disabledColor = Color.FromArgb( 38, 255, 255, 255 );

		/// <summary>
		/// Colours of lit and unlit bar segments; UpdateSoundBar and UpdateMusicBar switch each
		/// segment between these two.
		/// </summary>
		private Color onColor = Color.FromArgb( 200, 73, 218, 80 );
		private Color offColor = Color.FromArgb( 50, 50, 50, 50 );

		/// <summary>
		/// Each bar is ten "I" glyphs whose colour shows the level; index i stands for step i + 1.
		/// </summary>
		private Text2D[] sound = new Text2D[ 10 ];
		private Text2D[] music = new Text2D[ 10 ];
		private Text2D[] graphics = new Text2D[ 10 ];

		// constructor
		public PlaneOptions( string name, string textureFile )
			: base( name, textureFile )
		{
			Deactivated += new EventHandler( DeactivatedEventHandler );

			this.Size = new Size( 400, 300 );

			// options_title
			Graph2D optionsTitle = new Graph2D( "Options_title", "data\\gui\\TIT_Options.dds" );
			optionsTitle.Position = new Point( (int)( ( this.Size.Width - optionsTitle.Size.Width ) * 0.5f ), 1 );
			this.AddChild( optionsTitle );

			// sound
			int d = 23;
			int x = 80;
			int y = 90;
			int b = 170;
			// The label text comes from the localisation table, so its wording is not fixed in
			// code.
			Text2D text = new Text2D( "sound_text", CarDemo.Loc.GetString( "/loc/options/soundvolume" ), "Tahoma", 22, 0, FontWeight.Normal );
			text.Color = Color.FromArgb( 200, 0, 0, 0 );
			// The label sits 22 pixels above its bar, spans the full panel width and is centred by
			// DrawTextFormat.Center.
			text.Position = new Point( 0, y - 22 );
			text.Size = new Size( this.Size.Width, 22 );
			text.Format = DrawTextFormat.Center;
			this.AddChild( text );
			// A text-only button with no texture, whose arrow glyph is drawn in Impact with the
			// shared normal, over, pressed and disabled colours.
			Button2D sDown = new Button2D( "sound_down", null, "◄", "Impact", 36, 22, FontWeight.Normal );
			sDown.SetTextColors( normalColor, overColor, pressedColor, disabledColor );
			sDown.Size = new Size( 60, 36 );
			sDown.Position = new Point( x - 60, y );
			sDown.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			sDown.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( sDown );
			sDown.Clicked += new EventHandler( SoundDownClickedEventHandler );
			Button2D sUp = new Button2D( "sound_up", null, "►", "Impact", 36, 22, FontWeight.Normal );
			sUp.SetTextColors( normalColor, overColor, pressedColor, disabledColor );
			sUp.Size = new Size( 60, 36 );
			sUp.Position = new Point( x + d * 10, y );
			sUp.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			sUp.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( sUp );
			sUp.Clicked += new EventHandler( SoundUpClickedEventHandler );
			for( int i = 0; i < 10; i++ )
			{
				sound[ i ] = new Text2D( "sound_" + i, "I", "Impact", 36, 30, FontWeight.ExtraBold );
				sound[ i ].Position = new Point( x + i * d, y );
				this.AddChild( sound[ i ] );
			}

			// music
			text = new Text2D( "music_text", CarDemo.Loc.GetString( "/loc/options/musicvolume" ), "Tahoma", 22, 0, FontWeight.Normal );
			text.Color = Color.FromArgb( 200, 0, 0, 0 );
			text.Position = new Point( 0, b - 22 );
			text.Size = new Size( this.Size.Width, 22 );
			text.Format = DrawTextFormat.Center;
			this.AddChild( text );
			Button2D mDown = new Button2D( "music_down", null, "◄", "Impact", 36, 22, FontWeight.Normal );
			mDown.SetTextColors( normalColor, overColor, pressedColor, disabledColor );
			mDown.Size = new Size( 60, 36 );
			mDown.Position = new Point( x - 60, b );
			mDown.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			mDown.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( mDown );
			mDown.Clicked += new EventHandler( MusicDownClickedEventHandler );
			Button2D mUp = new Button2D( "music_up", null, "►", "Impact", 36, 22, FontWeight.Normal );
			mUp.SetTextColors( normalColor, overColor, pressedColor, disabledColor );
			mUp.Size = new Size( 60, 36 );
			mUp.Position = new Point( x + d * 10, b );
			mUp.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			mUp.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( mUp );
			mUp.Clicked += new EventHandler( MusicUpClickedEventHandler );
			for( int i = 0; i < 10; i++ )
			{
				music[ i ] = new Text2D( "music_" + i, "I", "Impact", 36, 30, FontWeight.ExtraBold );
				music[ i ].Position = new Point( x + i * d, b );
				this.AddChild( music[ i ] );
			}

			// back
			Button2D button = new Button2D( "race", "data\\gui\\BT_back.dds" );
			button.Position = new Point( (int)( ( this.Size.Width - button.Size.Width ) * 0.5f ), this.Size.Height - button.Size.Height - 20 );
			button.SoundOver = new SoundEffect( "data\\sound\\buttonover.wav" );
			button.SoundClick = new SoundEffect( "data\\sound\\buttonclick.wav" );
			this.AddChild( button );
			button.Clicked += new EventHandler( BackClickedEventHandler );

			// Colours both bars from the stored option values so the panel opens showing the
			// current levels.
			UpdateSoundBar();
			UpdateMusicBar();
		}

		// update sound bar
		private void UpdateSoundBar()
		{
			for( int i = 0; i < 10; i++ )
			{
				// Segment i is lit when i is below the level: level 3 lights segments 0, 1 and 2,
				// level 0 lights none and level 10 lights all ten.
				if( i >= CarDemo.GameOptions.GetInt( "/options/sound" ) )
					sound[ i ].Color = offColor;
				else
					sound[ i ].Color = onColor;
			}
		}

		// update music bar
		private void UpdateMusicBar()
		{
			for( int i = 0; i < 10; i++ )
			{
				if( i >= CarDemo.GameOptions.GetInt( "/options/music" ) )
					music[ i ].Color = offColor;
				else
					music[ i ].Color = onColor;
			}
		}

		// sound down eventhandler
		private void SoundDownClickedEventHandler( object sender, EventArgs e )
		{
			// Lower bound 0: at 0 nothing changes but the bar is still redrawn. Effects volume is
			// level * 0.1, so level 7 gives 0.7, and both the current and destination volume get
			// that value.
			if( CarDemo.GameOptions.GetInt( "/options/sound" ) > 0 )
			{
				CarDemo.GameOptions.SetInt( "/options/sound", CarDemo.GameOptions.GetInt( "/options/sound" ) - 1 );
				GameWorld.Instance().SoundEffectsVolume = GameWorld.Instance().SoundEffectsDestVolume = CarDemo.GameOptions.GetInt( "/options/sound" ) * 0.1f;
			}
			UpdateSoundBar();
		}

		// sound up eventhandler
		private void SoundUpClickedEventHandler( object sender, EventArgs e )
		{
			// Upper bound 10, the bar length, which keeps the effects volume at most 1.0.
			if( CarDemo.GameOptions.GetInt( "/options/sound" ) < 10 )
			{
				CarDemo.GameOptions.SetInt( "/options/sound", CarDemo.GameOptions.GetInt( "/options/sound" ) + 1 );
				GameWorld.Instance().SoundEffectsVolume = GameWorld.Instance().SoundEffectsDestVolume = CarDemo.GameOptions.GetInt( "/options/sound" ) * 0.1f;
			}
			UpdateSoundBar();
		}

		// music down eventhandler
		private void MusicDownClickedEventHandler( object sender, EventArgs e )
		{
			if( CarDemo.GameOptions.GetInt( "/options/music" ) > 0 )
			{
				CarDemo.GameOptions.SetInt( "/options/music", CarDemo.GameOptions.GetInt( "/options/music" ) - 1 );
				// Maps the music level to DirectSound volume, measured in hundredths of a decibel
				// where 0 is full level. Level 10 gives 0, level 5 gives -2500 and level 0 gives
				// -5000.
				CarDemo.MusicBackground.Volume = (int)( -5000 * ( 1f - CarDemo.GameOptions.GetInt( "/options/music" ) * 0.1f ) );
			}
			UpdateMusicBar();
		}

		// music up eventhandler
		private void MusicUpClickedEventHandler( object sender, EventArgs e )
		{
			if( CarDemo.GameOptions.GetInt( "/options/music" ) < 10 )
			{
				CarDemo.GameOptions.SetInt( "/options/music", CarDemo.GameOptions.GetInt( "/options/music" ) + 1 );
				// Same mapping after stepping up. At level 10 the guard stops further increases,
				// so the volume never rises above 0.
				CarDemo.MusicBackground.Volume = (int)( -5000 * ( 1f - CarDemo.GameOptions.GetInt( "/options/music" ) * 0.1f ) );
			}
			UpdateMusicBar();
		}

		private void BackClickedEventHandler( object sender, EventArgs e )
		{
			// Save is called only here, so arrow changes are saved when the panel is left through
			// its back button, before returning to the main menu.
			CarDemo.GameOptions.Save();
			( GameWorld.Instance().GetObject2D( "plane_menu" ) as Plane2D ).Show();
			Hide();
		}

		// plane event handlers

		private void DeactivatedEventHandler( object sender, EventArgs e )
		{
		}
	}

	#endregion
}
