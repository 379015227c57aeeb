using System.IO.Ports;
using System.Windows.Forms;
using RuckingenurTwo.Levels;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Input;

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

    class Core
    {
    }
}
