using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.MapObjects
{
	/// <summary>
	/// A template to create MapObject instances with.
	/// </summary>
	
	public class MapObjectTemplate
	{
		/// <summary>
		/// The name of the MapObject
		/// </summary>
		/// 
		public string Name { get; set; }

		/// <summary>
		/// Hex tiles that are blocked by this map object
		/// </summary>
		
		public HashSet<Hex> BlockedHexes { get; set; }

		/// <summary>
		/// The Hexes a unit has to step on to activate the MapObject.
		/// </summary>
		/// 
		public HashSet<Hex> ListenerHexes { get; set; }

		/// <summary>
		/// The included tags to check.
		/// </summary>
		/// 
		public TagCollection IncludeTags { get; set; }

		/// <summary>
		/// The excluded tags to check.
		/// </summary>
		/// 
		public TagCollection ExcludeTags { get; set; }

		/// <summary>
		/// All actions that happen when a unit steps on a listener hex.
		/// </summary>
		/// 
		public ActionCollection EnterActions { get; set; }

		/// <summary>
		/// All actions that happen when a unit leaves a listener hex.
		/// </summary>
		/// 
		public ActionCollection LeaveActions { get; set; }

		/// <summary>
		/// The lifetime in rounds of the map object.
		/// </summary>
		/// 
		public int LifeTime { get; set; }

		/// <summary>
		/// The id of the movecost table used by the mapobject. Is -1 if 
		/// values will determine the movemode.
		/// </summary>
        public int MovecostID { get; set; }

        /// <summary>
        /// adds attack radius graphics on mouse over events
        /// </summary>
        public bool ShouldBeHighlighted { get; set; }
    
        /// <summary>
        /// adds a category to the map object (usefull for special graphics rendering)
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Set when the template may be placed from the map builder.
        /// </summary>
        public bool BuilderPlaceable { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// A flag rather than text: marks whether the object shows an info text.
        /// </summary>
        public bool InfoText { get; set; }

        /// <summary>
        /// Name of a follow-up template, given as a string key.
        /// </summary>
        public string FollowUp { get; set; }
	}

	/// <summary>
	/// Templates are keyed by Name, so two templates with the same name collide under the rules of
	/// AddDefinition.
	/// </summary>
	public class MapObjectTemplates : Definitions<string, MapObjectTemplate>
	{
		public void AddTemplate(MapObjectTemplate mapObjectTemplate)
		{
			this.AddDefinition(mapObjectTemplate.Name, mapObjectTemplate);
		}
	}
}
