/*
 * Two categories for classifying errors.
 */
namespace DorraBex.Tools
{
    public enum ErrorType
    {
        ERR_MSG,//消息错误
        ERR_SYS//系统错误
    }
}
