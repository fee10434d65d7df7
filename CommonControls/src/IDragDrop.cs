/*
 * Lets a control start a drag with given data and allowed effects.
 */
namespace CommonControls
{
  using System;
  using System.Windows.Forms;

  public interface IDragDrop
	{
		void DoMyDragDrop(Object data, DragDropEffects allowedEffects);
	}
}
