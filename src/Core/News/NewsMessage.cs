/*
 * Data record for one news item: id, source, creation time, payload and icon.
 */
using System;

namespace GalsaNia.BW.Game.Core.News
{
    public class NewsMessage
    {
        public int msgId { get; set; }

        public string Source { get; set; }

        public DateTime Created { get; set; }

        public string Data { get; set; }

        public string Icon { get; set; }
    }
}
