/*
 * Tracks a conversation as named nodes and moves through them by transitions or follow-ups. Start,
 * TakeTransition and MoveToFollowUp all go through MoveToNode. MoveToNode runs the leave and
 * transition actions, enters the target node, adds its speaker to the active characters and raises
 * DialogChanged. Reset clears the position so the next Start begins at StartNodeName.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.BW.Game.Core.Dialogs
{
    public class Dialog
    {
        public event EventHandler<DialogEventArgs> DialogChanged;

        public bool Exhausted { get; set; }
        public string Name { get; set; }

        public string StartNodeName { get; set; }
        /// <summary>
        /// While non-null, Start resumes from this node instead of StartNodeName.
        /// </summary>
        public string CurrentNodeName { get; set; }

        private DialogNode _currentNode;
        public DialogNode CurrentNode
        {
            get
            {
                return _currentNode;
            }
        }

        private List<DialogNode> _nodes;
        public IEnumerable<DialogNode> Nodes
        {
            get
            {
                return _nodes;
            }
        }

        /// <summary>
        /// Names of the characters in view, in order; AddCharacter keeps at most MaxCharacters by
        /// dropping the first entry.
        /// </summary>
        private List<string> _activeCharacters;

        /// <summary>
        /// The maximum number of characters that may be present during
        /// the dialog.
        /// </summary>
        public int MaxCharacters = 2;

        public Dialog()
        {
            _nodes = new List<DialogNode>();
            _activeCharacters = new List<string>();
        }

        public void AddNode(DialogNode node)
        {
            _nodes.Add(node);
        }

        public void RemoveNode(DialogNode node)
        {
            _nodes.Remove(node);
        }

        /// <summary>
        /// Starts the dialog at the initial node.
        /// </summary>
        public DialogNode Start()
        {
            Exhausted = true;
            if (CurrentNodeName == null)
            {
                CurrentNodeName = StartNodeName;
            }
            return MoveToNode(CurrentNodeName);
        }

        /// <summary>
        /// Takes the transition with the given id, and moves the dialog
        /// to the new node.
        /// </summary>
        public DialogNode TakeTransition(int transitionId)
        {
            // Searches only the current node's active transitions; the chosen one is marked
            // inactive before the move, and its Actions run inside MoveToNode.
            Transition t = _currentNode.ActiveTransitions.FirstOrDefault(delegate(Transition tr)
            {
                return tr.Id == transitionId;
            });
            t.Active = false;
            return MoveToNode(t.TargetNode, t);
        }

        /// <summary>
        /// Moves to the next dialog node if one exists. Otherwise, nothing
        /// happens.
        /// </summary>
        public DialogNode MoveToFollowUp()
        {
            // With no follow-up, nothing runs, not even leave actions, and the dialog stays on its
            // current node.
            if (_currentNode.FollowUp == null)
            {
                return null;
            }
            return MoveToNode(_currentNode.FollowUp);
        }

        /// <summary>
        /// Finishes the dialog.
        /// </summary>
        internal void Stop()
        {
            //Normally actions of a node are executed when
            //leaving it. However, the level ending action
            //is never followed by a leaving of this node,
            //so we have to schedule it ourselves.
            if (_currentNode != null && _currentNode.OnLeaveActions != null)
            {
                _currentNode.OnLeaveActions.ExecuteAll(new Triggers.Implementation.EventContext());
            }
            // CurrentNodeName stays set, so a later Start without Reset resumes at this node
            // without running its leave actions again.
            _currentNode = null;
        }

        /// <summary>
        /// The old node's leave actions run first, then the transition's actions; a null or empty
        /// target still runs both and ends the dialog, leaving _currentNode on the old node.
        /// </summary>
        private DialogNode MoveToNode(string targetNodeName, Transition transition = null)
        {
            if (_currentNode != null && _currentNode.OnLeaveActions != null)
            {
                _currentNode.OnLeaveActions.ExecuteAll(new Triggers.Implementation.EventContext());
            }
            if (transition != null && transition.Actions != null)
            {
                transition.Actions.ExecuteAll(new Triggers.Implementation.EventContext());
            }
            if (String.IsNullOrEmpty(targetNodeName))
            {
                return null; //dialog end
            }

            CurrentNodeName = targetNodeName;
            _currentNode = GetNode(CurrentNodeName);
            if (_currentNode.OnEnterActions != null)
            {
                _currentNode.OnEnterActions.ExecuteAll(new Triggers.Implementation.EventContext());
            }
            if (!String.IsNullOrEmpty(_currentNode.Speaker))
            {
                AddCharacter(_currentNode.Speaker);
            }
            FireDialogChanged();

            return _currentNode;
        }

        public DialogNode GetNode(string nodeName)
        {
            return _nodes.FirstOrDefault(delegate(DialogNode each)
            {
                return each.Name == nodeName;
            });
        }

        /// <summary>
        /// Names already present are ignored. A negative index counts from the end: with room left,
        /// -1 appends (one entry gives 1 + 1 - 1 = 1). With the list full it uses MaxCharacters and
        /// then drops the first entry, so with MaxCharacters 2, adding C to [A, B] inserts at 1
        /// giving [A, C, B], then trims to [C, B].
        /// </summary>
        public void AddCharacter(string character, int index = -1)
        {
            if (_activeCharacters.Contains(character))
            {
                return;
            }

            if (index < 0)
            {
                if (_activeCharacters.Count < MaxCharacters)
                {
                    index = _activeCharacters.Count + 1 + index;
                }
                else
                {
                    index = MaxCharacters + index;
                }
            }
            _activeCharacters.Insert(index, character);

            if (_activeCharacters.Count > MaxCharacters)
            {
                _activeCharacters.RemoveAt(0);
            }
        }

        public void RemoveCharacter(string character)
        {
            if (_activeCharacters.Contains(character))
            {
                _activeCharacters.Remove(character);
            }
        }

        public IEnumerable<string> GetActiveCharacters()
        {
            return _activeCharacters;
        }

        private void FireDialogChanged()
        {
            if (DialogChanged != null)
            {
                DialogChanged(this, new DialogEventArgs(this));
            }
        }

        /// <summary>
        /// Every node is reset as well; the active character list is left unchanged.
        /// </summary>
        public void Reset()
        {
            _currentNode = null;
            CurrentNodeName = null;
            Exhausted = false;
            foreach (DialogNode node in Nodes)
            {
                node.Reset();
            }
        }
    }
}
