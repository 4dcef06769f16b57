/*
 * Tracks one mission goal for a team, holding its state, name and display token, and raising
 * StateChanged only when the state really changes. Init must run before the target reacts to
 * anything, and subclasses hook their game events there and unhook them in Deinit.
 * MightAfterRounds, once RoundLimit rounds are over, adds up each team's might together with its
 * allies' and marks success when its own team's alliance is at least as strong as any other.
 * CounterMissionTarget watches one named game variable, re-raises Changed when it changes and
 * shows its current value against TargetNumber in the status text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.I18n;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Missions
{
	public class MissionTarget
	{
		public enum MissionState
		{
			Hidden,
			Started,
			Failure,
			Success
		};

		protected UnitManager _unitManager;
		protected GameProcessor _processor;

		public event EventHandler<EventArgs> StateChanged;
		public event EventHandler<EventArgs> Changed;

		public int Team
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public bool Fullfilled
		{
			get
			{
				return State == MissionState.Success;
			}
		}

		MissionState _state;

		public MissionState State
		{
			get
			{
				return _state;
			}
			set
			{
				// Assigning the current value again returns here, so listeners hear only real
				// transitions; calling Reset twice raises StateChanged at most once.
				if (_state == value)
					return;

				_state = value;

				FireStateChangedEvent();
			}
		}

		protected void FireChangedEvent()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		protected void FireStateChangedEvent()
		{
			if (StateChanged != null)
				StateChanged(this, EventArgs.Empty);
		}

        public bool IsWinningCondition
        {
            get;
            set;
        }

        /// <summary>
        /// Loca token for display if target is displayed to the user
        /// </summary>
        public string TextToken
        {
            get;
            set;
        }

        /// <summary>
        /// If true the mission will fail if this target will fail
        /// </summary>
        public bool IsPrimary { get; set; }

		public virtual void Init(GameProcessor processor, UnitManager units)
		{
			_unitManager = units;
			_processor = processor;
		}

		public virtual void Deinit()
		{
		}

		public virtual void Reset()
		{
		}

		public virtual string GetStatusText(Translator translator)
		{
			string statustext = translator.Translate("missionTarget_target") + " " + Name;

			// When a token is set, its translation replaces the whole label-plus-Name text, so
			// Name is no longer shown.
			if (!string.IsNullOrEmpty(TextToken))
				statustext = translator.Translate(TextToken, TextToken);

			// The done marker is appended only in the Success state; Failure and Started return
			// the plain text.
			if (Fullfilled)
				return statustext + " [" + translator.Translate("missionTarget_target_done") + "]";

			return statustext;
		}

		/// <summary>
		/// The tokens are handed to the translator together with TextToken, as MightAfterRounds
		/// does with "rounds"; without a TextToken they are ignored.
		/// </summary>
		public virtual string GetStatusText(Translator translator, KeyValuePair<string, string>[] tokens)
		{
			string statustext = translator.Translate("missionTarget_target") + " " + Name;

			if (!string.IsNullOrEmpty(TextToken))
				statustext = translator.Translate(TextToken, tokens);

			if (Fullfilled)
				return statustext + " [" + translator.Translate("missionTarget_target_done") + "]";

			return statustext;
		}
	}

    public class MightAfterRounds : MissionTarget
    {
        public int RoundLimit
        {
            get;
            set;
        }

        public MightAfterRounds()
        {
            IsWinningCondition = true;
        }

		public override void Init(GameProcessor processor, UnitManager units)
		{
			base.Init(processor, units);

            _processor.RoundStarted += new EventHandler<GameProcessorEventArgs>(_processor_RoundStarted);
		}

        public override void Reset()
        {
            base.Reset();

            // Reset puts the target into Started, raising StateChanged unless it was already
            // Started.
            State = MissionState.Started;
        }

        /// <summary>
        /// Called when the next round is started
        /// </summary>
        void _processor_RoundStarted(object sender, EventArgs e)
        {
            // The check runs once, at the start of the round after the limit; with RoundLimit 10
            // it runs when CurrentRound becomes 11.
            if (_processor.CurrentRound - 1 == RoundLimit)
                check();
        }

        public override void Deinit()
        {
            // The handler is removed before _processor is nulled, since the handler itself reads
            // _processor.
            _processor.RoundStarted -= _processor_RoundStarted;
            _processor = null;
            _unitManager = null;
        }

        private void check()
        {
            // Nothing to check if target already fulfilled
            if (Fullfilled)
                return;

            // Evaluate might against everyone and check if _team has the more
            Dictionary<int, int> teamMight = new Dictionary<int, int>();

            // Players on the same team overwrite one entry with the same team might, so each team
            // is counted once.
            foreach (Player p in _processor.GetPlayers())
                teamMight[p.Team] = _unitManager.GetTeamMight(p.Team);

            int ownMight = 0;
            int maxMight = 0;

            foreach (int team in teamMight.Keys)
            {
                // Each team's score is the might of every team it is allied with. If AreAllies
                // counts a team as its own ally, then with teams 1 (30), 2 (20) and 3 (45), where
                // 1 and 2 are allied, teams 1 and 2 score 50 and team 3 scores 45.
                int teamSum = teamMight.Sum(kv => _processor.AreAllies(kv.Key, team) ? kv.Value : 0);

                if (teamSum > maxMight)
                    maxMight = teamSum;

                if (team == Team)
                    ownMight = teamSum;
            }

            // A tie with the strongest alliance counts as success. Nothing here sets Failure, so a
            // losing target stays Started.
            if (ownMight == maxMight)
                State = MissionState.Success;
        }

        public override string GetStatusText(Translator translator)
        {
            if (!string.IsNullOrEmpty(TextToken))
            {
                KeyValuePair<string, string>[] tokens = new KeyValuePair<string, string>[] { new KeyValuePair<string,string>("rounds", RoundLimit.ToString()) };
                return base.GetStatusText(translator, tokens);
            }

            // This fallback text never carries the done marker.
            return string.Format("Have most might after {0} rounds!", RoundLimit);
        }
    }

    public class CounterMissionTarget : MissionTarget
    {
        public int TargetNumber
        {
            get;
            set;
        }

        public string VariableName
        {
            get;
            set;
        }

        public override void Init(GameProcessor processor, UnitManager units)
        {
            base.Init(processor, units);

            // The handler is attached to the global game variables, so it remains attached until
            // Deinit removes it.
            GameApplication.Instance.Game.Variables.OnValueChanged += Variables_OnValueChanged;
        }

        void Variables_OnValueChanged(object sender, VariableEventArgs e)
        {
            // Only a change to the watched variable raises Changed; State is never set in this
            // class.
            if (e.name == VariableName)
                FireChangedEvent();
        }

        public override void Deinit()
        {
            GameApplication.Instance.Game.Variables.OnValueChanged -= Variables_OnValueChanged;
        }

        public override string GetStatusText(Translator translator)
        {
            if (!string.IsNullOrEmpty(TextToken))
            {
                KeyValuePair<string, string>[] tokens = new KeyValuePair<string, string>[] { 
                    new KeyValuePair<string,string>("current", GetCurrentValue().ToString()),
                    new KeyValuePair<string,string>("target", TargetNumber.ToString()) 
                };
                return base.GetStatusText(translator, tokens);
            }

            return string.Format("Fulfill the counter mission target. ({0}/{1})", GetCurrentValue(), TargetNumber);
        }

        private int GetCurrentValue()
        {
            // The value is read fresh on each status text request, so the text always shows the
            // variable's current value.
            return GameApplication.Instance.Game.Variables.GetValue<int>(VariableName);
        }
    }
}
