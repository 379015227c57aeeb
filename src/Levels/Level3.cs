namespace RuckingenurTwo.Levels
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using SdlDotNet.Audio;
	using SdlDotNet.Graphics;
	using Font = SdlDotNet.Graphics.Font;

	/// <summary>
	/// Satellite Tracker Level
	/// </summary>
	internal class Level3 : Level
	{
		private const int TP_RECEIVE = 0;
		private const int TP_SER_DATA = 1;
		private const int TP_DBG_RADIO = 2;
		private const int TP_DBG_MICROCHIP = 3;
		private const int TP_SER_CRYPT_OUT = 4;
		private const int TP_DBG_CRYPTO = 5;

		private SdlDotNet.Audio.Sound sndSwitch = new SdlDotNet.Audio.Sound("sounds/level3-switch.wav");

		private Surface texBkg;
		private Surface texSwitch;
		private Surface texLEDRed;
		private Surface texSwitchHighlight;
		private Surface texSwitchHighlightOff;

		private Dictionary<int, Point> testPoints;
		private Font fonProggy;

		/// <summary>
		/// Indices are the TP_ constants, 0..5. The loop below sets only 0..4 to Floating.
		/// </summary>
		private PinState[] pulseStates = new PinState[6];

		private float winCountdown = -1;
		private bool receiveEnabled = true;
		private float dataDelay = 0;
		private int dataPointer = 0;
		/// <summary>
		/// Sent one character per tick. Spaces send nothing but still use up a tick, which makes
		/// pauses. '.' is a separator handled in WriteSerial.
		/// </summary>
		private string dataBuffer =
			".QHHUDVGXMIDUGHVQI     "    +
			".QHSZQUDCNQKUIVSMIXUYQGA      ";
		private string decodeBuffer = "";
		private float tickTock = 0f;
		/// <summary>
		/// Time of day in hundredths of a second. 4150000 formats as "11314000": 11 h, 31 min, 40
		/// s, 00 cs.
		/// </summary>
		private long centiseconds = 4150000L;

		private List<Register> dbgRadio;
		private List<Register> dbgMicrochip;
		private List<Register> dbgCrypto;

		/// <summary>
		/// Hit regions are tested in this order.
		/// </summary>
		private ClickRegion[] actionHitList = new ClickRegion[] {
			new ClickRegion(new Rectangle(305, 66, 19, 24), "switch"),
			new ClickRegion(new Rectangle(331, 175, 74, 103), "ds-rx"),
			new ClickRegion(new Rectangle(458, 177, 71, 223), "ds-32k"),
			new ClickRegion(new Rectangle(296, 297, 72, 101), "ds-unknown")
		};

		/// <summary>
		/// Instanciate a new Level 3.
		/// </summary>
		public Level3()
			: base()
		{
			this.fonProggy = new Font("fonts/ProggyTinySZ.ttf", 32);

			this.texBkg = new Surface("images/level3.png").Convert();
			this.texSwitch = new Surface("images/level3-switch.png").Convert();
			this.texLEDRed = new Surface("images/led-red.png");
			this.texSwitchHighlight = new Surface("images/level3-switch-highlight.png").Convert();
			this.texSwitchHighlightOff = new Surface("images/level3-switch-highlight-off.png").Convert();

			for (int i = 0; i < 5; i++)
			{
				this.pulseStates[i] = PinState.Floating;
			}

			this.testPoints = new Dictionary<int, Point>();
			this.testPoints[TP_RECEIVE] = new Point(302, 195);
			this.testPoints[TP_SER_DATA] = new Point(426, 243);
			this.testPoints[TP_DBG_RADIO] = new Point(426, 267);
			this.testPoints[TP_DBG_MICROCHIP] = new Point(410, 315);
			this.testPoints[TP_SER_CRYPT_OUT] = new Point(410, 363);
			this.testPoints[TP_DBG_CRYPTO] = new Point(410, 387);

			this.dbgRadio = new List<Register>();
			this.dbgRadio.Add(new Register(RegAccess.Read, "FREQ", "01431000"));
			this.dbgRadio.Add(new Register(RegAccess.Read, "TIME", "11314000"));
			this.dbgRadio.Add(new Register(RegAccess.Read, "DATE", "06122029"));

			this.dbgMicrochip = new List<Register>();
			this.dbgMicrochip.Add(new Register(RegAccess.Write, "LCDOUT", "00000000"));

			this.dbgCrypto = new List<Register>();
			this.dbgCrypto.Add(new Register(RegAccess.Full, "XXXXXXX", "06122029"));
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
				if (hitValue.Length > 3 && hitValue.Substring(0, 3) == "ds-")
				{
					this.OnShowDatasheet(new ShowDatasheetEventArgs(hitValue.Substring(3)));
				}
				else
				{
					switch (hitValue)
					{
						case "switch":
							this.receiveEnabled = !this.receiveEnabled;
							this.sndSwitch.Play();
							break;
						default:
							break;
					}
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
				case TP_RECEIVE:
					// Receiving runs while the switch is on or the pin is pulsed High.
					return (this.pulseStates[TP_RECEIVE] == PinState.High || this.receiveEnabled) ? 5 : 0;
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
				case TP_DBG_CRYPTO:
					return this.dbgCrypto;
				case TP_DBG_MICROCHIP:
					return this.dbgMicrochip;
				case TP_DBG_RADIO:
					long centiseconds = this.centiseconds;
					// Splits the counter into hh mm ss cc. The ReadDebug call rewrites TIME, so
					// any value written to TIME is replaced on the next read.
					int hour = (int)(centiseconds / (60 * 60 * 100));
					centiseconds = centiseconds - (hour * 60 * 60 * 100);
					int min = (int)(centiseconds / (60 * 100));
					centiseconds = centiseconds - (min * 60 * 100);
					int sec = (int)(centiseconds / (100));
					centiseconds = centiseconds - (sec * 100);
					this.dbgRadio[1].Value = String.Format("{0:00}", hour) +
						String.Format("{0:00}", min) + String.Format("{0:00}", sec) + String.Format("{0:00}", centiseconds);
					return this.dbgRadio;
			}
			return null;
		}

		/// <summary>
		/// Decrypt a character in the stream.
		/// </summary>
		/// <param name="c">The character to decrypt.</param>
		private string DecryptChar(Char c)
		{
			// The lookup is case-insensitive because the input is lowered and the table is
			// lower-case.
			c = c.ToString().ToLower()[0];
			string charTable = "rahwbmscidxntepfjuqygkvloz.";
			string key = this.dbgCrypto[0].Value;
			int n1;
			int n2;
			int n3;
			try
			{
				// The offset comes from digits 2-3, 0-1 and 4-7 of the key, multiplied together.
				// For example "01020003" gives 2*1*3 = 6. A short or non-numeric key lands in the
				// catch and gives offset 0.
				n1 = int.Parse(key.Substring(2, 2));
				n2 = int.Parse(key.Substring(0, 2));
				n3 = int.Parse(key.Substring(4, 4));
			}
			catch (Exception)
			{
				n1 = 0;
				n2 = 0;
				n3 = 0;
			}
			// Finds the position i whose shifted table entry matches c, then outputs the i-th
			// letter. i = 26 maps past 'z' to '{' and becomes a space. A character not in the
			// table yields "_".
			for (int i = 0; i < 27; i++)
			{
				if (charTable[((i + n1 * n2 * n3) % 27)] == c)
				{
					char r = (char)(i + 'a');
					if (r == '{')
					{
						return " ";
					}
					return r.ToString().ToUpper();
				}
			}
			return "_";
		}

		private void CheckWin()
		{
			if (this.decodeBuffer.Contains("NEUTRON BOMB TOMORROW SUSPECTED BASE"))
			{
				this.winCountdown = 0.7f;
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
				case TP_DBG_CRYPTO:
					WriteRegister(this.dbgCrypto[register], data);
					break;
				case TP_DBG_MICROCHIP:
					this.WriteRegister(this.dbgMicrochip[register], data);
					if (register == 0)
					{
						// The low byte of the 8-digit hex data is taken as a character code, e.g.
						// "00000041" appends 'A'. data must be at least 8 characters long.
						this.decodeBuffer += ((char)int.Parse(data.Substring(6, 2), System.Globalization.NumberStyles.AllowHexSpecifier)).ToString().ToUpper();
						// 240 characters is exactly 15 rows of 16, the most Draw shows. Dropping
						// 16 scrolls off one whole row.
						if (this.decodeBuffer.Length >= 240)
						{
							this.decodeBuffer = this.decodeBuffer.Substring(16);
						}

						CheckWin();
					}
					break;
				case TP_DBG_RADIO:
					this.WriteRegister(this.dbgRadio[register], data);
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
				case TP_SER_DATA:
					if (data == ".")
					{
						// A '.' from the stream is shown as a " ; " separator instead of being
						// decrypted.
						this.decodeBuffer += " ; ";
						if (this.decodeBuffer.Length >= 240)
						{
							this.decodeBuffer = this.decodeBuffer.Substring(16);
						}

						CheckWin();
					}
					else
					{
						this.OnDataOutput(new DataEventArgs(DataType.Serial, TP_SER_CRYPT_OUT, this.DecryptChar(data[0])));
						// DecryptChar depends only on c and the key, so both calls give the same
						// character. The second call routes it into decodeBuffer via
						// TP_SER_CRYPT_OUT.
						this.WriteSerial(TP_SER_CRYPT_OUT, this.DecryptChar(data[0]));
					}
					break;
				case TP_SER_CRYPT_OUT:
					this.decodeBuffer += data;
					if (this.decodeBuffer.Length >= 240)
					{
						this.decodeBuffer = this.decodeBuffer.Substring(16);
					}

					CheckWin();
					break;
			}
		}

		/// <summary>
		/// Update this Level instance during frame generation.
		/// </summary>
		/// <param name="timeDelta">A timeDelta from the last update.</param>
		public override void Update(float timeDelta)
		{
			this.tickTock += timeDelta;
			if (this.tickTock > 0.05)
			{
				// Only whole hundredths are added, e.g. 0.0567 s adds 5. The remainder is
				// discarded, so the clock runs slightly slow.
				this.centiseconds += (int)(this.tickTock * 100f);
				this.tickTock = 0;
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

			// Data receiving, 8 bauds per second.
			if (this.ReadVoltage(TP_RECEIVE) > 2.5)
			{
				// dataDelay starts at 0, so the first character goes out on the first receiving
				// frame. The 0.120 s period gives about 8 characters per second.
				this.dataDelay -= timeDelta;
				if (this.dataDelay < 0)
				{
					this.dataDelay = 0.120f;
					if (this.dataBuffer[this.dataPointer] != ' ')
					{
						this.WriteSerial(TP_SER_DATA, "" + this.dataBuffer[this.dataPointer]);
						this.OnDataOutput(new DataEventArgs(DataType.Serial, TP_SER_DATA, "" + this.dataBuffer[this.dataPointer]));
					}
					this.dataPointer++;
					if (this.dataPointer == this.dataBuffer.Length)
					{
						this.dataPointer = 0;
						// Each full pass of the buffer restores the crypto key to its initial
						// value, discarding any key the player wrote.
						this.dbgCrypto[0].Value = "06122029";
					}
				}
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
			
			// Draw on-switch.
			if (highlightClickRegions)
			{
				texScreen.Blit(this.texSwitchHighlightOff, new Point(300, 68));
			}
			if (this.receiveEnabled)
			{
				texScreen.Blit(this.texSwitch, new Point(300, 68));
				if (highlightClickRegions)
				{
					texScreen.Blit(this.texSwitchHighlight, new Point(300, 68));
				}
				texScreen.Blit(this.texLEDRed, new Point(308, 94));
			}

			// Draw decoded data.
			string decoded = this.decodeBuffer ?? "";
			// At most 15 rows of 16 characters. A shorter final row ends the loop.
			for (int i = 0; i < 15; i++)
			{
				if (decoded.Length < 16)
				{
					Surface texText =
						this.fonProggy.Render(decoded, Color.Black, Color.White, false);
					texText.Transparent = true;
					texText.TransparentColor = Color.White;
					texScreen.Blit(texText, new Point(584, 155 + 19 * i));
					texText.Dispose();
					break;
				}
				else
				{
					Surface texText =
						this.fonProggy.Render(decoded.Substring(0, 16), Color.Black, Color.White, false);
					texText.Transparent = true;
					texText.TransparentColor = Color.White;
					texScreen.Blit(texText, new Point(584, 155 + 19 * i));
					texText.Dispose();
					decoded = decoded.Substring(16);
				}
			}
		}
	}
}
