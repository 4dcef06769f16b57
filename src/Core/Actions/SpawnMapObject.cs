using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.MapObjects;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Actions
{
	/// <summary>
	/// This action can place a map object on the game board according
	/// to a parameter list provided by the caller, such as target hex
	/// and template class name.
	/// </summary>
	public class SpawnMapObject : Action
	{
		string _templateName;
		Hex _targetHex;
        /// <summary>
        /// Zero is the default direction.
        /// </summary>
        SegmentDirection _direction = 0;
		MapObjectManager _mapObjectManager;

		public SpawnMapObject()
			: base()
		{
			_templateName = string.Empty;
		}

        public SegmentDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public string TemplateName
        {
            get { return _templateName; }
            set { _templateName = value; }
        }

        public Hex TargetHex
        {
            get { return _targetHex; }
            set { _targetHex = value; }
        }

		public override void Execute(IEventContext e)
		{
			// The manager is only set in RegisterWithGame, so that must run before Execute.
			var mapObject = _mapObjectManager.Create(_templateName);
			// The position and direction are set before Add, so the object is placed at the target
			// hex when it joins the board.
			mapObject.Position = _targetHex;
			mapObject.Direction = _direction;
			_mapObjectManager.Add(mapObject);

			Logger.Log(string.Format("MapObject {0} spawned at {1}",
				_templateName, _targetHex), LogLevel.Log);
		}

		public override void RegisterWithGame(GameInstance game)
		{
			base.RegisterWithGame(game);
			_mapObjectManager = game.MapObjects;
		}
	}
}
