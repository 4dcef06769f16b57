/*
 * Tracks tutorial content and player progress: it loads three kinds of tutorial entries and named
 * text messages from XML, keeps sets of unlocked and read entry ids, and raises events when
 * entries unlock, are read, advance the basic tutorial or are reset. On each GameStarted it
 * registers the triggers of still-locked entries with the game, and on GameStopped it unregisters
 * them and clears the basic tutorial position. Basic entries form a chain through PreviousID, with
 * _lastBasicEntry as the current step; SaveMap and LoadMap store that step per map, while Save and
 * Load store the unlocked and read ids and ShowTutorial in a profile node. Unlocking and reading
 * save the profile at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.I18n;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Help
{
    /// <summary>
    /// As an IMapLoader its LoadMap and SaveMap store only the id of the current basic tutorial
    /// step.
    /// </summary>
    public class HelpManager : IMapLoader
    {
        #region private fields
        /// <summary>
        /// Keyed by each message's name attribute; when two files use the same name, the one loaded
        /// first is kept.
        /// </summary>
        private Dictionary<string, XmlHelper> _textMessages;

        /// <summary>
        /// Entries of all three kinds in load order; lookups scan it and take the first entry with
        /// a matching TutorialID.
        /// </summary>
        private List<TutorialEntry> _tutorialEntries;

        /// <summary>
        /// UnlockTutorialEntry adds only ids of non-basic entries here, but Load adds whatever ids
        /// the profile holds.
        /// </summary>
        private HashSet<int> _unlockedTutorialEntries;

        /// <summary>
        /// MarkTutorialEntryAsRead adds an id only when its entry is unlocked.
        /// </summary>
        private HashSet<int> _readTutorialEntries;

        private ResourceManager _resources;

        private Translator _translator;

        private GameInstance _game;
        #endregion private fields

        /// <summary>
        /// Keep track of the last basic tutorial entry that was unlocked
        /// </summary>
        private BasicTutorialEntry _lastBasicEntry;

        #region properties
        /// <summary>
        /// Persisted through Save and Load; this class never reads it for its own logic.
        /// </summary>
        public bool ShowTutorial
        {
            get;
            set;
        }
        #endregion properties


        #region Events
        /// <summary>
        /// OnTutorialEntryUnlock and OnBasicTutorialStep come from UnlockTutorialEntry
        /// (OnBasicTutorialStep also from LoadMap), OnBasicTutorialEnd from EndBasicTutorial,
        /// OnTutorialReset from ResetReadTutorials, OnTutorialEntryRead from
        /// MarkTutorialEntryAsRead, OnShowTextMessage from ShowTextMessage.
        /// </summary>
        public event TutorialEntryChangedHandler OnTutorialEntryUnlock;
        public event TutorialEntryChangedHandler OnBasicTutorialStep;
        public event EventHandler<EventArgs> OnBasicTutorialEnd;
        public event EventHandler<EventArgs> OnTutorialReset;
        public event TutorialEntryChangedHandler OnTutorialEntryRead;
        public event ShowTextMessageHandler OnShowTextMessage;
        #endregion Events



        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="resources"></param>
        /// <param name="translator"></param>
        /// <param name="game"></param>
        public HelpManager(ResourceManager resources, Translator translator, GameInstance game)
        {
            _game = game;
            // Trigger registration follows the processor's start and stop rather than being called
            // by hand.
            game.Processor.GameStarted += Processor_GameStarted;
            game.Processor.GameStopped += Processor_GameStopped;

            _resources = resources;
            _translator = translator;
            _tutorialEntries = new List<TutorialEntry>();
            _readTutorialEntries = new HashSet<int>();
            _unlockedTutorialEntries = new HashSet<int>();
            _textMessages = new Dictionary<string, XmlHelper>();
            // The constructor default; Load replaces it with the profile value.
            this.ShowTutorial = true;
        }


        /// <summary>
        /// Clearing _lastBasicEntry lets the next game accept any basic entry as its first step.
        /// </summary>
        void Processor_GameStopped(object sender, EventArgs e)
        {
            RemoveTriggers();
            _lastBasicEntry = null;
        }


        void Processor_GameStarted(object sender, EventArgs e)
        {
            // Only entries that are still locked get their triggers registered.
            AddTriggers(_game);
        }


        #region Intializers

        /// <summary>Load all of the tutorial entries from a config file</summary>
        /// <param name="file">Config file to load</param>
        public void LoadTutorialEntries(string file)
        {
            // The file's root element is expected to be named "tutorial".
            var doc = _resources.GetFileAsSerializer(file, "tutorial") as XmlHelper;

            // Each tutorialEntry keeps its helpEntry as raw outer XML in Data, and its triggers
            // element, if any, as raw XML in TriggerData for AddTriggers to deserialize later.
            foreach (XmlHelper node in doc.GetChildNodes("tutorialEntry"))
            {
                var tutorialID = node.GetAttribute<int>("id", 0);

                var helpEntry = node.GetChildNode("helpEntry") as XmlHelper;
                var helpId = helpEntry.GetAttribute<int>("id", 0);
                var helpData = helpEntry.OuterXml();

                string triggerData = null;
                var triggers = node.GetChildNode("triggers") as XmlHelper;
                if (triggers != null)
                {
                    triggerData = triggers.OuterXml();
                }

                var tutorialEntry = new TutorialEntry()
                {
                    TutorialID = tutorialID,
                    HelpID = helpId,
                    Data = helpData,
                    TriggerData = triggerData
                };
                _tutorialEntries.Add(tutorialEntry);
            }

            // A basic entry is kept only when it has a nonzero id and both a text and an
            // instruction child; any other node is dropped without a log.
            foreach (XmlHelper node in doc.GetChildNodes("basicTutorialEntry"))
            {
                var tutorialID = node.GetAttribute<int>("id", 0);

                
                if (tutorialID != 0)
                {
                    // 0 is passed as the fallback, so an entry without previousID points at no
                    // predecessor.
                    var previousID = node.GetAttribute<int>("previousID", 0);
                    var textNode = node.GetChildNode("text");
                    if (textNode != null)
                    {
                        var text = textNode.Text.Trim();
                        var instructionNode = node.GetChildNode("instruction");
                        if (instructionNode != null)
                        {
                            var instruction = instructionNode.Text.Trim();

                            var tutorialEntry = new BasicTutorialEntry()
                            {
                                TutorialID = tutorialID,
                                Text = text,
                                Instruction = instruction,
                                PreviousID = previousID
                            };
                            _tutorialEntries.Add(tutorialEntry);
                        }
                    }
                }
            }

            // Built like tutorialEntry but with TriggerData null, so AddTriggers always skips
            // these entries.
            foreach (XmlHelper node in doc.GetChildNodes("gameHelpEntry"))
            {
                var tutorialID = node.GetAttribute<int>("id", 0);

                var helpEntry = node.GetChildNode("helpEntry") as XmlHelper;
                var helpId    = helpEntry.GetAttribute<int>("id", 0);
                var helpData  = helpEntry.OuterXml();

                var tutorialEntry = new GameHelpEntry()
                         {
                            TutorialID = tutorialID,
                             HelpID = helpId,
                             Data = helpData,
                             TriggerData=null
                         };
                _tutorialEntries.Add(tutorialEntry);
            }
        }

        /// <summary>Load the globally specified text messages</summary>
        /// <param name="path">Directory containing the text messages config files</param>
        public void LoadTextMessages(string path)
        {
            // A missing directory simply leaves the message table empty.
            if (!System.IO.Directory.Exists(path))
            {
                return;
            }

            // Searches subdirectories too, so every .xml file under path is loaded.
            var allFiles = System.IO.Directory.GetFiles(path, "*.xml", System.IO.SearchOption.AllDirectories);

            foreach (var file in allFiles)
            { 
                this.loadTextMessagesFile(file);       
            }
        }

        /// <summary>
        /// Reads one file whose root is "textMessages"; a textMessage child without a name
        /// attribute is ignored.
        /// </summary>
        private void loadTextMessagesFile(string file)
        {
            var doc = _resources.GetFileAsSerializer(file, "textMessages") as XmlHelper;
            foreach (XmlHelper child in doc.GetChildNodes("textMessage"))
            {
                if (child.HasAttribute("name"))
                {
                    var name = child.GetAttribute("name", "");
                    if (_textMessages.ContainsKey(name))
                    {
                        // The duplicate is logged and the earlier message stays in the table.
                        Logger.Log("Text Message with name " + name + " allready exists", LogLevel.Warning);
                    }
                    else
                    {
                        _textMessages.Add(name, child);
                    }
                }
            }
        }

        #endregion Intializers

        #region Public commands

        #region Unlock Locks



        /// <summary>
        /// Basic entries move the chain position and never enter the unlocked set or the profile;
        /// all other entries are added to the unlocked set.
        /// </summary>
        public void UnlockTutorialEntry(int id)
        {
            TutorialEntry entry = _tutorialEntries.FirstOrDefault(tutorialEntry => tutorialEntry.TutorialID == id);
            if (entry == null)
            {
                // no valid entry
                return;
            }

            var basicEntry = entry as BasicTutorialEntry;
            if (basicEntry != null)
            {
                // Without a current step any basic entry starts the chain. For example, after
                // entry 5 is accepted, entry 6 with PreviousID 5 is accepted, but entry 8 with
                // PreviousID 7 returns with no event.
                if (_lastBasicEntry != null)
                {
                    if (basicEntry.PreviousID != _lastBasicEntry.TutorialID)
                    {
                        // this entry is not unlocked
                        return;
                    }
                }

                // mark this entry as the last unlocked basic tutorial entry
                _lastBasicEntry = basicEntry;

                // Raised on every accepted step, with no persistence beyond the map's SaveMap.
                if (OnBasicTutorialStep != null)
                {
                    OnBasicTutorialStep(this, new TutorialEntryChangedEventArgs(basicEntry));
                }
            }else 
            { 
                // Repeated unlocks of the same id do nothing, so the profile save and the event
                // happen once per id.
                if (!_unlockedTutorialEntries.Contains(id))
                {
                    // mark the requirement id (is used by the entries itself :D) as unlocked
                    _unlockedTutorialEntries.Add(id);
                    // Save!
                    GameApplication.Instance.Profiles.SaveProfile();
                    // fire event
                    if (OnTutorialEntryUnlock != null)
                    {
                        OnTutorialEntryUnlock(this, new TutorialEntryChangedEventArgs(entry));
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty names do nothing; a name without a configured message is shown as its own
        /// text.
        /// </summary>
        public void ShowTextMessage(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            XmlHelper message = null;

            if (!_textMessages.ContainsKey(name))
            {
                // get xml node or serializer for the basic text message
                var basicMessage = _resources.GetSerializer("textMessage");
                // The ad hoc message puts the given name as its text and the title key
                // "messaging_message" as an attribute.
                var inputText = basicMessage.CreateChildNode("text");
                inputText.Text = name;
                basicMessage.SetAttribute("title", "messaging_message");
                // If the serializer is not an XmlHelper this yields null and the check below
                // returns without raising the event.
                message = basicMessage as XmlHelper;
            }
            else
            {
                message = _textMessages[name];
            }

            if (message == null)
            {
                return;
            }

            if (OnShowTextMessage != null)
            {
                OnShowTextMessage(this, new ShowTextMessageEventArgs(message));
            }
        }

        #endregion Unlock Locks

        #region Readers

        /// <summary>
        /// Locked status is checked once here; an entry unlocked during play keeps its triggers
        /// registered until RemoveTriggers runs.
        /// </summary>
        public void AddTriggers(GameInstance game)
        {
            foreach (var entry in GetLockedTutorialEntries())
            {
                if (string.IsNullOrEmpty(entry.TriggerData))
                {
                    continue;
                }
                Logger.Log("Adding triggers for Tutorial entry " + entry.TutorialID+ entry.TriggerData, LogLevel.Log);
                // TriggerData is the stored outer XML of the triggers element, read back with the
                // same root name.
                var reader = _resources.GetSerializerFromXml(entry.TriggerData, "triggers");
                // ToList fixes one set of trigger objects, so those stored on the entry are the
                // same ones registered.
                var triggerObjs = game.Triggers.DeserializeTriggers(reader).ToList();
                entry.Triggers = triggerObjs;

                // apply!
                foreach (var trigger in triggerObjs)
                {
                    trigger.RegisterWith(game);
                }
            }
        }

        public void RemoveTriggers()
        {
            // All entries are walked, not just locked ones, because entries may have been unlocked
            // since AddTriggers ran.
            foreach (var entry in GetTutorialEntries())
            {
                if (entry.Triggers == null)
                {
                    continue;
                }
                foreach (var triggerObj in entry.Triggers)
                {
                    triggerObj.UnregisterFrom();
                }
                // Setting null marks the triggers as removed, so a second call unregisters nothing
                // again.
                entry.Triggers = null;
            }
        }

        public IEnumerable<TutorialEntry> GetTutorialEntries()
        {
            return _tutorialEntries;
        }

        /// <summary>
        /// Lazy: the unlocked set is checked when the result is enumerated, not when the method is
        /// called.
        /// </summary>
        public IEnumerable<TutorialEntry> GetUnlockedTutorialEntries()
        {
            foreach (TutorialEntry tutorialEntry in _tutorialEntries)
            {
                if (_unlockedTutorialEntries.Contains(tutorialEntry.TutorialID))
                {
                    yield return tutorialEntry;
                }
            }
        }

        public IEnumerable<TutorialEntry> GetLockedTutorialEntries()
        {
            // Also deferred, so later unlocks change what an earlier returned sequence yields.
            return _tutorialEntries.Where(each => !_unlockedTutorialEntries.Contains(each.TutorialID));
        }

        /// <summary>
        /// Yields entries that are unlocked but not yet read.
        /// </summary>
        public IEnumerable<TutorialEntry> GetUnreadTutorialEntries()
        {
            foreach (TutorialEntry entry in _tutorialEntries)
            {
                if (_unlockedTutorialEntries.Contains(entry.TutorialID) && !_readTutorialEntries.Contains(entry.TutorialID))
                {
                    yield return entry;
                }
            }
        }

        /// <summary>
        /// Returns null both for an unknown id and for a locked entry, which keeps
        /// MarkTutorialEntryAsRead from marking locked entries.
        /// </summary>
        public TutorialEntry GetTutorialEntryByID(int id)
        {
            foreach (TutorialEntry entry in _tutorialEntries)
            {
                if (entry.TutorialID == id && _unlockedTutorialEntries.Contains(entry.TutorialID))
                {
                    return entry;
                }
            }
            return null;
        }
        #endregion Readers

        #region Serializing

        /// <summary>
        /// Writes one child per id; Load reads these element names back.
        /// </summary>
        public void Save(IGraphSerializer node)
        {
            node.SetAttribute("showTutorial", ShowTutorial);
           
            foreach (int entry in this._unlockedTutorialEntries)
            {
                var unlocked = node.CreateChildNode("unlockedTutorialEntry");
                unlocked.SetAttribute("id", entry);
            }

            foreach (int entry in this._readTutorialEntries)
            {
                var unlocked = node.CreateChildNode("readTutorialEntry");
                unlocked.SetAttribute("id", entry);
            }
        }


        public void Load(IGraphSerializer node)
        {
            // Unlocked and read ids are both cleared before loading.
            _unlockedTutorialEntries.Clear();
            _readTutorialEntries.Clear();
            // With no attribute ShowTutorial comes back true.
            this.ShowTutorial = node.GetAttribute<bool>("showTutorial", true);
           
            foreach (var child in node.GetChildNodes("unlockedTutorialEntry"))
            {
                var id = child.GetAttribute<int>("id", 0);
                // 0 is the fallback for a missing id, so such children are skipped.
                if (id == 0)
                {
                    continue;
                }
                _unlockedTutorialEntries.Add(id);
            }

            foreach (var child in node.GetChildNodes("readTutorialEntry"))
            {
                var id = child.GetAttribute<int>("id", 0);
                if (id == 0)
                {
                    continue;
                }
                _readTutorialEntries.Add(id);
            }
        }

        /// <summary>Load the help entries</summary>
        public void LoadEntries(string path)
        {
            // Tutorial entries
            this.LoadTutorialEntries(path + @"/tutorial.xml");
        }

        public void LoadMap(IGraphSerializer element)
        {
            // 0 means no step was saved; in that case the current _lastBasicEntry is kept as is.
            int lastBasicEntryID = element.GetAttribute<int>("entry", 0);
            // found something?
            if (lastBasicEntryID != 0) {
                // An id that matches no entry, or a non-basic one, leaves _lastBasicEntry null
                // through the as cast.
                _lastBasicEntry = _tutorialEntries.FirstOrDefault(entry => entry.TutorialID == lastBasicEntryID) as BasicTutorialEntry;
            }

            if (_lastBasicEntry != null && OnBasicTutorialStep != null)
            {
                // Re-raises the step event so listeners see the restored step of the loaded map.
                OnBasicTutorialStep(this, new TutorialEntryChangedEventArgs(_lastBasicEntry));
            }
        }

        public void SaveMap(IGraphSerializer element)
        {
            if (_lastBasicEntry != null)
            {
                element.SetAttribute("entry", _lastBasicEntry.TutorialID);
            }
        }
        #endregion Serializing


        public void EndBasicTutorial()
        {
            // With no active chain nothing happens and no end event is raised.
            if (_lastBasicEntry != null)
            {
                _lastBasicEntry = null;

                if (OnBasicTutorialEnd != null)
                {
                    OnBasicTutorialEnd(this, EventArgs.Empty);
                }
            }
        }

        public void MarkTutorialEntryAsRead(int id)
        {
            var entry = GetTutorialEntryByID(id);
            if (entry == null)
            {
                return;
            }

            // Each id is saved and announced only once; repeat calls do nothing.
            if (!_readTutorialEntries.Contains(id))
            {
                // mark the entry as read
                _readTutorialEntries.Add(id);
                // Save!
                GameApplication.Instance.Profiles.SaveProfile();
                // fire event
                if (OnTutorialEntryRead != null)
                {
                    OnTutorialEntryRead(this, new TutorialEntryChangedEventArgs(entry));
                }
            }
        }

        public void ResetReadTutorials()
        {
            var tutoriallocks =new List<TutorialEntry>(this.GetUnlockedTutorialEntries());

            // Every entry becomes locked and unread again and the profile is saved; registered
            // triggers and the basic tutorial position are left unchanged here.
            _unlockedTutorialEntries.Clear();

            _readTutorialEntries = new HashSet<int>();
            // Save!
            GameApplication.Instance.Profiles.SaveProfile();

            if (OnTutorialReset != null)
            {
                OnTutorialReset(this, EventArgs.Empty);
            }
        }
        #endregion public commands

        #region delegates
        /// <summary>
        /// Nested in HelpManager, so outside code refers to them as
        /// HelpManager.TutorialEntryChangedHandler and HelpManager.ShowTextMessageHandler.
        /// </summary>
        public delegate void TutorialEntryChangedHandler(object sender, TutorialEntryChangedEventArgs e);
        public delegate void ShowTextMessageHandler(object sender, ShowTextMessageEventArgs e);
        #endregion delegates
    }
}
