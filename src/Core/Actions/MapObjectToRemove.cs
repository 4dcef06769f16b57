namespace GalsaNia.BW.Game.Core.Actions
{
    /// <summary>
    /// Contains data of one map object to remove.
    /// </summary>
    public class MapObjectToRemove
    {
        /// <summary>
        /// Gets or sets X coordinate of target mapObject.
        /// </summary>
        public int x { get; set; }

        /// <summary>
        /// Gets or sets Y coordinate of target mapObject.
        /// </summary>
        public int y { get; set; }

        /// <summary>
        /// Gets or sets name of MapObjectTemplate.
        /// </summary>
        public string template { get; set; }

        /// <summary>
        /// Objects are matched by template name on the given field. Example: template "Rock" at x
        /// 3, y 4 gives "Rock at [3;4]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} at [{1};{2}]", template, x, y);
        }
    }
}
