/*
 * Runs a keypad lock board: clicking a key sends its digit over the serial test point, and the
 * lock shifts each digit into its KEYSWAP register. After four digits the register is compared
 * with KEYCODE. A match unlocks the board and raises LevelWon a second later; a mismatch raises a
 * quarter-second error shown on the ERROR registers, test point 4 and a red LED. Update runs both
 * timers, and Draw shows the pressed key and the LEDs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using RuckingenurTwo.Levels;
using SdlDotNet.Audio;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;

namespace RuckingenurTwo.Levels
{
    class Level1 : Level
    {
        Surface texBkg;
        Surface texBkgHighlight;
        Surface texButton;
        Surface texLEDRed;

        Sound sndClick = new Sound("sounds/meter-click.wav");
        Sound sndSpeaker = new Sound("sounds/level1-speaker.wav");
        Sound sndError = new Sound("sounds/level1-error.wav");
        Sound sndUnlock = new Sound("sounds/level1-unlock.wav");
        Sound sndBeep = new Sound("sounds/meter-beep.wav");

        Dictionary<int, Point> testPoints;

        float errorTimeout;

        bool locked = true;

        List<Register> dbgInterface;
        List<Register> dbgLock;
        /// <summary>
        /// Indexed by test point number, so its five entries match the five TP constants; all start
        /// Floating.
        /// </summary>
        PinState[] pulseStates = new PinState[5];

        const int TP_DBG_INTERFACE = 0;
        const int TP_DBG_LOCK = 1;
        const int TP_SER_KEYDATA = 2;
        const int TP_BUZZER = 3;
        const int TP_ERROR = 4;

        /// <summary>
        /// Index 0 to 8 of the pressed digit key, or -1 while none is held.
        /// </summary>
        int buttonDown = -1;
        /// <summary>
        /// Seconds until LevelWon; -1 means the code has not been entered.
        /// </summary>
        float winCountdown = -1;
        /// <summary>
        /// HitTest returns the first region holding the click; digit keys sit on a grid about 60 px
        /// apart across and 80 px down, and the last two regions open datasheets.
        /// </summary>
        ClickRegion[] actionHitList = new ClickRegion[]
        {
            new ClickRegion(new Rectangle(140, 179, 43, 41), "1"),
            new ClickRegion(new Rectangle(200, 178, 43, 42), "2"),
            new ClickRegion(new Rectangle(261, 178, 42, 40), "3"),
            new ClickRegion(new Rectangle(140, 258, 43, 40), "4"),
            new ClickRegion(new Rectangle(200, 259, 43, 40), "5"),
            new ClickRegion(new Rectangle(259, 259, 44, 40), "6"),
            new ClickRegion(new Rectangle(139, 338, 43, 41), "7"),
            new ClickRegion(new Rectangle(201, 338, 42, 41), "8"),
            new ClickRegion(new Rectangle(260, 338, 43, 40), "9"),
            
            // Keypad Datasheet!
            new ClickRegion(new Rectangle(435, 148, 84, 250), "ds-74C922"),

            // Microcontroller Datasheet!
            new ClickRegion(new Rectangle(562, 124, 84, 178), "ds-unknown"),
        };

        public Level1()
        {
            texBkg = new Surface("images/level1.png").Convert();
            texBkgHighlight = new Surface("images/level1-highlight.png").Convert();
            texButton = new Surface("images/level1-button.png").Convert();
            texLEDRed = new Surface("images/led-red.png");

            for (int i = 0; i < 5; i++)
            {
                pulseStates[i] = PinState.Floating;
            }

            testPoints = new Dictionary<int, Point>();
            testPoints[TP_DBG_INTERFACE] = new Point(541, 191);
            testPoints[TP_DBG_LOCK] = new Point(671, 167);
            testPoints[TP_SER_KEYDATA] = new Point(541, 263);
            testPoints[TP_BUZZER] = new Point(553, 359);
            testPoints[TP_ERROR] = new Point(420, 403);

            // F characters in KEYSWAP mark empty slots; every register is read-only, so debugger
            // writes leave them unchanged.
            dbgLock = new List<Register>();
            dbgLock.Add(new Register(RegAccess.Read, "KEYCODE", "01030904"));
            dbgLock.Add(new Register(RegAccess.Read, "KEYSWAP", "0F0F0F0F"));
            dbgLock.Add(new Register(RegAccess.Read, "ERROR", "00000000"));

            dbgInterface = new List<Register>();
            dbgInterface.Add(new Register(RegAccess.Read, "ERROR", "00000000"));
        }

        public override Dictionary<int, Point> TestPoints
        {
            get { return testPoints; }
        }

        public override void MouseDown(Point position)
        {
            string action = ClickRegion.HitTest(actionHitList, position);

            if (action != null)
            {
                // Process datasheets
                if (action.Length > 3 && action.Substring(0, 3) == "ds-")
                {
                    // The ds- prefix is removed, so ds-74C922 asks Core for the 74C922 sheet.
                    OnShowDatasheet(new ShowDatasheetEventArgs(action.Substring(3)));
                }
                else
                {
                    // A digit key hides any datasheet, echoes the digit to the serial monitor and
                    // feeds it to the lock.
                    sndClick.Play();
                    OnShowDatasheet(new ShowDatasheetEventArgs("none"));
                    OnDataOutput(new DataEventArgs(DataType.Serial, TP_SER_KEYDATA, action));
                    WriteSerial(TP_SER_KEYDATA, action);
                    // Digit 5 becomes index 4, which Draw turns into column 1, row 1.
                    buttonDown = int.Parse(action) - 1;
                    sndBeep.Play();
                }
            }
            else
            {
                OnShowDatasheet(new ShowDatasheetEventArgs("none"));
            }
        }

        public override void MouseUp()
        {
            buttonDown = -1;
        }

        public override float ReadVoltage(int point)
        {
            switch (point)
            {
                case TP_DBG_INTERFACE: return 0.0f;
                case TP_DBG_LOCK: return 0.0f;
                case TP_SER_KEYDATA: return 0.0f;
                case TP_BUZZER:
                    // While the error runs the buzzer reads 2.5 V; otherwise it reads 5 V only
                    // when pulsed High, so Low and Floating both read 0.
                    return (errorTimeout > 0) ? 2.5f : (pulseStates[TP_BUZZER] == PinState.High ? 5.0f : 0.0f);
                case TP_ERROR:
                    // Pulsing this point High reads 5 V, which also lights the error LED in Draw.
                    return (errorTimeout > 0 || pulseStates[TP_ERROR] == PinState.High) ? 5.0f : 0.0f;
                default:
                    return 0.0f;
            }
        }

        public override void SetPulse(int point, PinState state)
        {
            if (point == TP_BUZZER && pulseStates[TP_BUZZER] != state)
                sndSpeaker.Play();

            pulseStates[point] = state;
        }

        public override List<Register> ReadDebug(int point)
        {
            switch (point)
            {
                case TP_DBG_INTERFACE: return dbgInterface;
                case TP_DBG_LOCK: return dbgLock;
                default: return null;
            }
        }

        public override void WriteDebug(int point, int register, string data)
        {
            if (point == TP_DBG_INTERFACE)
            {
                WriteRegister(dbgInterface[register], data);
            }

            if (point == TP_DBG_LOCK)
            {
                WriteRegister(dbgLock[register], data);
            }
        }

        public override void WriteSerial(int point, string data)
        {
            // Typing with the serial tool on this point reaches the lock the same way a key click
            // does, without the sounds or button image.
            if (point == TP_SER_KEYDATA)
            {
                if ("123456789".Contains(data))
                {
                    // Shifts two characters right: '0' and the digit enter at the front and the
                    // last two drop off, so 0F0F0F0F becomes 040F0F0F after key 4. Setting Value
                    // directly skips WriteRegister's read-only check.
                    dbgLock[1].Value = '0' + data + dbgLock[1].Value.Substring(0, 6);

                    // The last character stays F until four digits have been shifted in, so the
                    // check runs on every fourth key.
                    if (dbgLock[1].Value[7] != 'F')
                    {
                        // Register 1 is KEYSWAP and register 0 is KEYCODE, so the shifted keys
                        // are compared with the stored code. With this shift order, pressing
                        // 4, 9, 3, 1 yields "01030904".
                        if (dbgLock[1].Value == dbgLock[0].Value)
                        {
                            locked = false;
                            sndUnlock.Play();
                            winCountdown = 1.0f;
                        }
                        else
                        {
                            locked = true;
                            sndError.Play();
                            errorTimeout = 0.25f;
                            dbgLock[2].Value = "00000001";
                            dbgInterface[0].Value = "00000001";
                        }

                        // The register is reset either way, so the next four keys form a new
                        // attempt.
                        dbgLock[1].Value = "0F0F0F0F";
                    }                   
                }
            }
        }

        public override void Update(float timeDelta)
        {
            // Decrement ticking errorTimeout
            errorTimeout -= timeDelta;

            // Clear error if we get past timeout
            if (errorTimeout <= 0)
            {
                // Clamped at zero; the ERROR registers are rewritten to zero on every idle update.
                errorTimeout = 0;
                dbgLock[2].Value = "00000000";
                dbgInterface[0].Value = "00000000";
            }

            if (winCountdown != -1)
            {
                winCountdown -= timeDelta;
                if (winCountdown < 0)
                {
                    OnLevelWon();
                }
            }
        }

        public override void Draw(Surface texScreen, bool highlightClickRegions)
        {
            if (highlightClickRegions)
            {
                texScreen.Blit(texBkgHighlight);
            }
            else
            {
                texScreen.Blit(texBkg);

                if (buttonDown != -1)
                {
                    // Index 4 gives 140 + 60 and 178 + 80, the top left of key 5 at (200, 258).
                    texScreen.Blit(texButton, new Point(140 + 60 * (buttonDown % 3), 178 + 80 * (buttonDown / 3)));
                }
            }

            if (locked)
            {
                texScreen.Blit(texLEDRed, new Point(872, 358));
            }

            // Reading the voltage keeps the LED in step with both the error timer and a High pulse
            // on TP4.
            if (ReadVoltage(TP_ERROR) > 1.0f)
            {
                texScreen.Blit(texLEDRed, new Point(330, 418));
            }
        }
    }
}
