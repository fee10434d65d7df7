/*
 * Read-only, unwrapped monospace text pane; RegisterMe hands its text box to a new vmMessageText
 * that becomes the mediator's TextView, while Reset clears the box directly.
 */
namespace CommonControls
{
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
      InitializeComponent();
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.txtMessage = new System.Windows.Forms.RichTextBox();
      this.SuspendLayout();
      // 
      // txtMessage
      // 
      this.txtMessage.BackColor = System.Drawing.Color.White;
      this.txtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.txtMessage.Dock = System.Windows.Forms.DockStyle.Fill;
      this.txtMessage.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
      this.txtMessage.HideSelection = false;
      this.txtMessage.Name = "txtMessage";
      this.txtMessage.ReadOnly = true;
      this.txtMessage.WordWrap = false;
      // 
      // MessageTextView
      // 
      this.Controls.Add(this.txtMessage);
      this.Name = "MessageTextView";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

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
