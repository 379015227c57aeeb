namespace RuckingenurTwo.Levels
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using SdlDotNet.Audio;
	using SdlDotNet.Graphics;

	/// <summary>
	/// Nuke Radar Console
	/// </summary>
	class Level4 : Level
	{
		private SdlDotNet.Audio.Sound sndError = new SdlDotNet.Audio.Sound("sounds/level1-error.wav");
		private SdlDotNet.Audio.Sound sndExplode = new SdlDotNet.Audio.Sound("sounds/level4-explode.wav");
		private SdlDotNet.Audio.Sound sndBeep = new SdlDotNet.Audio.Sound("sounds/meter-beep.wav");

		private Surface texBkg;
		private Surface texExplosion;
		private Surface texLEDRed;
		private Surface[] texSegments = new Surface[10];

		private Dictionary<int, Point> testPoints;

		private const int TP_DBG_TIMER = 0;
		private const int TP_HEARTBEAT = 1;
		private const int TP_DBG_DMC = 2;
		private const int TP_DETONATE = 3;

		/// <summary>
		/// Indices are the TP_ constants. Only HEARTBEAT and DETONATE are set to Floating. The rest
		/// keep the enum's default.
		/// </summary>
		private PinState[] pulseStates = new PinState[6];

		private float winCountdown = -1;
		private float loseCountdown = -1;
		/// <summary>
		/// Shown as two 7-segment digits, so it must stay within 0..99.
		/// </summary>
		private int timer = 99;
		private float secondCount = 0;
		private int dmcCounter = 10000;
		private bool dmcHigh = false;
		private bool dmcBeep = false;
		private string challenge = "";
		private string response = "";

		/// <summary>
		/// Paired by index with responseKeys. Both arrays must hold at least 8 entries for
		/// Random.Next(0, 8).
		/// </summary>
		private string[] challengeKeys =
			new string[] {
				"3D615138", "72C24492", "859702C5", "6365E3B2",
				"25613237", "28747075", "3F2A7129", "6B435E5A"
			};
		private string[] responseKeys =
			new string[] {
				"42743954", "95B2F725", "E3D6A5E2", "77263537",
				"C27704E3", "59237120", "6132615D", "704D5133"
			};

		private List<Register> dbgTimer;
		private List<Register> dbgDMC;

		private ClickRegion[] actionHitList = new ClickRegion[] {
			new ClickRegion(new Rectangle(211, 305, 222, 72), "ds-32k"),
			new ClickRegion(new Rectangle(549, 222, 71, 79), "ds-gedet"),
			new ClickRegion(new Rectangle(549, 340, 71, 100), "ds-unknown")
		};

		/// <summary>
		/// Instanciate a new Level 4.
		/// </summary>
		public Level4()
			: base()
		{
			this.texBkg = new Surface("images/level4.png").Convert();
			this.texExplosion = new Surface("images/explosion.png").Convert();
			this.texLEDRed = new Surface("images/led-red.png");
			for (int i = 0; i < 10; i++)
			{
				this.texSegments[i] = new Surface("images/7seg-" + i + ".png").Convert();
			}

			this.testPoints = new Dictionary<int, Point>();
			this.testPoints[TP_DBG_TIMER] = new Point(294, 420);
			this.testPoints[TP_HEARTBEAT] = new Point(422, 436);
			this.testPoints[TP_DBG_DMC] = new Point(498, 404);
			this.testPoints[TP_DETONATE] = new Point(510, 288);
			this.pulseStates[TP_HEARTBEAT] = PinState.Floating;
			this.pulseStates[TP_DETONATE] = PinState.Floating;

			this.dbgTimer = new List<Register>();
			this.dbgTimer.Add(new Register(RegAccess.Read, "TIMER", "00000099"));
			this.dbgTimer.Add(new Register(RegAccess.Write, "RESET", "00000000"));
			this.dbgTimer.Add(new Register(RegAccess.Full, "ENABLE", "00000001"));

			this.dbgDMC = new List<Register>();
			this.dbgDMC.Add(new Register(RegAccess.Read, "CHALNGE", "00000000"));
			this.dbgDMC.Add(new Register(RegAccess.Write, "RESPONS", "00000000"));
			this.dbgDMC.Add(new Register(RegAccess.Read, "FAIL", "00000000"));
		}

		/// <summary>
		/// Get the table of test points for this level.
		/// </summary>
		public override Dictionary<int, Point> TestPoints
		{
			get { return this.testPoints; }
		}

		/// <summary>
		/// Set off the detonation sequence and explosions.
		/// </summary>
		public void ExplodeAndLose()
		{
			// Runs only once: later calls are ignored while the lose countdown is active.
			if (this.loseCountdown == -1)
			{
				this.sndExplode.Play();
				this.loseCountdown = 1.5f;
			}
		}

		/// <summary>
		/// A mouse button has been depressed.
		/// </summary>
		/// <param name="position">The location of the mouse on screen.</param>
		public override void MouseDown(Point position)
		{
			string hitValue = ClickRegion.HitTest(this.actionHitList, position);
			if (hitValue != null)
			{
				if (hitValue.Length > 3 && hitValue.Substring(0, 3) == "ds-")
				{
					this.OnShowDatasheet(new ShowDatasheetEventArgs(hitValue.Substring(3)));
				}
			}
			else
			{
				this.OnShowDatasheet(new ShowDatasheetEventArgs("none"));
			}
		}

		/// <summary>
		/// The mouse button has been released.
		/// </summary>
		public override void MouseUp()
		{
		}

		/// <summary>
		/// Read the voltage on a test point.
		/// </summary>
		/// <param name="point">The test point to read.</param>
		public override float ReadVoltage(int point)
		{
			switch (point)
			{
				case TP_DETONATE:
					switch (this.pulseStates[TP_DETONATE])
					{
						case PinState.High:
							return 5;
						case PinState.Floating:
							// A floating detonator sits at 2.5 V until either the timer or the DMC
							// counter reaches 0, then it reads 5 V. Update treats any reading away
							// from 2.5 V as detonation, so driving the pin High or Low also
							// explodes.
							if (this.timer != 0 && this.dmcCounter != 0)
							{
								return 2.5f;
							}
							else
							{
								return 5;
							}
						case PinState.Low:
							return 0;
					}
					break;
				case TP_HEARTBEAT:
					switch (this.pulseStates[TP_HEARTBEAT])
					{
						case PinState.High:
							return 5;
						case PinState.Floating:
							// While ENABLE is nonzero, the floating heartbeat is high from 0.4 s
							// to 0.7 s of each second.
							return (this.secondCount > 0.4 && this.secondCount < 0.7 && this.dbgTimer[2].Value != "00000000") ? 5 : 0;
						case PinState.Low:
							return 0;
					}
					break;
			}
			return 0;
		}

		/// <summary>
		/// Generate a pulse (high, low or floating) on a test point.
		/// </summary>
		/// <param name="point">The test point to affect.</param>
		/// <param name="state">The state of the pulse to set.</param>
		public override void SetPulse(int point, PinState state)
		{
			this.pulseStates[point] = state;
		}

		/// <summary>
		/// Read debug registers on a test point.
		/// </summary>
		/// <param name="point">The test point to read debug registers from.</param>
		public override List<Register> ReadDebug(int point)
		{
			switch (point)
			{
				case TP_DBG_TIMER:
					this.dbgTimer[0].Value = String.Format("{0:00000000}", this.timer);
					return this.dbgTimer;
				case TP_DBG_DMC:
					this.dbgDMC[2].Value = String.Format("{0:00000000}", this.dmcCounter);
					return this.dbgDMC;
			}
			return null;
		}

		/// <summary>
		/// Enter the computed response key into the game.
		/// </summary>
		/// <param name="value">The value to enter into the level.</param>
		public void EnterResponse(string value)
		{
			// response stays empty until ENABLE is written as zeros. Any wrong value detonates at
			// once.
			if (value == this.response)
			{
				// 99999999 is the sentinel that stops the DMC countdown in Update.
				this.dmcCounter = 99999999;
				this.winCountdown = 0.7f;
			}
			else
			{
				this.ExplodeAndLose();
			}
		}

		/// <summary>
		/// Write debug registers on a test point.
		/// </summary>
		/// <param name="point">The test point to write debug registers to.</param>
		/// <param name="register">The level debug register to write (0-based).</param>
		/// <param name="data">The hexadecimal data being written.</param>
		public override void WriteDebug(int point, int register, string data)
		{
			switch (point)
			{
				case TP_DBG_TIMER:
					this.WriteRegister(this.dbgTimer[register], data);
					if (register == 1)
					{
						// Any write to RESET reloads the timer, whatever the data.
						this.timer = 99;
					}
					if (register == 2)
					{
						// Writing zeros to ENABLE stops the debug clock and heartbeat, and issues
						// a random challenge. Any other value clears CHALNGE.
						if (data == "00000000")
						{
							int choice = new Random().Next(0, 8);
							this.challenge = this.challengeKeys[choice];
							this.response = this.responseKeys[choice];
							this.dbgDMC[0].Value = this.challenge;
						}
						else
						{
							this.dbgDMC[0].Value = "00000000";
						}
					}
					break;
				case TP_DBG_DMC:
					this.WriteRegister(this.dbgDMC[register], data);
					if (register == 1)
					{
						this.EnterResponse(data);
					}
					break;
			}
		}

		/// <summary>
		/// Write to a serial interface on a test point.
		/// </summary>
		/// <param name="point">The test point to write to.</param>
		/// <param name="data">The data to write.</param>
		public override void WriteSerial(int point, string data)
		{
		}

		/// <summary>
		/// Update this Level instance during frame generation.
		/// </summary>
		/// <param name="timeDelta">A timeDelta from the last update.</param>
		public override void Update(float timeDelta)
		{
			// Countdown and win the level.
			if (this.winCountdown != -1)
			{
				this.winCountdown -= timeDelta;
				if (this.winCountdown < 0)
				{
					this.OnLevelWon();
				}
			}

			// Countdown and lose the level.
			if (this.loseCountdown != -1)
			{
				this.loseCountdown -= timeDelta;
				if (this.loseCountdown < 0)
				{
					this.OnLevelLost();
				}
			}

			// DMC Countdown.
			if (this.dmcCounter != 99999999)
			{
				// Counts down about 850 per second, truncated each frame; at 60 fps that is 14 per
				// frame.
				this.dmcCounter -= (int)(timeDelta * 850);
				if (this.dmcCounter < 0)
				{
					this.dmcCounter = 0;
				}

				// Beeps once each time the counter enters the upper 200 of a thousand, but only
				// once it has fallen below 8900.
				if (!this.dmcBeep && (this.dmcCounter % 1000) > 800)
				{
					this.dmcBeep = true;
					if (this.dmcCounter < 8900)
					{
						this.sndError.Play();
					}
				}
				if (this.dmcBeep && (this.dmcCounter % 1000) < 800)
				{
					this.dmcBeep = false;
				}

				if (this.dmcHigh && this.ReadVoltage(TP_HEARTBEAT) < 2.5)
				{
					this.dmcHigh = false;
				}
				// Each rising heartbeat edge reloads the counter to 9999. Without regular
				// heartbeats it runs down to 0 and the detonator goes high.
				if (!this.dmcHigh && this.ReadVoltage(TP_HEARTBEAT) > 2.5)
				{
					this.dmcHigh = true;
					this.dmcCounter = 9999;
				}
			}

			// Debug clock.
			if (this.dbgTimer[2].Value != "00000000")
			{
				// Hearbeat trigger.
				this.secondCount += timeDelta;
				if (this.secondCount > 1.0)
				{
					// Wrap around.
					this.secondCount -= 1;

					if (this.timer > 0)
					{
						this.timer--;
					}

					// Beeps at the end.
					if (this.timer < 10)
					{
						this.sndBeep.Play();
					}
				}
			}

			// Detonation.
			if (Math.Abs(this.ReadVoltage(TP_DETONATE) - 2.5) > 0.1)
			{
				this.ExplodeAndLose();
			}
		}

		/// <summary>
		/// Draw a frame. An exception from the UI can be thrown on the first one, so keep logic out of here.
		/// </summary>
		/// <param name="texScreen">The main game window to render onto.</param>
		/// <param name="highlightClickRegions">True to highlight clickable regions, false for normal rendering.</param>
		public override void Draw(Surface texScreen, bool highlightClickRegions)
		{
			// Background.
			texScreen.Blit(this.texBkg);

			// DMC light.
			if (this.dmcCounter % 1000 > 800 && this.dmcCounter < 8500)
			{
				texScreen.Blit(this.texLEDRed, new Point(604, 358));
			}

			// Draw timer.
			texScreen.Blit(this.texSegments[this.timer / 10], new Point(252, 188));
			texScreen.Blit(this.texSegments[this.timer % 10], new Point(316, 188));
		}

		/// <summary>
		/// Draw final non-redactable items.
		/// </summary>
		/// <param name="texScreen">The main game window to render onto.</param>
		public override void DrawFinal(Surface texScreen)
		{
			// Draw explosions.
			if (this.loseCountdown != -1)
			{
				// Drawn in DrawFinal so the explosion covers everything else drawn for the frame.
				texScreen.Blit(this.texExplosion);
			}
		}
	}
}
