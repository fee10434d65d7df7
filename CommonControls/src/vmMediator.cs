/*
 * Coordinates a text view, a message structure tree and an event-type structure tree, plus an
 * optional envelope view, by relaying load and selection requests between them. Loading
 * initialises definitions in each view, hands the text to the text view, lets the structure view
 * parse it, feeds its event types to the event tree and reports validity to the envelope view. A
 * selection in any one view is forwarded so the others highlight the same spot. The view
 * properties must be assigned before use, since only some methods check them for null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CommonControls
{
    public class vmMediator
    {
        /// <summary>
        /// Set only by the first constructor; with the parameterless one it stays null, so
        /// IsVisible, ResetRules, LoadTree and SetEdited cannot be used.
        /// </summary>
        MessageView _EnvelopeView;

        public vmMediator(MessageView fromMessageView)
        {
            _EnvelopeView = fromMessageView;
        }
        public vmMediator()
        {
        }

        public bool IsVisible
        {
            get { return _EnvelopeView.Visible; }
        }

        public string CurrentEventType
        {
            get { return MessageStructureView.CurrentEventType; }
        }

        //Handling the text view
        public vmMessageText TextView { get; set; }

        //Message structure view
        public vmMessageStructure MessageStructureView { get; set; }

        //Event structure view
        public vmEventTypeStructure EventTypeStructureView { get; set; }

        /// <summary>
        /// The text view is always initialised; each tree view is skipped when unassigned.
        /// </summary>
        public void InitDefinitions(string PathToFlavor, string MsgVersion, string SegmentSeparator)
        {
            TextView.InitDefinitions(PathToFlavor, MsgVersion, SegmentSeparator);
            if (MessageStructureView != null)
            {
                MessageStructureView.InitDefinitions(PathToFlavor, MsgVersion, SegmentSeparator);
            }
            if (EventTypeStructureView != null)
            {
                EventTypeStructureView.InitDefinitions(PathToFlavor, MsgVersion, SegmentSeparator);
            }
        }

        public void SetCurrentMsgVersion(string MsgVersion, string SegmentSeparator)
        {
            TextView.SetCurrentMsgVersion(MsgVersion, SegmentSeparator);
            MessageStructureView.SetCurrentMsgVersion(MsgVersion, SegmentSeparator);
            EventTypeStructureView.SetCurrentMsgVersion(MsgVersion, SegmentSeparator);
        }
        public void ResetSelection()
        {
            TextView.ResetTextSelection();
        }
        public void ResetRules()
        {
            _EnvelopeView.ResetRules();
        }

        /// <summary>
        /// Re-initialises definitions on every load, then fills the text view before the structure
        /// view parses the same text.
        /// </summary>
        public void LoadMessage(string MessageText, string PathToFlavor, string MsgVersion, string SegmentSeparator, bool ReloadStructure = true, bool FromSelection = false)
        {
            InitDefinitions(PathToFlavor, MsgVersion, SegmentSeparator);
            TextView.LoadMessage(MessageText);
            if (MessageStructureView != null)
            {
                string MessageValidity = MessageStructureView.LoadMessage(MessageText);
                // When the structure view reports an unchanged message, the event tree reload and
                // the validity display are both skipped.
                if (MessageValidity == "Same message")
                {
                    return;
                }

                // An independent event tree keeps its own structure and is not rebuilt from the
                // message's event types.
                if (ReloadStructure && !EventTypeStructureView.IsIndependent)
                {
                    EventTypeStructureView.LoadEventStructure(MessageStructureView.EventTypes);
                }

                // Takes the first parsed event type, for example the first of two parsed types, or
                // an empty string when none were found.
                string CurrentEventType = (MessageStructureView.EventTypes.Count > 0 ? MessageStructureView.EventTypes[0] : "");

                if (_EnvelopeView != null)
                {
                    // Show validity error if any
                    _EnvelopeView.ShowMessageValidity(MessageValidity, CurrentEventType, FromSelection);
                }
            }
        }

        /// <summary>
        /// Loads a selected event fro manual uodating
        /// </summary>
        public bool LoadEventType(string EventType)
        {
            // LoadEventStructure takes a list, so the single event is wrapped in a one-item list
            // and its result is returned.
            List<string> TempEvents = new List<string>();
            TempEvents.Add(EventType);
            return EventTypeStructureView.LoadEventStructure(TempEvents);
        }

        public void LoadTree()
        {
            // Rebuilds both trees from whatever text the text view currently holds, with no
            // current event type reported.
            string MessageValidity = MessageStructureView.LoadMessage(TextView.CurrentText);
            EventTypeStructureView.LoadEventStructure(MessageStructureView.EventTypes);
            _EnvelopeView.ShowMessageValidity(MessageValidity, "", false);
        }

        public void SelectRulesInTheList(HL7MAPPING.MsgRule rule)
        {
            MessageStructureView.SelectRulesInTheList(rule);
            EventTypeStructureView.SelectRulesInTheList(rule);
        }

        public void ReceiveSelectionRequestFromTextView()
        {
            // The structure view must select first, because the event tree then follows the path
            // that this selection produces.
            if (MessageStructureView != null)
                MessageStructureView.SelectByNumbers(TextView.SelectedSegmentNumber, TextView.SelectedComponentNumber);

            if (EventTypeStructureView != null)
                EventTypeStructureView.SelectByPath(MessageStructureView.SelectedEventStructurePath);
        }

        public void ReceiveSelectionRequestFromMessageStructureView(SelectionType type, bool UpdateInEventTree)
        {
            // The event tree follows the structure view's path only when the caller asks for it.
            if (UpdateInEventTree)
            {
                EventTypeStructureView.SelectByPath(MessageStructureView.SelectedEventStructurePath);
            }

            switch (type)
            {
                case SelectionType.FieldSeparator:
                    TextView.SelectFieldSeparator();
                    break;
                case SelectionType.Field:
                    TextView.FindComponentInTextBox(
                        MessageStructureView.SelectedSegmentNumber,
                        MessageStructureView.SelectedComponentNumber);
                    break;
                case SelectionType.Segment:
                    // For a segment selection, SelectedSegmentsInAlias must hold a single number,
                    // since it is converted straight to an integer.
                    TextView.FindSegmentInTextBox(Convert.ToInt32(MessageStructureView.SelectedSegmentsInAlias));
                    break;
                case SelectionType.EntireMessage:
                case SelectionType.Alias:
                    // For aliases and the entire message it holds a comma-separated list, so a
                    // value of "1,3" becomes the two entries "1" and "3".
                    string[] aliases = MessageStructureView.SelectedSegmentsInAlias.Split(',');
                    TextView.FindAliasInTextBox(aliases);
                    break;
            }
        }

        public void ReceiveSelectionRequestFromEventTypeStructureView()
        {
            MessageStructureView.SelectByPath(EventTypeStructureView.SelectedEventStructurePath);
        }

        public void SetEdited(bool IsEdited)
        {
            _EnvelopeView.Edited = IsEdited;
        }

        public void SetMessageText(string NewText)
        {
            TextView.SetMessageText(NewText);
        }

        /// <summary>
        /// Loads the sample message into the text view, then resets both trees with false passed to
        /// Reset.
        /// </summary>
        public void StartNewMessage()
        {
            //Fetch the sample message
            TextView.StartNewMessage();
            //Reload the tree structure with new text
            MessageStructureView.Reset(false);
            EventTypeStructureView.Reset(false);
        }

    }
}
