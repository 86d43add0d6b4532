/*
 * Two-member enumerations for connection state and a button's start or cancel state.
 */
namespace UCT.Forms
{
    public enum ConnectionState
    {
        CONNECTED,
        DISCONNECTED
    }

    public enum ButtonState
    {
        START,
        CANCEL
    }
}
