namespace CommonControls
{
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// Pane with the text of a message, one segment a line; its view model is the mediator's
  /// TextView.
  /// </summary>
  public class MessageTextView : UserControl
  {
    private RichTextBox txtMessage;

    public MessageTextView()
    {
      txtMessage = new RichTextBox();
      txtMessage.Dock = DockStyle.Fill;
      txtMessage.BorderStyle = BorderStyle.None;
      txtMessage.WordWrap = false;
      txtMessage.HideSelection = false;
      txtMessage.ReadOnly = true;
      txtMessage.BackColor = Color.White;
      txtMessage.Font = new Font(FontFamily.GenericMonospace, 9F);
      Controls.Add(txtMessage);
    }

    public void RegisterMe(vmMediator mediator, MessageViewType viewType)
    {
      mediator.TextView = new vmMessageText(mediator, txtMessage);
    }

    public void Reset()
    {
      txtMessage.Clear();
    }
  }// class definition...
}// namespace...
