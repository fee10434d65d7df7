/*
 * Carries a field's running number in the whole message, its number within its segment and its
 * type. The copy constructor reproduces those three values; the name, alias and segment arguments
 * of the main constructor are not kept.
 */
namespace CommonControls
{
  public class SenderMessageNodeInfo
  {
  //--------------------------------------------------------
  #region // Properties.. //
    private int _totalFldIdx;
    private int _FldIdx;
    private string _fldType;

    public int TotalFielldIndex
    {
        get { return _totalFldIdx; }
    }
    public int FielldIndex
    {
        get { return _FldIdx; }
    }
    public string FieldType
    {
        get { return _fldType; }
    }

  #endregion // Properties...
  //--------------------------------------------------------
  #region // Construction.. //
    public SenderMessageNodeInfo(int TotalFldIdx, int FldIdx, string FldType, 
      string FldName, string Alias, string Segment)
    {
      _totalFldIdx = TotalFldIdx;
      _FldIdx = FldIdx;
      _fldType = FldType;
    }// constructor...
    /// <summary>
    /// Reads the source through its properties, so a null FromNode throws NullReferenceException.
    /// </summary>
    public SenderMessageNodeInfo(SenderMessageNodeInfo FromNode)
    {
      _totalFldIdx = FromNode.TotalFielldIndex;
      _FldIdx = FromNode.FielldIndex;
      _fldType = FromNode.FieldType;
    }// constructor...

  #endregion // Construction...

  }// class definition...
}// namespace...
