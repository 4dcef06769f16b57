/*
 * Keeps a list of scores for each map, keyed by map Guid, and adds one whenever the current
 * mission ends. The constructor subscribes to the mission-ended event of the game the application
 * holds at construction time. Each added score saves the profile at once, and Save and Load write
 * and read the lists as "map" nodes with a guid attribute, each holding "score" nodes with value
 * and date attributes.
 */
using GalsaNia.BW.Game.Core.Game;
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Maps {
    public class HighScoreManager
	{
		GameApplication _gameApp;
        Dictionary<Guid, List<Score>> _scores;

		public HighScoreManager (GameApplication gameApp)
		{
			_gameApp = gameApp;
			_gameApp.Game.Mission.MissionEnded += Mission_MissionEnded;
            _scores = new Dictionary<Guid, List<Score>>();

        }

        public void addScore(Guid mapGuid, int value, DateTime date)
        {
            // The list is created for the first score of a map, and a null entry is replaced.
            if (!_scores.ContainsKey(mapGuid) || _scores[mapGuid] == null)
            {
                _scores[mapGuid] = new List<Score>();
            }
            Score score = new Score();
            score.value = value;
            score.date = date;
            _scores[mapGuid].Add(score);

            _gameApp.Profiles.SaveProfile();
        }

		/// <summary>
		/// Returns the stored list itself, so changes a caller makes to it change the kept scores;
		/// an unknown map yields null.
		/// </summary>
		public List<Score> getScores(Guid mapGuid)
		{
			if (_scores.ContainsKey (mapGuid)) {
				return _scores [mapGuid];
			} else {
				return null;
			}
		}

		internal void Save(IGraphSerializer highScoreNode)
		{
			foreach(var scorekv in _scores)
			{
				var mapGuid = scorekv.Key;
				var scores = scorekv.Value;

				var mapNode = highScoreNode.CreateChildNode("map");
				mapNode.SetAttribute("guid", mapGuid.ToString());
				foreach (var score in scores)
				{
					var scoreNode = mapNode.CreateChildNode("score");
					scoreNode.SetAttribute("value", score.value.ToString());
					// The date is written with DateTime.ToString() and read back in Load with
					// DateTime.TryParse.
					scoreNode.SetAttribute("date", score.date.ToString());
				}
			}
		}

		internal void Load(IGraphSerializer highScoreNode)
		{
			foreach(var map in highScoreNode.GetChildNodes("map"))
			{
				if (map.HasAttribute("guid"))
				{
					// A guid string that Guid cannot parse throws out of Load; an empty guid skips
					// the whole map.
					var guid = new Guid(map.GetAttribute("guid",""));
					if(guid != Guid.Empty)
					{
						// Any list already held for this guid is replaced, not merged.
						_scores[guid] = new List<Score>();
						foreach (var scoreNode in map.GetChildNodes("score"))
						{
							if (scoreNode.HasAttribute("value") && scoreNode.HasAttribute("date"))
							{
								var score = new Score();
								score.value = scoreNode.GetAttribute<int>("value", 0);
								// Scores whose date does not parse are dropped silently, as are
								// score nodes lacking value or date.
								if (DateTime.TryParse(scoreNode.GetAttribute("date", ""), out score.date))
								{
									_scores[guid].Add(score);
								}
							}
						}
					}
				}
			}
		}

		void Mission_MissionEnded (object sender, Missions.MissionEndEventArgs e)
		{
			// Any exception, for example from reading "challenge_score" or the map guid, is
			// swallowed, and then no score is recorded.
			try{
				int challengeScore = _gameApp.Game.Variables.GetValue<int>("challenge_score");
				Guid mapKey = _gameApp.StateHandler.MapGuid;
				addScore(mapKey, challengeScore, DateTime.Now);
            }catch{}
		}
	}
}
