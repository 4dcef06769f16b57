/*
 * Turns turn-start and mission-target events into localized messages and raises
 * NotificationChanged with each one. The constructor subscribes to the processor's TurnStarted
 * event and the mission's MissionTargetChanged event of the game held at construction. In an
 * online game every turn announces whose turn it is. Offline, turn 1 instead announces the started
 * targets of the current player's team, and later turns announce whose turn it is. SetNotification
 * is the single point where messages leave, and it pairs each text with a sound name.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Utils;
using System;
using System.Linq;
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Notifications 
{
	public class NotificationManager
	{
		public event EventHandler<NotificationEventArgs> NotificationChanged;
		private GameApplication _game;

		public NotificationManager(GameApplication game)
		{
			_game = game;
			_game.Game.Processor.TurnStarted += TurnStartedProcessor;
			_game.Game.Mission.MissionTargetChanged += MissionTargetChangedProcessor;
		}
		
		private void TurnStartedProcessor(object sender, GameProcessorEventArgs e) {
			if (_game.Multiplayer.CurrentOnlineGame != null)
            {
				// Online, the turn player's type alone picks between the own-turn and other-player
				// messages.
				if(e.Player.PlayerType == PlayerType.LocalHuman)
				{
					SetNotification(_game.I18n.Translate("notification_yourTurn"), "turn_started");
				}
				else
				{
					// The other player's name is passed to the translation as the "playerName"
					// parameter.
					SetNotification(_game.I18n.Translate("notification_otherPlayersTurn", (new Dictionary<string, string> {
					{ "playerName", e.Player.Name },
					}).ToArray()), "notification");
				}
			} else {
				// On turn 1 offline there is no turn message at all, and if no target matches,
				// nothing is announced.
				if(_game.Game.Processor.CurrentTurn == 1)
				{
					//level start, new Targets
					string targetImportanceString;

					foreach (var t in _game.Game.Mission.MissionTargets) {
						// Targets are matched against the team of the processor's current player,
						// with one notification raised for each match.
						if(t.State == Missions.MissionTarget.MissionState.Started && _game.Game.Processor.CurrentPlayer.Team == t.Team)
						{
							targetImportanceString = t.IsPrimary ? _game.I18n.Translate("notification_midSentence_mission_primary") : _game.I18n.Translate("notification_midSentence_mission_secondary");
							SetNotification(_game.I18n.Translate("notification_newGoal") + " " + targetImportanceString + ": " + t.GetStatusText( _game.I18n), "notification");
						}
					}
				} 
				else
				{
					//normal turn start
					if(e.Player.PlayerType == PlayerType.LocalHuman)
					{
						SetNotification(_game.I18n.Translate("notification_yourTurn"), "turn_started");
					}
					else
					{
						SetNotification(_game.I18n.Translate("notification_otherPlayersTurn", (new Dictionary<string, string> {
						{ "playerName", e.Player.Name },
						}).ToArray()), "notification");
					}
				}
			}
		}
		
		private void MissionTargetChangedProcessor(object sender, Missions.MissionTargetEventArgs e) {
			Logger.Log("Got a mission Target: " + e.MissionTarget.Name, LogLevel.Log);
			// Online, targets of other teams are ignored; offline, every target event is handled.
			if (_game.Multiplayer.CurrentOnlineGame != null && e.MissionTarget.Team != _game.Multiplayer.CurrentPlayer.team) {
				return;
			}
			
			// A fulfilled target gets only the achieved message. Otherwise one event can raise
			// both an updated message and a status message, in that order.
			if (e.MissionTarget.Fullfilled)
			{
				string targetImportanceString = e.MissionTarget.IsPrimary ? _game.I18n.Translate("notification_startSentence_mission_primary") : _game.I18n.Translate("notification_startSentence_mission_secondary");
				SetNotification(targetImportanceString + " " + _game.I18n.Translate("notification_goalAchieved") + ": " + e.MissionTarget.GetStatusText( _game.I18n), "notification");
			}
			else
			{
				if (e.MissionTargetChanged)
				{
					string targetImportanceString = e.MissionTarget.IsPrimary ? _game.I18n.Translate("notification_startSentence_mission_primary") : _game.I18n.Translate("notification_startSentence_mission_secondary");
					SetNotification(targetImportanceString + " " + _game.I18n.Translate("notification_goalUpdated") + ": " + e.MissionTarget.GetStatusText( _game.I18n), "notification");
				}
				if (e.MissionTargetStateChanged) {
					SetNotification(e.MissionTarget.GetStatusText(_game.I18n), "notification");
				}
			}
		}

		public void SetNotification(string message, string soundFile)
		{
			// Without subscribers the message is dropped.
			if (NotificationChanged != null)
			{
				NotificationChanged(this, new NotificationEventArgs(new Notification{Message = message, Sound = soundFile}));
			}
		}
	}
}
