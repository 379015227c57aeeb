/*
 * Exercises Core by calling its event handlers directly with hand-built event arguments, so no SDL
 * window or event loop is involved. Helpers turn clicks, key presses, typed text and elapsed time
 * into those calls, and each test checks State, Level or PanelText after the steps.
 */
using System.Drawing;
using RuckingenurTwo.Levels;
using SdlDotNet.Core;
using SdlDotNet.Input;
using Xunit;

namespace RuckingenurTwo.Tests
{
    /// <summary>
    /// Drives Core through the handlers that Main joins to SDL's events.
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// xUnit builds a new CoreTests for each test, so every test starts from a fresh Core.
        /// </summary>
        Core core = new Core();

        /// <summary>
        /// A down and an up at the same point, so Core sees a complete click.
        /// </summary>
        void Click(int x, int y)
        {
            core.MouseButtonDown(null, new MouseButtonEventArgs(new Point(x, y)));
            core.MouseButtonUp(null, new MouseButtonEventArgs(new Point(x, y)));
        }

        /// <summary>
        /// Unicode is '\0' because these keys type no character.
        /// </summary>
        void Press(Key key)
        {
            core.KeyboardDown(null, new KeyboardEventArgs(key, '\0'));
        }

        void Type(string text)
        {
            // Each char is cast to Key by its code, e.g. 'a' becomes 97, a value the enum does not
            // name, which C# allows; the char itself goes in Unicode.
            foreach (char c in text)
                core.KeyboardDown(null, new KeyboardEventArgs((Key)c, c));
        }

        void Tick(float seconds)
        {
            // Supplies the elapsed seconds directly instead of the roughly 16 ms steps Events.Run
            // would measure.
            core.Tick(null, new TickEventArgs(seconds));
        }

        [Fact]
        public void WinningLevel1AtTheKeypadMovesOnToLevel2()
        {
            Click(161, 278);
            Click(281, 358);
            Click(282, 198);
            Click(161, 199);
            // The win is not taken after 0.6 s but is after 1.2 s, so Core waits before ending the
            // mission.
            Tick(0.6f);
            Assert.Equal(GameState.Game, core.State);
            Tick(0.6f);
            Assert.Equal(GameState.EndMission, core.State);

            Click(900, 700);
            Assert.IsType<Level2>(core.Level);
            Assert.Equal(GameState.Game, core.State);
        }

        [Fact]
        public void LosingLevel4StartsANewLevel4()
        {
            core.StartLevel(4);
            Level lost = core.Level;
            // The write ends the level as lost; two ticks later Core holds a new Level4, not the
            // old one.
            lost.WriteDebug(2, 1, "00000000");
            Tick(1);
            Tick(1);
            Assert.IsType<Level4>(core.Level);
            Assert.NotSame(lost, core.Level);
            Assert.Equal(GameState.Game, core.State);
        }

        [Fact]
        public void VoltmeterReadsAHighPulseOnLevel1Tp3()
        {
            Press(Key.F2);
            Click(553, 359);
            Press(Key.F1);
            Click(553, 359);
            Assert.EndsWith("TP3: 5 V", core.PanelText());
        }

        [Fact]
        public void DebuggerWritesLevel2Key0OnlyUnderWriteLockAndNotFromAnEmptyEntry()
        {
            core.StartLevel(2);
            Press(Key.F3);
            Click(750, 172);
            Type("a1f287d0");
            Press(Key.Return);
            // Without the lock set first, the write is refused and the old value stays.
            Assert.Equal("689E4DD6", core.Level.ReadDebug(3)[0].Value);

            Press(Key.F2);
            Click(750, 196);
            Press(Key.F3);
            Click(750, 172);
            Type("a1f287d0");
            Press(Key.Return);
            // The lowercase entry is stored in upper case.
            Assert.Equal("A1F287D0", core.Level.ReadDebug(3)[0].Value);

            // The typed digit is erased again, so Return is pressed on an empty entry, which must
            // leave the value alone.
            Type("0");
            Press(Key.Backspace);
            Press(Key.Return);
            Assert.Equal("A1F287D0", core.Level.ReadDebug(3)[0].Value);
        }

        [Fact]
        public void SerialLineWinsLevel1AndMonitorsLevel3Tp4()
        {
            Press(Key.F4);
            Click(541, 263);
            Type("4931");
            Assert.EndsWith("Monitor: 4931", core.PanelText());
            Tick(1.1f);
            Assert.Equal(GameState.EndMission, core.State);

            core.StartLevel(3);
            Click(410, 363);
            // Five 0.15 s ticks, 0.75 s in all, so the monitor has received text.
            for (int i = 0; i < 5; i++)
                Tick(0.15f);
            Assert.Matches("Monitor: [A-Z _]+$", core.PanelText());
        }
    }
}
