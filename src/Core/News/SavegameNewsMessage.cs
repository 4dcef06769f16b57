/*
 * A news message that also carries a save game descriptor.
 */
namespace GalsaNia.BW.Game.Core.News
{
    using GalsaNia.BW.Game.Core.Gamestate;

    public class SavegameNewsMessage : NewsMessage
    {
        public SaveGameDescriptor Descriptor { get; set; }
    }
}
