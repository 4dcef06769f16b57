/*
 * Data holders for help and tutorial content, plus two event-argument types. One event-argument
 * type carries a tutorial entry and the other carries an XmlHelper payload. HelpEntry holds an ID
 * and a data string. TutorialEntry adds a tutorial ID, trigger data and a sequence of triggers.
 * GameHelpEntry adds nothing, and BasicTutorialEntry adds a predecessor ID, text and an
 * instruction.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Help
{
    public class TutorialEntryChangedEventArgs
    {
        public TutorialEntryChangedEventArgs(TutorialEntry entry)
        {
            this.entry = entry;
        }

        public TutorialEntry entry
        {
            get;
            // The setter is private, so the entry can be assigned only in the constructor of this
            // class.
            private set;
        }
    }
    
    public class ShowTextMessageEventArgs
    {
        public ShowTextMessageEventArgs(XmlHelper data)
        {
            this.data = data;
        }

        public XmlHelper data
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Baseclass for all helps.
    /// </summary>
    public class HelpEntry
    {
        public int HelpID { get; set; }
        public String Data { get; set; }
    }

    /// <summary>
    /// base class that all
    /// tutorials inherit and are
    /// presented by the Tutorialcontroller
    /// </summary>
    public class TutorialEntry : HelpEntry
    {
        public int TutorialID { get; set; }
        public String TriggerData { get; set; }

        /// <summary>
        /// Assigned separately from TriggerData; nothing here keeps the two consistent.
        /// </summary>
        public IEnumerable<Trigger> Triggers { get; set; }
    }

    public class GameHelpEntry : TutorialEntry
    {

    }

    public class BasicTutorialEntry : TutorialEntry
    {
        public int PreviousID { get; set; }
        public String Text { get; set; }
        public String Instruction { get; set; }
    }
}
