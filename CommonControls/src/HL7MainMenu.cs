/*
 * A menu strip preset to a dark background, an 11.25 point Arial font and padding, with AutoSize
 * turned off so that it keeps its fixed 200 by 33 size.
 */
namespace CommonControls
{
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;

  public class HL7MainMenu : MenuStrip
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // HL7MainMenu
      // 
      this.AutoSize = false;
      this.BackColor = Color.FromArgb(9, 40, 68);
      this.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.Padding = new System.Windows.Forms.Padding(6, 6, 0, 6);
      this.Size = new System.Drawing.Size(200, 33);
      this.ResumeLayout(false);

    }

    #endregion

    /// <summary>
    /// The look is applied only here, so any property a form sets after construction overrides
    /// these defaults.
    /// </summary>
    public HL7MainMenu()
    {
      InitializeComponent();
    }
  }
}
