namespace CommonControls
{
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// Owner-drawn combo box: the text of each item comes from GetItemValuesHandler (or the item
  /// itself), items in use get the in-use background, disabled ones grey text.
  /// </summary>
  public class HL7ComboBox : ComboBox
  {
    public GetItemValues GetItemValuesHandler { get; set; }

    protected override void OnDrawItem(DrawItemEventArgs e)
    {
      if (e.Index < 0)
        return;
      bool inUse = false, enabled = true;
      string text = GetItemValuesHandler != null ? GetItemValuesHandler(e.Index, out inUse, out enabled) : GetItemText(Items[e.Index]);
      Brush back = (e.State & DrawItemState.Selected) != 0 ? HL7UIDefinitions.FocusedBrush :
        inUse ? HL7UIDefinitions.InUseBrush : Brushes.White;
      e.Graphics.FillRectangle(back, e.Bounds);
      e.Graphics.DrawString(text, e.Font, (enabled && Enabled) ? Brushes.Black : Brushes.Gray, e.Bounds, HL7UIDefinitions.GDIStringFormat);
    }
  }// class definition...
}// namespace...
