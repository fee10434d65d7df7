namespace CommonControls
{
  using System.Collections;
  using System.Windows.Forms;

  /// <summary>
  /// Pane with the tree of a message; its view model is the mediator's MessageStructureView.
  /// </summary>
  public class MessageStructureView : UserControl
  {
    private TreeView tvMessage;
    private vmMessageStructure _View;

    public MessageStructureView()
    {
      InitializeComponent();
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.tvMessage = new System.Windows.Forms.TreeView();
      this.SuspendLayout();
      // 
      // tvMessage
      // 
      this.tvMessage.BackColor = System.Drawing.Color.White;
      this.tvMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.tvMessage.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tvMessage.HideSelection = false;
      this.tvMessage.Name = "tvMessage";
      this.tvMessage.ShowNodeToolTips = true;
      this.tvMessage.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvMessage_AfterSelect);
      // 
      // MessageStructureView
      // 
      this.Controls.Add(this.tvMessage);
      this.Name = "MessageStructureView";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    // Only the user's selections are passed on; the views select programmatically in return.
    private void tvMessage_AfterSelect(object sender, TreeViewEventArgs e)
    {
      if (_View != null && e.Action != TreeViewAction.Unknown)
        _View.selectInMessageTree(true);
    }

    /// <summary>
    /// The tree itself, for the views that drag its fields.
    /// </summary>
    public TreeView Tree
    {
      get { return tvMessage; }
    }

    public void RegisterMe(vmMediator mediator, MessageViewType viewType)
    {
      _View = new vmMessageStructure(mediator, viewType, tvMessage);
      _View.MsgNames = new ArrayList();
      mediator.MessageStructureView = _View;
    }

    public void Reset(bool ClearDefinitions)
    {
      if (_View != null)
      {
        _View.Reset(ClearDefinitions);
        _View.CurrentMessageText = "";
      }
    }
  }// class definition...
}// namespace...
