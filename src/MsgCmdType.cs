/*
 * Eight command kinds a message can carry, from new-in and switch requests to termination and
 * error.
 */
namespace DorraBex
{
    public enum MsgCmdType
    {
        CMD_NEWIN,
        CMD_ACCEPT_NEWIN,
        CMD_SWITCH,
        CMD_ACCEPT_SWITCH,
        CMD_REHINT,
        CMD_NULL,
        CMD_TERMINATE,
        CMD_ERROR
    }
}
