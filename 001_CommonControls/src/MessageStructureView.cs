namespace CommonControls
{
  using System.Collections;
  using System.Drawing;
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
      tvMessage = new TreeView();
      tvMessage.Dock = DockStyle.Fill;
      tvMessage.BorderStyle = BorderStyle.None;
      tvMessage.HideSelection = false;
      tvMessage.ShowNodeToolTips = true;
      tvMessage.BackColor = Color.White;
      // Only the user's selections are passed on; the views select programmatically in return.
      tvMessage.AfterSelect += delegate(object sender, TreeViewEventArgs e)
      {
        if (_View != null && e.Action != TreeViewAction.Unknown)
          _View.selectInMessageTree(true);
      };
      Controls.Add(tvMessage);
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
