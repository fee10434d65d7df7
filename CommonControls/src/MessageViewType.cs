/*
 * Names view modes; mapping aliases Mapper, so both compare equal.
 */
namespace CommonControls
{
  public enum MessageViewType
  {
    Sender = 0,
    Mapper = 1,
    mapping = Mapper,
    EventTypeView = 2
  }// enum...
}
