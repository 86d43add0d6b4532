/*
 * Enumerations for a control's interaction state and its visual style.
 */
namespace UCT.Controls
{
    internal enum State
    {
        None,
        Hover,
        Pressed
    }

    public enum Style
    {
        Default,
        Flat
    }
}
