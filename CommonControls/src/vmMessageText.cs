namespace CommonControls
{
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// Text view of the message: one segment a line. It selects the segment or field that the trees
  /// select, and tells the mediator where the caret stands when the user moves it.
  /// </summary>
  public class vmMessageText
  {
    private vmMediator _Mediator;
    private RichTextBox _TextBox;
    private string _SegmentSeparator = "\r";

    public vmMessageText(vmMediator mediator, RichTextBox textBox)
    {
      _Mediator = mediator;
      _TextBox = textBox;
      _TextBox.MouseUp += new MouseEventHandler(this.TextBox_MouseUp);
      _TextBox.KeyUp += new KeyEventHandler(this.TextBox_KeyUp);
    }

    private void TextBox_MouseUp(object sender, MouseEventArgs e)
    {
      _Mediator.ReceiveSelectionRequestFromTextView();
    }

    private void TextBox_KeyUp(object sender, KeyEventArgs e)
    {
      _Mediator.ReceiveSelectionRequestFromTextView();
    }

    /// <summary>
    /// The shown text with "\r" after each segment.
    /// </summary>
    public string CurrentText
    {
      get { return _TextBox.Text.Trim() == "" ? "" : string.Join("\r", _TextBox.Lines) + "\r"; }
    }

    /// <summary>
    /// Line of the caret, counted from 0 like the segment nodes of the message tree.
    /// </summary>
    public int SelectedSegmentNumber
    {
      get { return _TextBox.GetLineFromCharIndex(_TextBox.SelectionStart); }
    }

    /// <summary>
    /// Field of the caret: the number of field separators before it on its line.
    /// </summary>
    public int SelectedComponentNumber
    {
      get
      {
        int line = SelectedSegmentNumber;
        if (line >= _TextBox.Lines.Length)
          return 0;
        string text = _TextBox.Lines[line];
        int pos = Math.Min(_TextBox.SelectionStart - _TextBox.GetFirstCharIndexFromLine(line), text.Length);
        return pos < 4 ? 0 : text.Substring(0, pos).Split(text[3]).Length - 1;
      }
    }

    public void InitDefinitions(string PathToFlavor, string MsgVersion, string SegmentSeparator)
    {
      SetCurrentMsgVersion(MsgVersion, SegmentSeparator);
    }

    public void SetCurrentMsgVersion(string MsgVersion, string SegmentSeparator)
    {
      _SegmentSeparator = SegmentSeparator;
    }

    public void LoadMessage(string MessageText)
    {
      SetMessageText(MessageText.Replace("\r\n", "\n").Replace("\n", "\r").Replace(_SegmentSeparator, "\n").TrimEnd('\n'));
    }

    public void SetMessageText(string NewText)
    {
      _TextBox.Text = NewText;
    }

    public void StartNewMessage()
    {
      _TextBox.Clear();
    }

    public void ResetTextSelection()
    {
      _TextBox.SelectionLength = 0;
    }

    public void SelectFieldSeparator()
    {
      if (_TextBox.TextLength > 3)
        _TextBox.Select(3, 1);
    }

    /// <summary>
    /// Selects field ComponentNum of segment SegmentNum (from 1, as the tree nodes count them).
    /// </summary>
    public void FindComponentInTextBox(int SegmentNum, int ComponentNum)
    {
      if (SegmentNum < 1 || SegmentNum > _TextBox.Lines.Length)
        return;
      string text = _TextBox.Lines[SegmentNum - 1];
      if (text.Length < 4)
        return;
      string[] fields = text.Split(text[3]);
      if (ComponentNum < 0 || ComponentNum >= fields.Length)
        return;
      int start = _TextBox.GetFirstCharIndexFromLine(SegmentNum - 1);
      for (int i = 0; i < ComponentNum; i++)
        start += fields[i].Length + 1;
      _TextBox.Select(start, fields[ComponentNum].Length);
    }

    public void FindSegmentInTextBox(int SegmentNum)
    {
      SelectLines(SegmentNum, SegmentNum);
    }

    /// <summary>
    /// Selects from the first to the last listed segment; empty entries are skipped.
    /// </summary>
    public void FindAliasInTextBox(string[] SegmentNumbers)
    {
      int first = int.MaxValue, last = 0;
      foreach (string num in SegmentNumbers)
      {
        int n;
        if (int.TryParse(num, out n))
        {
          first = Math.Min(first, n);
          last = Math.Max(last, n);
        }
      }
      SelectLines(first, last);
    }

    private void SelectLines(int first, int last)
    {
      if (first < 1 || last > _TextBox.Lines.Length || first > last)
        return;
      int start = _TextBox.GetFirstCharIndexFromLine(first - 1);
      int end = _TextBox.GetFirstCharIndexFromLine(last - 1) + _TextBox.Lines[last - 1].Length;
      _TextBox.Select(start, end - start);
      _TextBox.ScrollToCaret();
    }
  }// class definition...
}// namespace...
