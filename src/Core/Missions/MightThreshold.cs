/*
 * Mission target that succeeds once the allies of its team hold more than Threshold of all might.
 * Init subscribes check to game start and turn end, and Deinit unsubscribes it and clears the
 * processor and unit manager. Reset puts the target back to Started.
 */
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.I18n;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Missions
{
    public class MightThreshold : MissionTarget
    {
		public double Threshold { get; set; }
		public double Current { get; set;}

		public MightThreshold()
		{
			IsWinningCondition = true;
		}

		public override void Init(GameProcessor processor, UnitManager units)
		{
			base.Init(processor, units);
			
			_processor.TurnEnding += OnTurnEnding;
			_processor.GameStarted += OnGameStarted;
		}
		
		public override void Reset()
		{
			base.Reset();
			
			State = MissionState.Started;
		}

		public override void Deinit()
		{
			_processor.TurnEnding -= OnTurnEnding;
			_processor.GameStarted -= OnGameStarted;

			_processor = null;
			_unitManager = null;
		}
		
		private void OnGameStarted(object sender, GameProcessorEventArgs e)
		{
			check();
		}

		private void OnTurnEnding(object sender, PlayerEventArgs e)
		{
			check();
		}

		private void check()
		{
			// Once the target is fulfilled, later checks leave Current and State unchanged.
			if (Fullfilled) {
				return;
			}
			
			double total = 0;
			
			var teams = new System.Collections.Generic.Dictionary<int, int>();
			foreach (var player in _processor.GetPlayers()) {
				var might = _unitManager.GetTeamMight(player.Team);
				
				// Each team's might is added to the total only once, even when several players
				// share that team. Example: allied teams with 300 and 100 and an enemy team with
				// 100 give Current 0.8, which beats a Threshold of 0.75.
				if (!teams.ContainsKey(player.Team)) {
					total += might;
				}
				teams[player.Team] = might;
			}
			
			Current = ((from kv in teams where _processor.AreAllies(kv.Key, Team) select kv.Value).Sum()) / total;
			
			// With zero total might, Current is NaN, which never exceeds the threshold.
			if (Current > Threshold) {
				State = MissionState.Success;
			}
		}

		public override string GetStatusText(Translator translator)
		{
			if (!string.IsNullOrEmpty(TextToken)) {
				// Percentages are truncated, so 0.756 shows as 75.
				var replacements = new[] {
					new System.Collections.Generic.KeyValuePair<string, string>("threshold", ((int)(Threshold * 100)).ToString()),
					new System.Collections.Generic.KeyValuePair<string, string>("current", ((int)(Current * 100)).ToString())
				};
				return base.GetStatusText(translator, replacements);
			}

			return string.Format("Have above {0}% might! You currently have {1}%.", (int) (Threshold*100), (int) (Current*100));
		}
    }
}
