/*
 * Carries a setting's name together with its old and new values; BaseSetting.Changed raises it,
 * and all three fields are fixed at construction.
 */
using System;

namespace GalsaNia.BW.Game.Core.Game {
    public class ValueChangedEventArgs<TT> : EventArgs {
        public readonly TT OldValue;
        public readonly TT NewValue;
        public readonly string SettingName;

        public ValueChangedEventArgs(string settingName, TT OldValue, TT NewValue) {
            this.SettingName = settingName;
            this.OldValue = OldValue;
            this.NewValue = NewValue;
        }
    }
}
