using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Core;
using SdlDotNet.Audio;

namespace RuckingenurTwo
{
}
