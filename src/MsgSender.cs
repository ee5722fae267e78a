/*
 * Tells whether a message came from a doctor or a guest.
 */
namespace DorraBex
{
    public enum MsgSender
    {
        SENDER_DOCTOR,
        SENDER_GUEST
    }
}
