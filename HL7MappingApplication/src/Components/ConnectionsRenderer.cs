/*
 * Draws foreign-key links between table boxes onto an off-screen buffer and copies that buffer to
 * a control during paint. DBConnectionsRenderer builds one ParentChildConnection per foreign key
 * found in DBService.Tables, and gives each one a colour from a ten-colour cycle.
 * UpdateConnections attaches, detaches or moves the parent and child geometry
 * (DBConnectionGraphicData) as table boxes are added, removed or dragged.
 * ResetAllDBConnectionsPositions re-syncs that geometry from the table presentations. Paint clears
 * the buffer to white, draws only links whose two ends are both attached, and renders the result;
 * until Init has allocated the buffer, Paint draws nothing.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using DAL;

namespace HL7MappingApplication.Components
{
    /// <summary>
    /// Pairs a field name with the vertical pixel offset of that field's row, measured from its
    /// table box's Top. The offset is looked up by name when a connection end is attached.
    /// </summary>
    public class FieldPosition
    {
        public string FieldName;
        public int FieldVerticalShift;

        public FieldPosition(string pFieldName, int pFieldVerticalShift)
        {
            FieldName = pFieldName;
            FieldVerticalShift = pFieldVerticalShift;
        }
    }

    /// <summary>
    /// Screen geometry of one table box as seen by a connection end. FieldVerticalShift picks the
    /// row the line attaches to, and is added to Top when drawing.
    /// </summary>
    public class DBConnectionGraphicData
    {
        public string TblName;
        public bool IsParent;
        public int Left;
        public int Width;
        public int Top;
        public int FieldVerticalShift;

        /// <summary>
        /// Per-field offsets supplied by the caller of UpdateConnections; the copies made for
        /// connection ends leave this null.
        /// </summary>
        public List<FieldPosition> VerticalFieldShifts;

        public DBConnectionGraphicData() { }

        /// <summary>
        /// Copies only the name and box geometry. IsParent and VerticalFieldShifts keep their
        /// defaults and the field shift starts at 0, so UpdateConnections sets the end-specific
        /// values right after copying.
        /// </summary>
        public DBConnectionGraphicData(DBConnectionGraphicData from)
        {
            TblName = from.TblName;
            Left = from.Left;
            Width = from.Width;
            Top = from.Top;
            FieldVerticalShift = 0;
        }
    }

    /// <summary>
    /// One foreign-key link. ParentData and ChildData stay null until the matching table is added,
    /// and Draw needs both of them.
    /// </summary>
    public class ParentChildConnection
    {
        /// <summary>
        /// Top offset of the tables container, added to every y so that lines line up with boxes
        /// placed inside it.
        /// </summary>
        private int _ContainerVerticalShift;
        public string ParentTable;
        public string ParentField;
        public string ChildTable;
        public string ChildField;
        public DBConnectionGraphicData ParentData;
        public DBConnectionGraphicData ChildData;

        /// <summary>
        /// The line pen (2 px) and the marker brush share the colour chosen when the connection was
        /// loaded.
        /// </summary>
        private Pen pn;
        private SolidBrush br;

        public ParentChildConnection(string pParentTable, string pParentField, string pChildTable, string pChildField, int pVerticalShift, Color LinesColor)
        {
            pn = new Pen(LinesColor, 2);
            br = new SolidBrush(LinesColor);

            _ContainerVerticalShift = pVerticalShift;
            ParentTable = pParentTable;
            ParentField = pParentField;
            ChildTable = pChildTable;
            ChildField = pChildField;
        }

        /// <summary>
        /// Draws an elbow line from the parent's right edge, at the parent field's row, to the
        /// child's left edge, at the child field's row, turning at mid_x. Example: parent Left 100,
        /// Width 150, Top 40, field shift 20 and container shift 30 give x_1 250 and y_1 90; child
        /// Left 400 gives x_2 400 and mid_x 325.
        /// </summary>
        public void Draw(Graphics onSurface)
        {
            int x_1 = ParentData.Left + ParentData.Width;
            int y_1 = ParentData.Top + ParentData.FieldVerticalShift + _ContainerVerticalShift;
            int x_2 = ChildData.Left;
            int y_2 = ChildData.Top + ChildData.FieldVerticalShift + _ContainerVerticalShift;

            int mid_x = x_1 + (x_2 - x_1) / 2;
            bool normalConnection = true;

            // When the child box starts less than 20 px right of the parent's right edge, the line
            // goes to the child's right edge instead. The vertical leg then runs 20 px beyond
            // whichever right edge lies further right, so it passes outside both boxes. Example:
            // x_1 250, child Left 200 and Width 100 give x_2 300 and mid_x 320.
            if (ChildData.Left < x_1 + 20)
            {
                x_2 = ChildData.Left + ChildData.Width;
                mid_x = x_1 > x_2 ? x_1 + 20 : x_2 + 20;
                // Selects the child marker that sits on the child's right edge rather than its
                // left edge.
                normalConnection = false;
            }

            // horizontal from parent
            onSurface.DrawLine(pn, x_1, y_1, mid_x, y_1);
            // o from parent
            onSurface.FillPolygon(br, new Point[] { new Point(x_1 - 1, y_1 - 1),
                                        new Point(x_1 + 6, y_1 - 6),
                                        new Point(x_1 + 6, y_1 + 6),
                                        new Point(x_1 - 1, y_1 - 1)
                                        }); ;

            // vertical
            onSurface.DrawLine(pn, mid_x, y_1, mid_x, y_2);
            // horizontal to child
            onSurface.DrawLine(pn, mid_x, y_2, x_2, y_2);

            // o to child
            if (normalConnection)
                onSurface.FillPolygon(br, new Point[] { 
                                    new Point(x_2 - 6, y_2 - 1), 
                                    new Point(x_2, y_2 - 6),
                                    new Point(x_2, y_2 + 6), 
                                    new Point(x_2 - 6, y_2 - 1) 
                                    }); 
            else
                onSurface.FillPolygon(br, new Point[] { new Point(x_2, y_2 - 6),    
                                    new Point(x_2 + 6, y_2 - 1),
                                    new Point(x_2, y_2 + 6), 
                                    new Point(x_2, y_2 - 6) 
                                    });

        }
    }

    /// <summary>
    /// Owns the back buffer and the list of connections, and keeps the last scroll position at
    /// which every end was re-synced.
    /// </summary>
    public class DBConnectionsRenderer
    {
        /// <summary>
        /// Index into bckgrndColors for the next connection; it wraps after the tenth colour, so
        /// the eleventh link reuses purple.
        /// </summary>
        private int _CurClrIdx;
        private Color[] bckgrndColors = { Color.Purple, Color.Blue, Color.Maroon, Color.Green, Color.Red, Color.Black, Color.DeepPink, Color.Sienna, Color.Plum, Color.Gray };

        public const BufferedGraphics NO_MANAGED_BACK_BUFFER = null;

        private BufferedGraphicsContext GraphicManager;
        private BufferedGraphics ManagedBackBuffer;

        private SolidBrush _whiteFiller = new SolidBrush(Color.White);
        /// <summary>
        /// Area cleared to white before each frame, taken from the buffer's graphics when the
        /// buffer is allocated.
        /// </summary>
        private RectangleF _rectFiller;
        /// <summary>
        /// Container top passed to every connection built by LoadConnections.
        /// </summary>
        private int _VerticalShift;

        private List<ParentChildConnection> _ParentChildConnections = new List<ParentChildConnection>();

        /// <summary>
        /// Scroll position recorded at the last full re-sync; a Move in UpdateConnections compares
        /// the new scroll values against it.
        /// </summary>
        private int _CurrentVerticalScrollPosition;
        public int CurrentVerticalScrollPosition { get { return _CurrentVerticalScrollPosition; } set { _CurrentVerticalScrollPosition = value; } }
        private int _CurrentHorizontalScrollPosition;
        public int CurrentHorizontalScrollPosition { get { return _CurrentHorizontalScrollPosition; } set { _CurrentHorizontalScrollPosition = value; } }

        /// <summary>
        /// Disposes the back buffer and ignores any exception raised while doing so.
        /// </summary>
        public void MemoryCleanup()
        {
            try
            {
                if (ManagedBackBuffer != null) ManagedBackBuffer.Dispose();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Stores the container offset before LoadConnections reads it, then allocates the buffer
        /// for the control's client area.
        /// </summary>
        public void Init(int TablesContainerTop, Control fromControl)
        {
            _VerticalShift = TablesContainerTop;

            GraphicManager = BufferedGraphicsManager.Current;
            // Buffers up to 2000 by 2000 pixels come from the shared context's memory, while
            // larger client areas get a separate temporary buffer on each allocation.
            GraphicManager.MaximumBuffer = new Size(2000, 2000);

            ResetGraphicSize(fromControl);
            LoadConnections();
        }

        /// <summary>
        /// Rebuilds the connection list from the foreign keys of every table and restarts the
        /// colours at the first entry. The rebuilt connections have no ends attached, so none of
        /// them is drawn until UpdateConnections adds their tables.
        /// </summary>
        public void LoadConnections()
        {
            _CurClrIdx = 0;

            // create parentchild relations between tables
            _ParentChildConnections.Clear();
            foreach (TableEntry tbl in DBService.Tables)
            {
                // Tables with a null or empty key list add no connections.
                if (tbl.FKList != null && tbl.FKList.Count > 0)
                {
                    foreach(ForeignKey itm in tbl.FKList) 
                    {
                        // Each key links its parent table and PK_field to the table holding the
                        // key (FK_TableName) and its FK_field.
                        _ParentChildConnections.Add(new ParentChildConnection(itm.ParentTableName, itm.PK_field, itm.FK_TableName, itm.FK_field, _VerticalShift, bckgrndColors[_CurClrIdx]));
                        _CurClrIdx++;
                        if (_CurClrIdx > 9) _CurClrIdx = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the back buffer with one sized to the control's current client rectangle. If
        /// Init has not run, there is no context, so no new buffer is allocated.
        /// </summary>
        public void ResetGraphicSize(Control fromControl)
        {
            if (ManagedBackBuffer != null) ManagedBackBuffer.Dispose();

            if (GraphicManager != null)
            {
                // The buffer is drawn onto the surface that each paint passes to Render, so the
                // control's graphics is needed only while the buffer is allocated.
                using (Graphics target = fromControl.CreateGraphics())
                {
                    ManagedBackBuffer = GraphicManager.Allocate(target, fromControl.ClientRectangle);
                }
                // Recorded here so that Paint clears exactly the new buffer's area.
                _rectFiller = ManagedBackBuffer.Graphics.VisibleClipBounds;
            }
        }

        /// <summary>
        /// Copies Left, Top and Width from each table presentation into every attached connection
        /// end with that table name, then invalidates the control so the next paint redraws. Field
        /// shifts are left unchanged, and ends not yet attached are skipped.
        /// </summary>
        public void ResetAllDBConnectionsPositions(Control toControl, List<DBTablePresentation> tablesList)
        {
            foreach (DBTablePresentation itm in tablesList)
            {
                foreach (ParentChildConnection pc in _ParentChildConnections)
                {
                    if (pc.ParentData != null && pc.ParentData.TblName == itm.TableName)
                    {
                        pc.ParentData.Left = itm.Left;
                        pc.ParentData.Top = itm.Top;
                        pc.ParentData.Width = itm.Width;
                    }

                    if (pc.ChildData != null && pc.ChildData.TblName == itm.TableName)
                    {
                        pc.ChildData.Left = itm.Left;
                        pc.ChildData.Top = itm.Top;
                        pc.ChildData.Width = itm.Width;
                    }
                }
            }
            toControl.Invalidate();
        }

        /// <summary>
        /// Clears the buffer and draws every connection with both ends attached. It then copies the
        /// buffer to the surface in one Render call, so the surface receives the finished frame at
        /// once.
        /// </summary>
        public void Paint(Graphics surface)
        {
            if (ManagedBackBuffer != null)
            {
                ManagedBackBuffer.Graphics.FillRectangle(_whiteFiller, _rectFiller);

                if (_ParentChildConnections != null)
                {
                    for (int j = 0; j < _ParentChildConnections.Count; j++)
                    {
                        // draw only if parent and child are visible
                        if (_ParentChildConnections[j].ParentData != null && _ParentChildConnections[j].ChildData != null)
                            _ParentChildConnections[j].Draw(ManagedBackBuffer.Graphics);
                    }
                    ManagedBackBuffer.Render(surface);
                }
            }
        }

        /// <summary>
        /// Returns the offset of the first entry named FieldName. A null list or a missing name
        /// gives 0, which puts the line at the box's Top.
        /// </summary>
        private int FindVerticalShift(List<FieldPosition> positions, string FieldName)
        {
            if (positions != null)
            {
                foreach (FieldPosition itm in positions)
                {
                    if (itm.FieldName == FieldName)
                        return itm.FieldVerticalShift;
                }
            }
            return 0;
        }

        /// <summary>
        /// Applies one table-level change to every connection end that belongs to conn.TblName. Add
        /// and Delete only change state, while Move also refreshes the control.
        /// </summary>
        public void UpdateConnections(DBConnectionGraphicData conn, ConnectionAction action, int VerticalScrollValue, int HorizontalScrollValue, Control toControl, List<DBTablePresentation> tablesList)
        {
            // Scroll distance, in either axis, that a Move tolerates before every end is re-synced
            // from tablesList.
            int minVerticalScrollChange = 3;

            switch (action)
            {
                case ConnectionAction.Add:
                    foreach (ParentChildConnection pc in _ParentChildConnections)
                    {
                        if (pc.ParentTable == conn.TblName)
                        {
                            // Each end gets its own copy, so a later change to one end never
                            // alters another connection's data. A table linked to itself fills
                            // both ends.
                            pc.ParentData = new DBConnectionGraphicData(conn);
                            pc.ParentData.IsParent = true;
                            pc.ParentData.FieldVerticalShift = FindVerticalShift(conn.VerticalFieldShifts, pc.ParentField);
                        }
                        if (pc.ChildTable == conn.TblName)
                        {
                            pc.ChildData = new DBConnectionGraphicData(conn);
                            pc.ChildData.FieldVerticalShift = FindVerticalShift(conn.VerticalFieldShifts, pc.ChildField);
                            pc.ChildData.IsParent = false;
                        }
                    }
                    break;
                case ConnectionAction.Delete:
                    minVerticalScrollChange = 0;
                    // Detaches the ends instead of removing connections, so a later Add of the
                    // same table restores the link.
                    for (int j = _ParentChildConnections.Count - 1; j >= 0; j--)
                    {
                        if (_ParentChildConnections[j].ParentData != null && _ParentChildConnections[j].ParentData.TblName == conn.TblName)
                        {
                            _ParentChildConnections[j].ParentData = null;
                        }
                        if (_ParentChildConnections[j].ChildData != null && _ParentChildConnections[j].ChildData.TblName == conn.TblName)
                        {
                            _ParentChildConnections[j].ChildData = null;
                        }
                    }
                    break;
                case ConnectionAction.Move:
                    // Only Left and Top follow the move; Width keeps its last copied value.
                    foreach (ParentChildConnection pc in _ParentChildConnections)
                    {
                        if (pc.ParentData != null && pc.ParentData.TblName == conn.TblName)
                        {
                            pc.ParentData.Left = conn.Left;
                            pc.ParentData.Top = conn.Top;
                        }
                        if (pc.ChildData != null && pc.ChildData.TblName == conn.TblName)
                        {
                            pc.ChildData.Left = conn.Left;
                            pc.ChildData.Top = conn.Top;
                        }
                    }
                    // Example: a stored vertical position of 10 and a new value of 15 differ by 5,
                    // which is more than 3, so every end is re-read from tablesList and 15 is
                    // stored. A new value of 12 differs by only 2, so the control is just
                    // invalidated.
                    if (Math.Abs(_CurrentVerticalScrollPosition - VerticalScrollValue) > minVerticalScrollChange || Math.Abs(_CurrentHorizontalScrollPosition - HorizontalScrollValue) > minVerticalScrollChange)
                    {
                        ResetAllDBConnectionsPositions(toControl, tablesList);
                        _CurrentVerticalScrollPosition = VerticalScrollValue;
                        _CurrentHorizontalScrollPosition = HorizontalScrollValue;
                    }
                    else
                        toControl.Invalidate();
                    break;
            }
        }
    }
}
