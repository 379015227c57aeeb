/*
 * Tests each level class on its own, without Core, counting LevelWon and LevelLost raises with
 * anonymous delegates and reading values through ReadDebug. The assembly attribute runs tests one
 * at a time around the shared SDL state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using RuckingenurTwo.Levels;
using SdlDotNet.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RuckingenurTwo.Tests
{
    public class LevelTests
    {
        public LevelTests()
        {
            // The levels convert their images to the screen's format, so a screen must be open.
            Video.SetVideoMode(1024, 768);
        }

        [Fact]
        public void Level1KeypadCodeWinsAndAWrongCodeSetsError()
        {
            Level1 level = new Level1();
            int won = 0;
            level.LevelWon += delegate { won++; };
            Point[] keys = { new Point(161, 278), new Point(281, 358), new Point(282, 198), new Point(161, 199) };

            // 4, 4, 4, 4 is a wrong code.
            for (int i = 0; i < 4; i++)
                level.MouseDown(keys[0]);
            // A wrong code leaves its mark in two debug entries, and the Update below still gives
            // no win.
            Assert.Equal("00000001", level.ReadDebug(1)[2].Value);
            Assert.Equal("00000001", level.ReadDebug(0)[0].Value);
            level.Update(2);
            Assert.Equal(0, won);

            foreach (Point key in keys)
                level.MouseDown(key);
            // The win is delayed: 0.5 s is not enough, 0.5 plus 0.6 s is.
            level.Update(0.5f);
            Assert.Equal(0, won);
            level.Update(0.6f);
            Assert.Equal(1, won);
        }

        [Fact]
        public void Level2Key0WrittenUnderWriteLockOpensTheThumbprint()
        {
            Level2 level = new Level2();
            int won = 0;
            level.LevelWon += delegate { won++; };

            // Without the pulse on pin 4 the write is ignored.
            level.WriteDebug(3, 0, "A1F287D0");
            Assert.Equal("689E4DD6", level.ReadDebug(3)[0].Value);

            level.SetPulse(4, PinState.High);
            level.WriteDebug(3, 0, "A1F287D0");
            Assert.Equal("A1F287D0", level.ReadDebug(3)[0].Value);
            level.MouseDown(new Point(420, 280));
            level.Update(1);
            Assert.Equal(1, won);
        }

        [Fact]
        public void Level3DecryptsTp1OntoTp4AndWinsOnTheText()
        {
            Level3 level = new Level3();
            int won = 0;
            level.LevelWon += delegate { won++; };
            List<DataEventArgs> output = new List<DataEventArgs>();
            level.DataOutput += delegate(object sender, DataEventArgs e) { output.Add(e); };

            level.WriteSerial(1, "Q");
            DataEventArgs data = Assert.Single(output);
            Assert.Equal(4, data.Origin);
            Assert.Matches("^[A-Z ]$", data.Data);

            foreach (char c in "NEUTRON BOMB TOMORROW SUSPECTED BASE")
                level.WriteSerial(4, c.ToString());
            level.Update(1);
            Assert.Equal(1, won);
        }

        [Fact]
        public void Level4ResponseToTheChallengeWinsAndAWrongOneExplodes()
        {
            // Paired arrays: the response for challenges[i] is responses[i]. If the challenge read
            // is not listed, IndexOf gives -1 and indexing responses throws.
            string[] challenges = { "3D615138", "72C24492", "859702C5", "6365E3B2", "25613237", "28747075", "3F2A7129", "6B435E5A" };
            string[] responses = { "42743954", "95B2F725", "E3D6A5E2", "77263537", "C27704E3", "59237120", "6132615D", "704D5133" };
            Level4 level = new Level4();
            int won = 0, lost = 0;
            level.LevelWon += delegate { won++; };
            level.LevelLost += delegate { lost++; };

            // 400 updates of 0.05 s, 20 s in all, must neither lose the level nor leave the value
            // checked below.
            for (int i = 0; i < 400; i++)
                level.Update(0.05f);
            Assert.Equal(0, lost);
            Assert.NotEqual("00000099", level.ReadDebug(0)[0].Value);

            // This write comes first, so the challenge is read afterwards.
            level.WriteDebug(0, 2, "00000000");
            string challenge = level.ReadDebug(2)[0].Value;
            level.WriteDebug(2, 1, responses[Array.IndexOf(challenges, challenge)]);
            level.Update(1);
            Assert.Equal(1, won);

            // The lost counter is shared with the first level, which never lost, so exactly one
            // loss is expected from this wrong response.
            Level4 wrong = new Level4();
            wrong.LevelLost += delegate { lost++; };
            wrong.WriteDebug(0, 2, "00000000");
            wrong.WriteDebug(2, 1, "00000000");
            wrong.Update(1);
            wrong.Update(1);
            Assert.Equal(1, lost);
        }
    }
}
