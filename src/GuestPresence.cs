/*
 * The two presence states a guest can have: online or offline.
 */
namespace DorraBex
{
    public enum GuestPresence
    {
        PRES_ONLINE,
        PRES_OFFLINE
    }
}
