/*
 * Keeps the list of all map objects, places them on and removes them from the map, and raises
 * added and removed events. It subscribes to the game processor's turn start to pass each new turn
 * to every object. It builds objects from templates, with wreck names mapped to the shared wreck
 * template so that SpawnWreck output can be recreated by name.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.MapObjects
{
	public class MapObjectManager
    {
		public event EventHandler<MapObjectEventArgs> OnMapObjectAdded;

		public event EventHandler<MapObjectEventArgs> OnMapObjectRemoved;

		private event EventHandler<MapObjectEventArgs> OnMapObjectSelected;

		public MapObjectTemplates MapObjectTemplates
		{
			get
			{
				return this._templates;
			}
		}

		public MapObjectManager(MapObjectTemplates templates, GameProcessor processor, Map map)
        {
			this._map = map;
			this._allMapObjects = new List<MapObject>();
			this._processor = processor;
			this._processor.TurnStarted += this.OnTurnStarted;
			this._templates = templates;
		}

		private void OnTurnStarted(object sender, GameProcessorEventArgs e)
		{
			// Turn starts that come from loading a saved game are not passed on.
			if (e.IsAfterLoad)
			{
				return;
			}
			// Iterating a copy keeps the loop valid if objects are added or removed while handling
			// the turn.
			List<MapObject> list = new List<MapObject>(this._allMapObjects);
			foreach (MapObject mapObject in list)
			{
				mapObject.TurnStarted(e.Player);
			}
		}

		public MapObject SpawnWreck(Units.Unit unit, Hex field, SegmentDirection dir, string wreckType)
        {
			MapObjectTemplate entry = this._templates.Contains(wreckType) ? this._templates.GetEntry(wreckType) : null;
			if (entry != null)
			{
				MapObject mapObject = new MapObject(this, entry, unit);
				mapObject.Position = field;
				mapObject.Direction = dir;
				// For a unit template named Tank this yields _wreck_Tank, which Create maps back
				// to the wreck template while keeping the full name.
				mapObject.Name = "_wreck_" + unit.Template.Name;
				this.Add(mapObject);
				return mapObject;
			}
			return null;
		}

		public MapObject Create(string templateName)
		{
			// Wreck names bypass the Contains check and use the wreck template; other unknown
			// names throw KeyNotFoundException.
			if (templateName.StartsWith("_wreck_"))
			{
				return new MapObject(this, this._templates.GetEntry("wreck"))
				{
					Name = templateName
				};
			}
			if (!this._templates.Contains(templateName))
			{
				throw new KeyNotFoundException("MapObject template " + templateName + " not found");
			}
			return new MapObject(this, this._templates.GetEntry(templateName));
		}

		public void Add(MapObject mo)
        {
			// This uses the object's current Position and Direction, so callers set them before
			// calling Add.
			mo.AddToMap(this._map, mo.Position, mo.Direction);
			this._allMapObjects.Add(mo);
			if (this.OnMapObjectAdded != null)
			{
				this.OnMapObjectAdded(this, new MapObjectEventArgs(mo));
			}
		}

		public void MapObjectDied(MapObject mo)
        {
			if (!string.IsNullOrEmpty(mo.Template.FollowUp))
			{
				// The follow-up object is placed at the dying object's position and direction
				// before the original is removed.
				MapObject mapObject = this.Create(mo.Template.FollowUp);
				mapObject.Position = mo.Position;
				mapObject.Direction = mo.Direction;
				this.Add(mapObject);
			}
			this.Remove(mo);
		}

		public void Remove(MapObject mo)
        {
			mo.RemoveFromMap();
			this._allMapObjects.Remove(mo);
			if (this.OnMapObjectRemoved != null)
			{
				this.OnMapObjectRemoved(this, new MapObjectEventArgs(mo));
			}
		}

		public IEnumerable<MapObject> GetMapObjects()
		{
			return this._allMapObjects;
		}

		public void SelectMapObject(MapObject mo)
        {
			if (this._selectedMapObject == mo)
			{
				return;
			}
			this._selectedMapObject = mo;
			if (this.OnMapObjectSelected != null)
			{
				this.OnMapObjectSelected(this, new MapObjectEventArgs(mo));
			}
		}

		public void Clear()
        {
			List<MapObject> list = new List<MapObject>(this._allMapObjects);
			foreach (MapObject mo in list)
			{
				this.Remove(mo);
			}
		}

		private Map _map;

		private MapObjectTemplates _templates;

		private List<MapObject> _allMapObjects;

		private GameProcessor _processor;

		private MapObject _selectedMapObject;
	}
}
