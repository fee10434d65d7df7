/*
 * Holds shared static brushes, colors and a string format for the controls; every field is public
 * and writable, so an assignment anywhere changes it for every user in the process.
 */
using System.Drawing;

namespace CommonControls
{
public class HL7UIDefinitions
{
  /// <summary>
  /// The three brushes repeat the RGB values of FormBackColor, InUseColor and SelectedColor, and
  /// changing one of a pair does not update the other.
  /// </summary>
  public static SolidBrush FormBackBrush = new SolidBrush(Color.FromArgb(236, 236, 236));
  public static SolidBrush InUseBrush = new SolidBrush(Color.FromArgb(235, 241, 245));
  public static SolidBrush FocusedBrush = new SolidBrush(Color.FromArgb(213, 218, 223));

  /// <summary>
  /// NoWrap keeps drawn text on one line; this one instance is shared, so changing its flags or
  /// alignment affects every caller.
  /// </summary>
  public static StringFormat GDIStringFormat = new StringFormat(StringFormatFlags.NoWrap);

  /// <summary>
  /// The same RGB value as the HL7IconButton background.
  /// </summary>
  public static Color ButtomEnabledBackColor = Color.FromArgb(212, 212, 212);
  public static Color FormBackColor = Color.FromArgb(236, 236, 236);
  public static Color SelectedColor = Color.FromArgb(213, 218, 223);
  public static Color InUseColor = Color.FromArgb(235, 241, 245);
  public static Color CaptionBackground = Color.FromArgb(80, 115, 142);
  public static Color AltBackground = Color.FromArgb(246, 246, 246);
  public static Color MessageValid = Color.FromArgb(73, 155, 49);
  public static Color MessageInvalid = Color.FromArgb(204, 47, 47);
  public static Color WarningBackground = Color.FromArgb(227, 30, 57);

  public static Color ChangedBackground = Color.FromArgb(214, 222, 255);
  public static Color ChangedMenuColor = Color.Yellow;
}
}
