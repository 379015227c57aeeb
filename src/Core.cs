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
        /// <summary>
        /// Floating is used as the undriven state, and it reads the same as Low wherever the code
        /// only checks for High.
        /// </summary>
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
    /// Opens the window and plays the levels in order, one at a time.
    /// </summary>
    class Core
    {
        public Level Level;
        public GameState State;

        Surface screen;
        Font font;
        int levelNumber;
        bool highlight;
        Surface datasheet;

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
            switch (number)
            {
                case 1: Level = new Level1(); break;
                case 2: Level = new Level2(); break;
                case 3: Level = new Level3(); break;
                default: Level = new Level4(); break;
            }

            levelNumber = number;
            State = GameState.Game;
            datasheet = null;
            Level.ShowDatasheet += delegate(object sender, ShowDatasheetEventArgs e)
            {
                datasheet = (e.Datasheet == "none") ? null : new Surface("images/ds-" + e.Datasheet + ".png");
            };
            Level.LevelWon += delegate
            {
                // Levels raise LevelWon on every update once won, so only the first one counts.
                if (State == GameState.Game)
                    State = (levelNumber == 4) ? GameState.EndGame : GameState.EndMission;
            };
            Level.LevelLost += delegate
            {
                if (State == GameState.Game)
                    StartLevel(levelNumber);
            };
        }

        public void Tick(object sender, TickEventArgs e)
        {
            Level.Update(e.SecondsElapsed);

            screen.Fill(Color.Black);
            Level.Draw(screen, highlight);
            foreach (KeyValuePair<int, Point> testPoint in Level.TestPoints)
            {
                Point p = testPoint.Value;
                screen.Draw(new Box(new Point(p.X - 4, p.Y - 4), new Size(9, 9)), Color.Yellow);
                DrawText(testPoint.Key.ToString(), new Point(p.X + 7, p.Y - 8), Color.Yellow);
            }
            if (datasheet != null)
                screen.Blit(datasheet);

            screen.Fill(new Rectangle(0, 480, 1024, 288), Color.FromArgb(24, 24, 24));
            string[] lines = PanelText().Split('\n');
            for (int i = 0; i < lines.Length; i++)
                DrawText(lines[i], new Point(16, 488 + 20 * i), Color.LightGreen);

            Level.DrawFinal(screen);
            Video.Update();
        }

        void DrawText(string text, Point position, Color color)
        {
            Surface texText = font.Render(text, color, Color.Black, false);
            texText.Transparent = true;
            texText.TransparentColor = Color.Black;
            screen.Blit(texText, position);
        }

        /// <summary>
        /// The lines of the panel below the board.
        /// </summary>
        public string PanelText()
        {
            switch (State)
            {
                case GameState.EndMission: return "Mission complete: click to go on";
                case GameState.EndGame: return "All four boards are unlocked. Well done!";
            }
            return "Level " + levelNumber + ". Hold Tab to see what can be clicked.";
        }

        public void MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (State == GameState.EndMission)
                StartLevel(levelNumber + 1);
            else if (State == GameState.Game)
                Level.MouseDown(e.Position);
        }

        public void MouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            Level.MouseUp();
        }

        public void KeyboardDown(object sender, KeyboardEventArgs e)
        {
            if (e.Key == Key.Escape)
                Events.QuitApplication();
            else if (e.Key == Key.Tab)
                highlight = true;
            else if (State == GameState.EndMission)
                StartLevel(levelNumber + 1);
        }

        public void KeyboardUp(object sender, KeyboardEventArgs e)
        {
            if (e.Key == Key.Tab)
                highlight = false;
        }
    }
}
