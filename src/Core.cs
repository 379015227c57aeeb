/*
 * Runs the game: Main wires SDL's tick, mouse and keyboard events to one Core, which owns the
 * current Level and the probe tools. StartLevel builds a fresh level and subscribes to its events,
 * so losing restarts the level and winning moves State to a screen that waits for a click or key.
 * Each tick updates the level, then draws the board, the test point markers, the datasheet and the
 * text panel built by PanelText. A click first goes to the probe, which attaches the selected tool
 * to a nearby test point; only if it doesn't is the click passed to the level. Keys pick tools or
 * drive the debugger and serial line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using RuckingenurTwo.Levels;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Input;
using Font = SdlDotNet.Graphics.Font;

namespace RuckingenurTwo
{
    public enum PinState
    {
        High,
        Low,
        Floating
    }

    public enum GameState
    {
        Title,
        LevelSelect,
        Movie,
        Game,
        Menu,
        EndMission,
        Help,
        WTF,
        EndGame
    }

    /// <summary>
    /// The probe tools, selected with F1 to F4.
    /// </summary>
    enum Tool
    {
        None,
        Voltmeter,
        Pulse,
        Debugger,
        Serial
    }

    /// <summary>
    /// Opens the window and plays the levels in order, one at a time.
    /// </summary>
    class Core
    {
        public Level Level;
        public GameState State;

        Surface screen;
        Font font;
        int levelNumber;
        /// <summary>
        /// True only while Tab is held; the level then draws its highlighted image.
        /// </summary>
        bool highlight;
        /// <summary>
        /// Datasheet image drawn over the board, or null when none is shown.
        /// </summary>
        Surface datasheet;

        Tool tool;
        /// <summary>
        /// State applied by the pulse tool when it attaches; starts High and is cycled by pressing
        /// F2 again.
        /// </summary>
        PinState pulse = PinState.High;
        /// <summary>
        /// The test point the probe is attached to, or -1.
        /// </summary>
        int probePoint;
        /// <summary>
        /// Index of the debugger row selected with the arrow keys.
        /// </summary>
        int register;
        /// <summary>
        /// Hex digits typed for the debugger, at most eight.
        /// </summary>
        string entry;
        string monitor;

        static void Main()
        {
            Core core = new Core();
            Events.Tick += core.Tick;
            Events.MouseButtonDown += core.MouseButtonDown;
            Events.MouseButtonUp += core.MouseButtonUp;
            Events.KeyboardDown += core.KeyboardDown;
            Events.KeyboardUp += core.KeyboardUp;
            Events.Run();
        }

        public Core()
        {
            // The board uses the top 480 rows and the panel the 288 below, so this size fixes both
            // areas.
            screen = Video.SetVideoMode(1024, 768);
            Video.WindowCaption = "Circuit boards";
            font = new Font("fonts/ProggyTinySZ.ttf", 32);
            StartLevel(1);
        }

        /// <summary>
        /// Starts level 1 to 4 as a new instance.
        /// </summary>
        public void StartLevel(int number)
        {
            // Any number other than 1 to 3, including 5, builds Level4.
            switch (number)
            {
                case 1: Level = new Level1(); break;
                case 2: Level = new Level2(); break;
                case 3: Level = new Level3(); break;
                default: Level = new Level4(); break;
            }

            levelNumber = number;
            State = GameState.Game;
            // A fresh level starts with no datasheet and no probe attached; the selected tool is
            // kept.
            datasheet = null;
            Detach();
            Level.ShowDatasheet += delegate(object sender, ShowDatasheetEventArgs e)
            {
                // Levels send "none" to hide the sheet; any other name loads images/ds-<name>.png,
                // so "74C922" shows images/ds-74C922.png.
                datasheet = (e.Datasheet == "none") ? null : new Surface("images/ds-" + e.Datasheet + ".png");
            };
            Level.LevelWon += delegate
            {
                // Levels raise LevelWon on every update once won, so only the first one counts.
                if (State == GameState.Game)
                    State = (levelNumber == 4) ? GameState.EndGame : GameState.EndMission;
            };
            // Losing restarts the same level as a new instance, which also detaches the probe.
            Level.LevelLost += delegate
            {
                if (State == GameState.Game)
                    StartLevel(levelNumber);
            };
            // Only text from the point the serial tool is attached to reaches the monitor.
            Level.DataOutput += delegate(object sender, DataEventArgs e)
            {
                if (tool == Tool.Serial && e.Origin == probePoint)
                    Monitor(e.Data);
            };
        }

        /// <summary>
        /// Drops the probe attachment and all per-point tool state: debugger row, typed entry and
        /// monitor text.
        /// </summary>
        void Detach()
        {
            probePoint = -1;
            register = 0;
            entry = "";
            monitor = "";
        }

        /// <summary>
        /// Keeps the last 64 characters seen on the serial line.
        /// </summary>
        void Monitor(string data)
        {
            monitor += data;
            // Example: 62 characters plus "abc" make 65, and Substring(1) keeps the last 64.
            if (monitor.Length > 64)
                monitor = monitor.Substring(monitor.Length - 64);
        }

        /// <summary>
        /// Attaches the selected tool to a test point within 8 px of the position; false where there is none.
        /// </summary>
        bool Probe(Point position)
        {
            if (tool == Tool.None)
                return false;

            // The first test point enumerated within range wins, so overlapping points resolve by
            // dictionary order.
            foreach (KeyValuePair<int, Point> testPoint in Level.TestPoints)
            {
                int dx = testPoint.Value.X - position.X;
                int dy = testPoint.Value.Y - position.Y;
                // Squared distance against 8 squared needs no square root: dx 5, dy 6 gives 61 and
                // hits; dx 6, dy 6 gives 72 and misses.
                if (dx * dx + dy * dy <= 64)
                {
                    // Moving to another point clears the old point's debugger and monitor state;
                    // clicking the same point keeps it.
                    if (testPoint.Key != probePoint)
                        Detach();
                    probePoint = testPoint.Key;
                    // The pulse is set only here, so a state cycled with F2 takes effect on the
                    // next click on the point.
                    if (tool == Tool.Pulse)
                        Level.SetPulse(probePoint, pulse);
                    // True tells MouseButtonDown the probe used the click, so the level does not
                    // see it.
                    return true;
                }
            }
            return false;
        }

        public void Tick(object sender, TickEventArgs e)
        {
            // The level advances before drawing so the frame shows its new state; SecondsElapsed
            // feeds its timers.
            Level.Update(e.SecondsElapsed);

            screen.Fill(Color.Black);
            Level.Draw(screen, highlight);
            foreach (KeyValuePair<int, Point> testPoint in Level.TestPoints)
            {
                Point p = testPoint.Value;
                // A 9 by 9 box from p-4 to p+4 centres the marker on the point, with its number to
                // the right.
                screen.Draw(new Box(new Point(p.X - 4, p.Y - 4), new Size(9, 9)), Color.Yellow);
                DrawText(testPoint.Key.ToString(), new Point(p.X + 7, p.Y - 8), Color.Yellow);
            }
            // Blitted at the origin, over the board and markers but under the panel.
            if (datasheet != null)
                screen.Blit(datasheet);

            // The panel fills rows 480 to 767; each line of PanelText goes 20 px lower, starting
            // at 488.
            screen.Fill(new Rectangle(0, 480, 1024, 288), Color.FromArgb(24, 24, 24));
            string[] lines = PanelText().Split('\n');
            for (int i = 0; i < lines.Length; i++)
                DrawText(lines[i], new Point(16, 488 + 20 * i), Color.LightGreen);

            // Drawn after the panel so the level can paint over everything; then the frame is
            // shown.
            Level.DrawFinal(screen);
            Video.Update();
        }

        void DrawText(string text, Point position, Color color)
        {
            // Text is rendered on black and black is then keyed out, so only the glyphs cover the
            // board; the surface is disposed after each blit.
            using (Surface texText = font.Render(text, color, Color.Black, false))
            {
                texText.Transparent = true;
                texText.TransparentColor = Color.Black;
                screen.Blit(texText, position);
            }
        }

        /// <summary>
        /// The lines of the panel below the board.
        /// </summary>
        public string PanelText()
        {
            // The end screens replace the whole panel with one line.
            switch (State)
            {
                case GameState.EndMission: return "Mission complete: click to go on";
                case GameState.EndGame: return "All four boards are unlocked. Well done!";
            }

            string text = "F1 voltmeter  F2 pulse  F3 debugger  F4 serial  Tab highlight  Esc quit\nLevel " + levelNumber + ", tool: " + tool;
            if (tool == Tool.Pulse)
                text += " (" + pulse + ")";
            if (tool == Tool.None || probePoint == -1)
                return text;

            text += " on TP" + probePoint + "\n";
            switch (tool)
            {
                case Tool.Voltmeter:
                    // Format 0.## drops trailing zeros: 2.5 prints as 2.5 V and 5 as 5 V.
                    return text + "TP" + probePoint + ": " + Level.ReadVoltage(probePoint).ToString("0.##") + " V";
                case Tool.Debugger:
                    List<Register> registers = Level.ReadDebug(probePoint);
                    if (registers == null)
                        return text + "no debug interface";
                    for (int i = 0; i < registers.Count; i++)
                    {
                        Register r = registers[i];
                        // The selected row is marked with "> ", names are padded to 8 and access
                        // to 6, and write-only values are hidden behind dashes.
                        text += (i == register ? "> " : "  ") + i + " " + r.Name.PadRight(8) + r.Access.ToString().PadRight(6)
                            + (r.Access == RegAccess.Write ? "--------" : r.Value) + "\n";
                    }
                    return text + "Entry: " + entry + "_";
                case Tool.Serial:
                    return text + "Monitor: " + monitor;
            }
            return text;
        }

        public void MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // On the mission-complete screen any click starts the next level; in other states
            // outside Game the click is ignored.
            if (State == GameState.EndMission)
                StartLevel(levelNumber + 1);
            else if (State == GameState.Game && !Probe(e.Position))
                Level.MouseDown(e.Position);
        }

        public void MouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Release reaches the level in every state, so the level can clear a pressed button
            // whatever the state.
            Level.MouseUp();
        }

        public void KeyboardDown(object sender, KeyboardEventArgs e)
        {
            // Order matters: Escape and Tab work in every state, and on the mission-complete
            // screen any other key advances before tool keys are read. F1 to F4 map to tool values
            // 1 to 4, past None at 0, so F3 gives Debugger.
            if (e.Key == Key.Escape)
                Events.QuitApplication();
            else if (e.Key == Key.Tab)
                highlight = true;
            else if (State == GameState.EndMission)
                StartLevel(levelNumber + 1);
            else if (e.Key >= Key.F1 && e.Key <= Key.F4)
                SelectTool((Tool)(e.Key - Key.F1 + 1));
            else if (probePoint != -1 && tool == Tool.Debugger)
                DebuggerKey(e);
            else if (probePoint != -1 && tool == Tool.Serial && !char.IsControl(e.Unicode))
            {
                // The levels take one character a call.
                Level.WriteSerial(probePoint, e.Unicode.ToString());
                // The typed character is echoed to the monitor as well as sent to the level.
                Monitor(e.Unicode.ToString());
            }
        }

        void SelectTool(Tool chosen)
        {
            // Switching tools detaches the probe; pressing the current key again matters only for
            // the pulse tool, where Floating (2) becomes (2+1)%3 = 0, High.
            if (chosen != tool)
            {
                tool = chosen;
                Detach();
            }
            else if (tool == Tool.Pulse)
            {
                // High, Low, Floating in turn.
                pulse = (PinState)(((int)pulse + 1) % 3);
            }
        }

        void DebuggerKey(KeyboardEventArgs e)
        {
            // The list is read only to bound the row index; writes go through WriteDebug.
            List<Register> registers = Level.ReadDebug(probePoint);
            if (registers == null)
                return;

            // Arrow keys keep the row within 0 to Count-1; Backspace removes the last digit.
            if (e.Key == Key.UpArrow && register > 0)
                register--;
            else if (e.Key == Key.DownArrow && register < registers.Count - 1)
                register++;
            else if (e.Key == Key.Backspace && entry.Length > 0)
                entry = entry.Substring(0, entry.Length - 1);
            else if (e.Key == Key.Return && entry.Length > 0)
            {
                // Entries are zero-padded to eight upper-case digits: typing a5 then Return writes
                // 000000A5 to the selected register.
                Level.WriteDebug(probePoint, register, entry.PadLeft(8, '0').ToUpper());
                entry = "";
            }
            else if (Uri.IsHexDigit(e.Unicode) && entry.Length < 8)
                entry += e.Unicode;
        }

        public void KeyboardUp(object sender, KeyboardEventArgs e)
        {
            // Releasing Tab ends the highlight, so it shows only while the key is held.
            if (e.Key == Key.Tab)
                highlight = false;
        }
    }
}
