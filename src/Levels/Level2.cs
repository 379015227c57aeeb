namespace RuckingenurTwo.Levels
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using SdlDotNet.Audio;
	using SdlDotNet.Graphics;

	/// <summary>
	/// Authorization Chip Level
	/// </summary>
	internal class Level2 : Level
	{
		/// <summary>
		/// These indices double as keys into testPoints and as slots in pulseStates, which has five
		/// entries, so every value must stay within 0..4.
		/// </summary>
		private const int TP_DRIVER = 0;
		private const int TP_SER_FINGERPRINT = 1;
		private const int TP_TRIGGER = 2;
		private const int TP_DBG_GUNCHIP = 3;
		private const int TP_WRITELOCK = 4;

		private SdlDotNet.Audio.Sound sndChargeUp = new SdlDotNet.Audio.Sound("sounds/level2-turnon.wav");
		private SdlDotNet.Audio.Sound sndChargeDown = new SdlDotNet.Audio.Sound("sounds/level2-turnoff.wav");
		private SdlDotNet.Audio.Sound sndTrigger = new SdlDotNet.Audio.Sound("sounds/level2-trigger.wav");
		private SdlDotNet.Audio.Sound sndMeterBeep = new SdlDotNet.Audio.Sound("sounds/meter-beep.wav");
		private SdlDotNet.Audio.Sound sndFire = new SdlDotNet.Audio.Sound("sounds/level2-fire.wav");

		private Surface texBkg;
		private Surface texBkgHighlight;
		private Surface texTrigger;
		private Surface texLEDRed;
		private Surface texGlow;

		private Dictionary<int, Point> testPoints;

		/// <summary>
		/// Only a High state is treated as driving a pin. Low and Floating both read as 0 V.
		/// </summary>
		private PinState[] pulseStates = new PinState[5];

		private float winCountdown = -1;
		private float ledCountdown = -1;
		private bool gunLocked = true;
		private bool triggerDown;
		private bool fireSoundLock;

		/// <summary>
		/// Fixed order: 0..2 are KEY0..KEY2 and 3 is KEYSWAP. SetPulse, CheckCode and WriteSerial
		/// all address these by index.
		/// </summary>
		private List<Register> dbgGunChip;

		private ClickRegion[] actionHitList = new ClickRegion[] {
			new ClickRegion(new Rectangle(628, 305, 54, 87), "trigger"),
			new ClickRegion(new Rectangle(389, 226, 84, 125), "thumbprint"),
			new ClickRegion(new Rectangle(473, 111, 89, 76), "ds-irf20"),
			new ClickRegion(new Rectangle(661, 106, 69, 103), "ds-gegrc")
		};

		/// <summary>
		/// Instanciate a new Level 2.
		/// </summary>
		public Level2()
			: base()
		{
			this.texBkg = new Surface("images/level2.png").Convert();
			this.texBkgHighlight = new Surface("images/level2-highlight.png").Convert();
			this.texTrigger = new Surface("images/level2-trigger.png");
			this.texLEDRed = new Surface("images/led-red.png");
			this.texGlow = new Surface("images/level2-glow.png");

			for (int i = 0; i < 5; i++)
			{
				this.pulseStates[i] = PinState.Floating;
			}

			this.testPoints = new Dictionary<int, Point>();
			this.testPoints[TP_DRIVER] = new Point(634, 124);
			this.testPoints[TP_SER_FINGERPRINT] = new Point(634, 148);
			this.testPoints[TP_TRIGGER] = new Point(634, 172);
			this.testPoints[TP_DBG_GUNCHIP] = new Point(750, 172);
			this.testPoints[TP_WRITELOCK] = new Point(750, 196);

			this.dbgGunChip = new List<Register>();
			this.dbgGunChip.Add(new Register(RegAccess.Read, "KEY0", "689E4DD6"));
			this.dbgGunChip.Add(new Register(RegAccess.Read, "KEY1", "DA4104A6"));
			this.dbgGunChip.Add(new Register(RegAccess.Read, "KEY2", "2F65177E"));
			this.dbgGunChip.Add(new Register(RegAccess.Read, "KEYSWAP", "00000000"));
		}

		/// <summary>
		/// Get the table of test points for this level.
		/// </summary>
		public override Dictionary<int, Point> TestPoints
		{
			get { return this.testPoints; }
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
				// A "ds-" hit carries the datasheet name after the prefix, e.g. "ds-irf20" opens
				// "irf20".
				if (hitValue.Length > 3 && hitValue.Substring(0, 3) == "ds-")
				{
					this.OnShowDatasheet(new ShowDatasheetEventArgs(hitValue.Substring(3)));
				}
				else
				{
					switch (hitValue)
					{
						case "trigger":
							this.triggerDown = true;
							this.sndTrigger.Play();
							break;
						case "thumbprint":
							string code = "A1F287D0";
							// Each character is both reported as serial output and fed through
							// WriteSerial. KEYSWAP therefore shifts in one hex digit per character
							// and holds the whole code after all eight.
							foreach (char c in code)
							{
								this.OnDataOutput(new DataEventArgs(DataType.Serial, TP_SER_FINGERPRINT, "" + c));
								this.WriteSerial(TP_SER_FINGERPRINT, "" + c);
								// Restarted on every character, so the LED stays lit for 0.5 s
								// after the last one.
								this.ledCountdown = 0.5f;
								this.sndMeterBeep.Play();
							}
							break;
						default:
							break;
					}
				}
			}
			else
			{
				// A click on no region clears the datasheet view.
				this.OnShowDatasheet(new ShowDatasheetEventArgs("none"));
			}
		}

		/// <summary>
		/// The mouse button has been released.
		/// </summary>
		public override void MouseUp()
		{
			this.triggerDown = false;
		}

		/// <summary>
		/// Read the voltage on a test point.
		/// </summary>
		/// <param name="point">The test point to read.</param>
		public override float ReadVoltage(int point)
		{
			switch (point)
			{
				case TP_DRIVER:
					// When unlocked, the driver reads 400 V with the trigger held and 150 V
					// otherwise. Update's 250 V threshold sits between the two to detect firing.
					if (!this.gunLocked)
					{
						return this.ReadVoltage(TP_TRIGGER) > 2.5 ? 400 : 150;
					}
					else
					{
						return this.pulseStates[TP_DRIVER] == PinState.High ? 5 : 0;
					}
				case TP_SER_FINGERPRINT:
					return 0;
				case TP_TRIGGER:
					return this.triggerDown || this.pulseStates[TP_TRIGGER] == PinState.High ? 5 : 0;
				case TP_DBG_GUNCHIP:
					return 0;
				case TP_WRITELOCK:
					return this.pulseStates[TP_WRITELOCK] == PinState.High ? 5 : 0;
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
			// point is not range-checked, so it must be 0..4.
			this.pulseStates[point] = state;

			// Handle gun chip write lock.
			if (point == TP_WRITELOCK)
			{
				// Only High opens KEY0..KEY2 for writing. Low and Floating both restore read-only.
				// KEYSWAP's access is never changed here.
				if (state == PinState.High)
				{
					this.dbgGunChip[0].Access = RegAccess.Full;
					this.dbgGunChip[1].Access = RegAccess.Full;
					this.dbgGunChip[2].Access = RegAccess.Full;
				}
				else
				{
					this.dbgGunChip[0].Access = RegAccess.Read;
					this.dbgGunChip[1].Access = RegAccess.Read;
					this.dbgGunChip[2].Access = RegAccess.Read;
				}
			}
		}

		/// <summary>
		/// Check if the gun is locked or release the power to power it up.
		/// </summary>
		private void CheckCode()
		{
			// The gun unlocks when KEYSWAP matches any one of the three keys. The sounds play only
			// on a change of state, not on every check.
			if (this.dbgGunChip[3].Value == this.dbgGunChip[0].Value ||
				this.dbgGunChip[3].Value == this.dbgGunChip[1].Value ||
				this.dbgGunChip[3].Value == this.dbgGunChip[2].Value)
			{
				if (this.gunLocked)
				{
					this.sndChargeUp.Play();
				}
				this.gunLocked = false;
			}
			else
			{
				if (!this.gunLocked)
				{
					this.sndChargeDown.Play();
				}
				this.gunLocked = true;
			}
		}

		/// <summary>
		/// Read debug registers on a test point.
		/// </summary>
		/// <param name="point">The test point to read debug registers from.</param>
		public override List<Register> ReadDebug(int point)
		{
			switch (point)
			{
				case TP_DBG_GUNCHIP:
					return this.dbgGunChip;
			}
			return null;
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
				case TP_DBG_GUNCHIP:
					// register is not range-checked and must be 0..3. Any debug write then clears
					// KEYSWAP, so a partly shifted-in code has to be entered again.
					this.WriteRegister(this.dbgGunChip[register], data);
					this.dbgGunChip[3].Value = "00000000"; // Key Swap - set to empty.
					this.CheckCode();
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
			switch (point)
			{
				case TP_SER_FINGERPRINT:
					// Expects a single character. A hex digit is shifted into KEYSWAP from the
					// right and the oldest digit drops off, e.g. "00000000" then 'a' gives
					// "0000000A".
					if ("0123456789ABCDEF".Contains(data.ToUpper()))
					{
						this.dbgGunChip[3].Value = this.dbgGunChip[3].Value.Substring(1, 7) + data.ToUpper();
					}
					// Runs even for non-hex input, so the lock state always reflects the current
					// KEYSWAP.
					this.CheckCode();
					// Winning needs both conditions: KEYSWAP matches a key, which unlocks the gun,
					// and KEYSWAP equals the thumbprint code.
					if (!this.gunLocked)
					{
						if (this.dbgGunChip[3].Value == "A1F287D0")
						{
							this.winCountdown = 0.7f;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Update this Level instance during frame generation.
		/// </summary>
		/// <param name="timeDelta">A timeDelta from the last update.</param>
		public override void Update(float timeDelta)
		{
			// -1 marks the countdown as inactive.
			if (this.ledCountdown != -1)
			{
				this.ledCountdown -= timeDelta;
				if (this.ledCountdown < 0)
				{
					this.ledCountdown = -1;
				}
			}

			// Countdown and win the level.
			if (this.winCountdown != -1)
			{
				this.winCountdown -= timeDelta;
				if (this.winCountdown < 0)
				{
					this.OnLevelWon();
				}
			}

			// Is gun being charged?
			if (this.ReadVoltage(TP_DRIVER) > 250 && !this.fireSoundLock)
			{
				this.fireSoundLock = true;
				this.sndFire.Play();
			}

			// Is gun no longer being charged?
			if (this.ReadVoltage(TP_DRIVER) < 250 && this.fireSoundLock)
			{
				this.fireSoundLock = false;
			}
		}

		/// <summary>
		/// Draw a frame. An exception from the UI can be thrown on the first one, so keep logic out of here.
		/// </summary>
		/// <param name="texScreen">The main game window to render onto.</param>
		/// <param name="highlightClickRegions">True to highlight clickable regions, false for normal rendering.</param>
		public override void Draw(Surface texScreen, bool highlightClickRegions)
		{
			// Highlight mode draws only the highlight image, hiding glow, trigger and LED.
			if (highlightClickRegions)
			{
				texScreen.Blit(this.texBkgHighlight);
			}
			else
			{
				// Background.
				texScreen.Blit(this.texBkg);

				// Gun is on.
				if (!this.gunLocked)
				{
					texScreen.Blit(this.texGlow);
				}

				// Trigger is down.
				if (this.triggerDown)
				{
					texScreen.Blit(this.texTrigger, new Point(558, 308));
				}

				// LEDs.
				if (this.ledCountdown != -1)
				{
					texScreen.Blit(this.texLEDRed, new Point(394, 238));
				}
			}
		}
	}
}
