/*
 * Marks a type as a message that IMessenger can send.
 */
namespace RefresherCore.Interfaces
{
    public interface IMessage
    {
    }
}
