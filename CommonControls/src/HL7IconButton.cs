/*
 * A flat, borderless button with a fixed grey palette, a hand cursor, a 75 by 24 size and the
 * image placed before the text, all applied once by the constructor.
 */
namespace CommonControls
{
  using System.Windows.Forms;

  public class HL7IconButton : Button
  {
    private System.ComponentModel.IContainer components = null;
    public HL7IconButton()
    {
      InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // HL7IconButton
      // 
      this.BackColor = System.Drawing.Color.FromArgb(212, 212, 212);
      this.Cursor = System.Windows.Forms.Cursors.Hand;
      this.FlatAppearance.BorderSize = 0;
      this.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(196, 196, 196);
      this.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(204, 204, 204);
      this.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
      this.Size = new System.Drawing.Size(75, 24);
      this.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.UseVisualStyleBackColor = false;
      this.ResumeLayout(false);

    }
  }//class definition...
  }//namespace...
