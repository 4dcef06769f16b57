/*
 * Holds a chat user's name in a single public, mutable field.
 */
namespace GalsaNia.BW.Game.Core.Chat
{
    public class IrcUser
    {
        public string name;
    }
}
