namespace MpcHcVideoEditor.Models
{
    // What the effects strip shows for one bookmark.
    public readonly record struct EffectMark(string Glyph, bool Alert);
}
