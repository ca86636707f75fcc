/*
 * Immutable export settings for an animated clip; Extension follows Webp.
 */
namespace MpcHcVideoEditor.Dialogs
{
    public sealed record AnimationChoice(bool Webp, int Fps, int Width)
    {
        public string Extension => Webp ? ".webp" : ".gif";
    }
}
