/*
 * Shows communication events as a live grid. Other code hands MonitorEvent objects to AddEvent,
 * which only appends them to a locked list, and a 200 ms UI timer moves the unseen tail of that
 * list into grid rows. While rows are built, consecutive received-data chunks from one address
 * merge into a single row, which closes when another kind of event or another address arrives, or
 * after 300 ms without new data. Each row keeps its event in a hidden column that the filter,
 * colouring, tooltips and decode button read back. The decode button turns a row's hex text back
 * into bytes, picks SPBus or M4 framing and shows a field-by-field description with checksum
 * results, and the event list can be saved to and loaded from XML files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;

using Galsanor.Utils;
using Galsanor.WinUtils;
using Galsanor.Meters;
using Galsanor.Comms;
using Galsanor.Comms.Protocols;
using Galsanor.Comms.Protocols.SPBus;
using Galsanor.Comms.Protocols.M4;
using System.Linq;
using Galsanor.Comms.Connections;

namespace Galsanor.Comms.Win
{
  /// <summary>
  /// AddEvent touches shared state only under the lock on incomingEvents, so it can be called while
  /// the timer runs. Every other member works on grid controls and runs on the form's UI thread.
  /// </summary>
  public class MonitorForm : Form
  {
    /// <summary>
    /// darkMode chooses the grid palette and the event colours; all sizes are scaled from 96 DPI
    /// values by the factor measured here.
    /// </summary>
    public MonitorForm(bool darkMode = false)
    {
      InitializeComponent();

      this.darkMode = darkMode;
      // Keeps the designer caption so that loading a file can show it followed by the file name.
      title = this.Text;
      // Columns are fixed in the designer, and rows are filled by CreateCells in column order, so
      // no data binding is involved.
      dgv.AutoGenerateColumns = false;
      colEvent.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
      colInfo.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
      colDataLength.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
      // Automatic row sizing is off because setRowHeight sets each row's height from its data
      // length.
      dgv.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
      foreach (DataGridViewColumn c in dgv.Columns)
      {
        c.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
      }

      // The time cell shows only the time of day to milliseconds; the tooltip shows the full
      // timestamp.
      dgv.Columns[colT.Index].DefaultCellStyle.Format = "HH:mm:ss.fff";
      dgv.AllowUserToAddRows = false;
      dgv.AllowUserToDeleteRows = false;

      // настройка масштабирования DPI
      var g = CreateGraphics();
      // Example: at 144 DPI the factor is 1.5, so the base row height of 16 becomes 24 before the
      // font check below.
      dpiScalingFactor = g.DpiX / 96.0;
      g.Dispose();
      defaultRowHeight = (int)(16.0 * dpiScalingFactor);
      // A row must hold a whole line of the grid's font and the cell's padding, or Mono draws no
      // text in it.
      defaultRowHeight = Math.Max(defaultRowHeight, dgv.DefaultCellStyle.Font.Height + 4);

      dgv.RowTemplate.Height = defaultRowHeight;
      // Designer widths are at 96 DPI; at factor 1.5 the 685-pixel event column becomes 1027
      // pixels.
      foreach (DataGridViewColumn c in dgv.Columns)
        c.Width = (int)(c.Width * dpiScalingFactor);

      // Toolbar icons and height get the same DPI factor as the grid.
      toolStrip1.ImageScalingSize = new Size((int)(16.0 * dpiScalingFactor), (int)(16.0 * dpiScalingFactor));
      toolStrip1.Height = (int)(25.0 * dpiScalingFactor);

      // Тёмная тема
      Color backColor = Color.FromArgb(40, 40, 40);
      Color alternatingRowsBackColor = Color.FromArgb(50, 50, 50);

      // Dark mode replaces the designer's light grid, header and toolbar colours; headers need
      // EnableHeadersVisualStyles off to take a custom back colour.
      if (darkMode)
      {
        dgv.BackgroundColor = Color.FromArgb(20, 20, 20);
        dgv.ForeColor = Color.White;
        dgv.DefaultCellStyle.BackColor = backColor;
        dgv.DefaultCellStyle.ForeColor = Color.White;
        dgv.AlternatingRowsDefaultCellStyle.BackColor = alternatingRowsBackColor;
        dgv.AlternatingRowsDefaultCellStyle.ForeColor = Color.White;
        dgv.EnableHeadersVisualStyles = false;
        dgv.ColumnHeadersDefaultCellStyle.BackColor = backColor;
        dgv.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
        toolStrip1.BackColor = backColor;
        filterComboBox.BackColor = backColor;
        filterComboBox.ForeColor = Color.White;
      }

      // Цвета событий
      eventColors.Clear();
      if (darkMode)
      {
        // dgv_CellFormatting reads these colours for the Event and Info columns only.
        eventColors.Add(MonitorEventType.DataRx, Color.LightSkyBlue);
        eventColors.Add(MonitorEventType.DataTx, Color.Salmon);
        eventColors.Add(MonitorEventType.Info, Color.Violet);
        eventColors.Add(MonitorEventType.Error, Color.Red);
        eventColors.Add(MonitorEventType.FrameType, Color.Lime);

        // The button column draws its own face, so it gets the dark colours separately.
        colBtn.ButtonFaceColor = backColor;
        colBtn.ButtonTextColor = Color.White;
      }
      else
      {
        eventColors.Add(MonitorEventType.DataRx, Color.Blue);
        eventColors.Add(MonitorEventType.DataTx, Color.DarkRed);
        eventColors.Add(MonitorEventType.Error, Color.Red);
        eventColors.Add(MonitorEventType.Info, Color.Violet);
        eventColors.Add(MonitorEventType.FrameType, Color.Green);
      }
    }

    #region DataGridView
    /// <summary>
    /// Supplies tooltips per cell: the full timestamp for the time column, the event type
    /// description plus the cell text for the Event and Info columns, and the decode hint for the
    /// button column.
    /// </summary>
    private void dgv_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
    {
      if (e.RowIndex < 0 || e.RowIndex > dgv.Rows.Count)
        return;

      // The hidden colEvtObj column holds the MonitorEvent itself; it is null only if a row was
      // built without one.
      var evt = dgv.Rows[e.RowIndex].Cells[colEvtObj.Index].Value as MonitorEvent;

      if (e.ColumnIndex == colT.Index)
      {
        if (evt != null)
          e.ToolTipText = evt.timestamp.ToString();
      }
      else if (e.ColumnIndex == colEvent.Index || e.ColumnIndex == colInfo.Index)
      {
        var description = "";
        if (evt != null) description = EnumDescription.GetDescription(evt.evtType) + Environment.NewLine;

        var tip = description + Convert.ToString(dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
        // Long hex dumps are cut to 1000 characters so the tooltip stays readable, and a note
        // tells the user that text is missing.
        if (tip.Length > 1000)
        {
          tip = tip.Substring(0, 1000);
          tip += "\r\n\r\n [показаны не все данные!]";
        }
        e.ToolTipText = tip;
      }

      // Only received and sent data rows can be decoded, so other rows show a dash instead of the
      // button hint.
      if (e.ColumnIndex == colBtn.Index)
      {
        if (evt.evtType == MonitorEventType.DataRx || evt.evtType == MonitorEventType.DataTx)
          e.ToolTipText = colBtn.ToolTipText;
        else
          e.ToolTipText = "-";
      }
    }
    #endregion

    /// <summary>
    /// Activate gives the form focus and BringToFront raises it in the z-order.
    /// </summary>
    internal void ToFront()
    {
      Activate();
      this.BringToFront();
    }

    /// <summary>
    /// Rebuilds the filter list on every drop-down from the addresses of the current connections,
    /// each listed once with no sorting, with the show-all item first.
    /// </summary>
    private void filterComboBox_DropDown(object sender, EventArgs e)
    {
      var connections = CommMonitor.GetConnections();
      HashSet<string> keys = new HashSet<string>();
      for (int i = 0; i < connections.Length; i++)
      {
        if (!keys.Contains(connections[i].address))
          keys.Add(connections[i].address);
      }

      filterComboBox.Items.Clear();
      filterComboBox.Items.Add(ALL_ITEMS);
      filterComboBox.Items.AddRange(keys.ToArray());
    }

    /// <summary>
    /// Blank text or the show-all item clears the filter; otherwise the chosen address is applied
    /// to every existing row, and appendRowToList applies it to new rows.
    /// </summary>
    private void filterComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      // filter events
      addressFilter = null;
      if (!string.IsNullOrWhiteSpace(filterComboBox.Text) && filterComboBox.Text != ALL_ITEMS)
        addressFilter = filterComboBox.Text;
      foreach (DataGridViewRow r in dgv.Rows)
        applyFilter(r);
    }

    // The grid is not bound, so rows are filtered by hiding them; null shows every row.
    string addressFilter;
    void applyFilter(DataGridViewRow r)
    {
      // Exact, case-sensitive comparison of the filter with the row's address cell text.
      r.Visible = addressFilter == null || addressFilter == Convert.ToString(r.Cells[colAddr.Index].Value);
    }

    /// <summary>
    /// Scrolling up, that is to a smaller position than last time, turns auto-scroll off so new
    /// rows do not pull the view away; the toolbar button turns it back on.
    /// </summary>
    private void dgv_Scroll(object sender, ScrollEventArgs e)
    {
      if (e.NewValue < lastScroll)
        scrollToolStripButton.Checked = false;
      lastScroll = e.NewValue;
    }
    #region Private Fields
    private double dpiScalingFactor = 0;
    /// <summary>
    /// lastHex, lastTxt and lastData accumulate one run of received chunks until flushRxAcc turns
    /// the run into a row.
    /// </summary>
    StringBuilder lastHex = new StringBuilder();
    StringBuilder lastTxt = new StringBuilder();
    List<byte> lastData = new List<byte>();
    string title;
    bool darkMode;
    /// <summary>
    /// Time the last received chunk was processed; DateTime.MinValue means no run is pending.
    /// </summary>
    DateTime lastRxTime;
    static Dictionary<MonitorEventType, Color> eventColors = new Dictionary<MonitorEventType, Color>();
    static readonly string FILE_DLG_FILTER = "файлы монитора связи (*.mevt)|*.mevt";
    /// <summary>
    /// Every event added since the last clear, kept so it can be saved; ieHead marks the first one
    /// the grid has not shown yet.
    /// </summary>
    List<MonitorEvent> incomingEvents = new List<MonitorEvent>();
    #endregion

    #region DataViewGrid
    const string ALL_ITEMS = "[все]";
    /// <summary>
    /// Caps a row at five lines; longer data is clipped in the grid but the decode view and tooltip
    /// still read the whole cell value.
    /// </summary>
    const int MAX_LINES_IN_ROW = 5;
    readonly int defaultRowHeight;
    int lastScroll = 0;
    DateTime lastDisplayedEventTimestamp = DateTime.MinValue;
    const int DATA_WIDTH = 32;
    /// <summary>
    /// Clone of the event that began the pending received run, or of the last other event;
    /// createDgvRows compares its type and address with the next event.
    /// </summary>
    MonitorEvent lastEvt;
    /// <summary>
    /// Builds one row and adds it to rl. The dT cell is the gap to the previous row built, hidden
    /// rows included: 12:00:00.100 after 12:00:00.350 gives +0.250, and the first row after a clear
    /// has an empty dT.
    /// </summary>
    void appendRowToList(List<DataGridViewRow> rl, MonitorEvent evt, string evtText, string info)
    {
      string deltaStr = string.Empty;
      var dt = lastDisplayedEventTimestamp;
      if (dt != DateTime.MinValue)
        deltaStr = "+" + (evt.timestamp - dt).TotalSeconds.ToString("F3");

      var row = new DataGridViewRow();

      // Values follow column order: event object, time, delta, address, hex or info text, data
      // length, button (null, it shows the column text), and text.
      row.CreateCells(dgv, evt,
        evt.timestamp, deltaStr,
        evt.address, evtText, Convert.ToString(evt.data?.Length), null, info);

      setRowHeight(row);
      applyFilter(row);

      // Updated even for rows hidden by the filter, so deltas always count from the previous event
      // of any address.
      lastDisplayedEventTimestamp = evt.timestamp;
      rl.Add(row);
    }



    /// <summary>
    /// Shows the decode button only when the event has data, and sizes the row to its number of
    /// 32-byte lines.
    /// </summary>
    void setRowHeight(DataGridViewRow r)
    {
      var evt = r.Cells[colEvtObj.Index].Value as MonitorEvent;
      var cell = r.Cells[colBtn.Index] as DataGridViewButtonCellEx;

      if (evt == null || evt.data == null || evt.data.Length == 0)
      {
        cell.VisibleEx = false;
        return;
      }
      else
      {
        cell.VisibleEx = true;
      }

      // Ceiling division: 70 bytes give (70 + 31) / 32 = 3 lines, so the row is three base
      // heights; 200 bytes give 7 lines, capped at 5.
      int dataLines = ((evt.data.Length + DATA_WIDTH - 1) / DATA_WIDTH);
      int neededHeight = Math.Min(MAX_LINES_IN_ROW * defaultRowHeight, dataLines * defaultRowHeight);

      if (r.Height != neededHeight)
        r.Height = neededHeight;
    }
    #endregion

    #region Формирование строки
    string byteArrayToHex(byte[] b, int start, int len)
    {
      // BitConverter gives 0A-1B; replacing dashes gives 0A 1B with no trailing space, which is
      // why callers add a space between merged chunks.
      return BitConverter.ToString(b, start, len).Replace('-', ' ');
    }

    /// <summary>
    /// Cuts s into pieces of lineLength characters, each ending in a newline. Example: 40 bytes of
    /// hex are 119 characters, giving a 96-character line of 32 bytes and a 23-character line of 8
    /// bytes.
    /// </summary>
    string toLines(string s, int lineLength)
    {
      var sb = new StringBuilder(s.Length + 128);
      for (int i = 0; i < s.Length; i += lineLength)
      {
        sb.AppendLine(s.Substring(i, Math.Min(s.Length - i, lineLength)));
      }
      return sb.ToString();
    }

    /// <summary>
    /// Bytes below 32 become dots so control codes do not break the cell; the rest are decoded with
    /// code page 866, one character per byte, so text lines line up with hex lines.
    /// </summary>
    string byteArrayToText(byte[] b, int start, int len)
    {
      var unprintable = new byte[len];
      for (int i = 0; i < len; i++)
        unprintable[i] = b[i] < 32 ? (byte)'.' : b[i];
      return Encoding.GetEncoding(866).GetString(unprintable);
    }
    #endregion

    #region Добавление в аккумулятор
    /// <summary>
    /// Turns a pending received run into one row whose event is lastEvt with its data set to every
    /// merged byte, then empties the buffers. lastRxTime is reset in every case, so the timer stops
    /// waiting for a flush.
    /// </summary>
    void flushRxAcc(List<DataGridViewRow> ldr)
    {
      if (lastEvt != null && lastHex.Length > 0)
      {
        string hexs = toLines(lastHex.ToString(), 3 * DATA_WIDTH);
        string txts = toLines(lastTxt.ToString(), DATA_WIDTH);
        lastEvt.data = lastData.ToArray();
        appendRowToList(ldr, lastEvt, hexs, txts);
        lastHex.Clear();
        lastTxt.Clear();
        lastData.Clear();
      }
      lastRxTime = DateTime.MinValue;
    }
    #endregion

    #region Buttons
    /// <summary>
    /// The lock is taken again inside clearAll; C# locks are reentrant on one thread, so this does
    /// not block.
    /// </summary>
    private void clearToolStripButton_Click(object sender, EventArgs e)
    {

      lock (incomingEvents)
      {
        clearAll();
      }
    }
    #endregion

    /// <summary>
    /// Empties the event list and grid together. ieHead goes back to 0 so it still indexes the
    /// list, and a pending received run is dropped rather than flushed.
    /// </summary>
    private void clearAll()
    {
      lock (incomingEvents)
      {
        incomingEvents.Clear();
        ieHead = 0;
        lastRxTime = DateTime.MinValue;
        lastHex.Clear();
        lastTxt.Clear();
        lastData.Clear();
        dgv.Rows.Clear();
        lastDisplayedEventTimestamp = DateTime.MinValue;
      }
    }

    #region Public Interface
    /// <summary>
    /// Only queues the event; its row appears on the next timer tick, up to 200 ms later.
    /// </summary>
    public void AddEvent(MonitorEvent evt)
    {
      lock (incomingEvents)
      {
        incomingEvents.Add(evt);
      }
    }
    #endregion

    /// <summary>
    /// Colours the Event and Info text by event type.
    /// </summary>
    private void dgv_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
      if (e.RowIndex > dgv.Rows.Count - 1)
        return;

      var row = dgv.Rows[e.RowIndex];
      if (row == null)
        return;

      if (e.ColumnIndex == colEvent.Index || e.ColumnIndex == colInfo.Index)
      {
        var evt = row.Cells[colEvtObj.Index].Value as MonitorEvent;
        if (evt == null) return;
        // A type without a color gets the default value, Color.Empty.
        eventColors.TryGetValue(evt.evtType, out var color);

        e.CellStyle.ForeColor = color;
      }
    }

    int ieHead = 0;
    /// <summary>
    /// Converts events to rows in order. Received chunks are merged: Rx [01 02] then Rx [03] from
    /// one address, then Tx, give one received row with 3 bytes, 01 02 03, followed by the sent
    /// row. A run still open when the batch ends stays pending for the next tick or the timer's
    /// flush.
    /// </summary>
    DataGridViewRow[] createDgvRows(MonitorEvent[] events)
    {
      var newRows = new List<DataGridViewRow>(events.Length);

      foreach (var evt in events)
      {
        if (evt.evtType == MonitorEventType.DataRx)
        {
          // A new run starts when nothing is accumulated, which also keeps a null lastEvt from
          // being read, or when the previous event was not received data or came from another
          // address.
          if (lastHex.Length == 0 || (lastEvt.evtType != MonitorEventType.DataRx || lastEvt.address != evt.address))
          {
            flushRxAcc(newRows);
            lastEvt = evt.Clone();
          }
          // Received events are expected to carry data; the bytes, hex and text all grow together
          // so the final row matches its data length.
          lastData.AddRange(evt.data);
          lastHex.Append(byteArrayToHex(evt.data, 0, evt.data.Length));
          lastHex.Append(' ');
          lastTxt.Append(byteArrayToText(evt.data, 0, evt.data.Length));
          // Processing time, not the event's timestamp, so the 300 ms wait counts from when the
          // chunk reached the grid.
          lastRxTime = DateTime.Now;
        }
        else
        {
          // Any pending run is closed first so rows keep the order of events.
          flushRxAcc(newRows);
          // Events without data show their info text in the Event column and leave the Text column
          // empty.
          string hexs = evt.info;
          string txts = null;
          if (evt.evtType == MonitorEventType.DataTx)
          {
            hexs = toLines(byteArrayToHex(evt.data, 0, evt.data.Length), 3 * DATA_WIDTH);
            txts = toLines(byteArrayToText(evt.data, 0, evt.data.Length), DATA_WIDTH);
          }

          appendRowToList(newRows, evt, hexs, txts);
          lastEvt = evt.Clone();
        }
      }
      return newRows.ToArray();
    }

    /// <summary>
    /// Takes a snapshot of the unseen events under the lock and builds rows outside it, so AddEvent
    /// waits only for the copy.
    /// </summary>
    private void timer_Tick(object sender, EventArgs e)
    {
      MonitorEvent[] events;

      lock (incomingEvents)
      {
        // Example: with 10 events and ieHead 7, events 7 to 9 are taken and ieHead becomes 10.
        events = incomingEvents.GetRange(ieHead, incomingEvents.Count - ieHead).ToArray();
        ieHead = incomingEvents.Count;
      }

      if (events.Length == 0)
      {
        if (lastRxTime != DateTime.MinValue)
        {
          // заворачиваем накопленное в строку
          if ((DateTime.Now - lastRxTime).TotalMilliseconds > 300)
          {
            var tmpRows = new List<DataGridViewRow>(1);
            flushRxAcc(tmpRows);
            // flushRxAcc adds at most one row here; this path does not auto-scroll.
            if (tmpRows.Count > 0)
              dgv.Rows.Add(tmpRows[0]);
          }
        }
        return;
      }

      var newRows = createDgvRows(events);
      if (newRows.Length > 0)
        dgv.Rows.AddRange(newRows);

      // GetLastRow returns -1 when no row is visible, so scrolling is skipped for an empty or
      // fully filtered grid.
      var lastVisible = dgv.Rows.GetLastRow(DataGridViewElementStates.Visible);
      if (scrollToolStripButton.Checked && lastVisible >= 0)
        dgv.FirstDisplayedScrollingRowIndex = lastVisible;
    }

    /// <summary>
    /// For data rows, the button opens a text view with the decoded packet followed by the row's
    /// hex and text cells.
    /// </summary>
    private void dgv_CellClick(object sender, DataGridViewCellEventArgs e)
    {
      if (e.RowIndex < 0)
        return;

      var dgvRow = dgv.Rows[e.RowIndex];
      var evt = dgvRow.Cells[colEvtObj.Index].Value as MonitorEvent;
      if (evt == null)
        return;

      if (e.ColumnIndex == colBtn.Index)
      {
        if (evt.evtType == MonitorEventType.DataRx || evt.evtType == MonitorEventType.DataTx)
        {

          var text = "================================ Decode ===============================\r\n";
          // The local title hides the form field of the same name within this block.
          interpretPacket(dgvRow, out var title, out var description);
          text += title + "\r\n\r\n" + description;

          var hex = dgv.Rows[e.RowIndex].Cells[colEvent.Index].Value as string;
          text += "\r\n================================= Hex =================================\r\n" + hex + "\r\n";


          var txt = dgv.Rows[e.RowIndex].Cells[colInfo.Index].Value as string;
          text += "\r\n================================= Text ================================\r\n" + txt + "\r\n\r\n";

          NotepadHelper.ShowMessage(text, Application.ProductName);
        }
      }
    }

    #region Decode
    /// <summary>
    /// Returns SPBus, M4 or null from byte patterns alone; packets under 6 bytes are never matched.
    /// Marker positions below zero mean the pair was not found.
    /// </summary>
    BusProtocolType? detectProtocol(byte[] rawPkt)
    {
      if (rawPkt.Length < 6) return null;

      var headPos = SPBusPacket.FindMarker(rawPkt, 0, rawPkt.Length, 0x10, 0x01);

      if (headPos >= 0)
      {
        int a = SPBusPacket.FindMarker(rawPkt, 0, rawPkt.Length, 0x10, (byte)SPBusCommand.address_query);
        int h = SPBusPacket.FindMarker(rawPkt, 0, rawPkt.Length, 0x10, (byte)SPBusCommand.head);
        int m = SPBusPacket.FindMarker(rawPkt, 0, rawPkt.Length, 0x10, (byte)SPBusCommand.start_m);

        if (headPos >= 0 && a > 0)
        {
          // SPBus needs the address-query marker 2 or 4 bytes after the 0x10 0x01 marker, and the
          // head marker before the start_m marker, both after the first.
          if (a - headPos == 2 || a - headPos == 4)
          {
            if (h > 0 && m > 0 && headPos < h && h < m)
              return BusProtocolType.SPBus;
          }
        }
      }

      // Extended M4 frame: the length is bytes 5 and 6, low byte first, and the total must be 7
      // header bytes plus that length plus 2 CRC bytes. Length 05 00 gives 5, so a frame of 14
      // bytes matches.
      if (rawPkt.Length > 6 && rawPkt[0] == 0x10 && rawPkt[2] == (byte)M4Opcode.AddrExt)
      {
        int len = rawPkt[6] << 8 | rawPkt[5];
        var frameLen = 7 + len + 2;
        if (frameLen == rawPkt.Length)
          return BusProtocolType.M4;
      }

      // Fallback: a leading 0x10 and a byte of value 22 anywhere in the packet is taken as M4.
      if (rawPkt[0] == 0x10 && rawPkt.Contains((byte)22))
      {
        return BusProtocolType.M4;
      }

      return null;
    }


    /// <summary>
    /// Decodes frames that sit back to back in buf, starting at offset 0; each pass reads one frame
    /// from frameStart and ends with i on its checksum, then the loop adds 2.
    /// </summary>
    private void describeM4Packet(FlowDir fDir, byte[] buf, out string title, out string desc)
    {
      var sb = new StringBuilder();
      var pkt = new M4Packet();

      title = "--- протокол M4 ---";

      int i;
      for (i = 0; i < buf.Length; i += 2)
      {
        var frameStart = i;

        // Frame layout: byte 0 is the start byte, byte 1 is NT, byte 2 the function code or the
        // extended marker.
        pkt.NT = buf[frameStart + 1];

        pkt.FunctionCode = (M4Opcode)buf[frameStart + 2];
        int len;

        // Extended frame: byte 3 is the packet ID, byte 4 the attributes, bytes 5 and 6 the length
        // low byte first, byte 7 the real function code, then len - 1 data bytes. The length
        // counts the function byte, so the payload length printed below is the data length plus 1.
        if (pkt.FunctionCode == M4Opcode.AddrExt)
        {
          sb.AppendLine("=== пакет M4 ext (0x90) ===");
          pkt.Extended = true;
          pkt.ID = buf[frameStart + 3];
          pkt.Attributes = buf[frameStart + 4];
          len = (buf[frameStart + 6] << 8) | buf[frameStart + 5];
          pkt.FunctionCode = (M4Opcode)buf[frameStart + 7];

          pkt.Data = new byte[len - 1];
          Array.Copy(buf, frameStart + 8, pkt.Data, 0, len - 1);
          // After this, i = frameStart+8. Adding the data length then puts i on the CRC.
          i += 8; // emulates packet with length in NT field
        }
        else
        {
          sb.AppendLine("=== пакет M4 legacy ===");
          // Responses take their data length from the table for the function code; requests, and
          // responses it has no length for, assume the whole buffer minus 5 framing bytes.
          int? m4legacyRespDataLen = null;
          if (fDir == FlowDir.Response)
            m4legacyRespDataLen = M4Protocol.GetLegacyResponseDataLen(pkt.FunctionCode);

          if (m4legacyRespDataLen == null)
          {
            m4legacyRespDataLen = buf.Length - 5;
            // More than 64 data bytes is reported as a decode failure, and no frame is described.
            if (m4legacyRespDataLen > 64)
            {
              title = "decode failure";
              desc = "unrecognized L4 data (too long)";
              return;
            }
          }
          pkt.Data = new byte[m4legacyRespDataLen.Value];
          Array.Copy(buf, frameStart + 3, pkt.Data, 0, m4legacyRespDataLen.Value);
          // After this, i = frameStart+3. Adding the data length then puts i on the checksum byte.
          i += 3; // emulates packet with length in NT field
        }

    

        i += pkt.Data.Length;

        sb.AppendFormat("NT=0x{0:X2}\r\n", pkt.NT);
        if (pkt.Extended)
          sb.AppendFormat("pktID=0x{0:X2}, attr=0x{1:X2}, payloadLen={2}\r\n", pkt.ID, pkt.Attributes, pkt.Data.Length + 1);
        sb.AppendFormat("Функция: 0x{0:X2} - {1}\r\n", (byte)pkt.FunctionCode, pkt.FunctionCode.ToString());
        sb.AppendFormat("Данные: {0} байт(а)\r\n", pkt.Data.Length);
        sb.AppendLine();

        if (pkt.Extended)
        {
          // Only tag-carrying functions get a per-tag breakdown; ParseTag returns the bytes it
          // consumed, which moves j to the next tag.
          if (pkt.FunctionCode == M4Opcode.WriteTag || pkt.FunctionCode == M4Opcode.WriteParams)
          {
            int j = 0;
            while (j < pkt.Data.Length)
            {
              object o;
              byte tag = pkt.Data[j];
              int bytesParsed = Galsanor4M.ParseTag(pkt.Data, j, out o);

              string dataUnit = "";
              string dataValue = "";

              if (o == null)
                dataUnit = "<null>";
              else
              {
                switch (tag)
                {
                  case 0x04:
                    dataUnit = "OCTET STRING";
                    break;
                  case 0x4A:
                    dataUnit = "PNUM";
                    break;
                  case 0x4B:
                    // Flag tags are named by bit count: with 4 bytes consumed, 2 of them are the
                    // tag and length, so 2 data bytes give FLAGS_16.
                    dataUnit = "FLAGS_" + ((bytesParsed - 2)*8);
                    break;
                  case 0x46:
                    dataUnit = "ACK";
                    break;
                  case 0x55:
                    dataUnit = "ERR";
                    break;
                  default:
                    dataUnit = o.GetType().Name;
                    break;
                }

                if (tag == 0x4B)
                { // флаги
                  dataValue = Conversions.ArrayToString((byte[])o, ",");
                }
                else if (o is byte[])
                {
                  int valueLength = ((byte[])o).Length;
                  // Byte values of 256 or more are shown only as a size to keep the text short.
                  if (valueLength < 256)
                  {
                    dataValue = BitConverter.ToString(o as byte[]).Replace('-', ' ');
                  }
                  else
                  {
                    dataValue = "[" + valueLength.ToString() + " bytes of data]";
                  }
                }
                else
                {
                  dataValue = o.ToString();
                }
              }

              var s = string.Format("тэг 0x{0:X2}({1}): '{2}'", tag, dataUnit, dataValue);
              sb.AppendLine(s);
              j += bytesParsed;
            }
          }

          // The CRC is stored high byte first. It covers NT through the end of the data: 7 + data
          // bytes starting at frameStart+1.
          UInt16 crc16 = (UInt16)((buf[i] << 8) | buf[i + 1]);
          UInt16 crc16expected = 0;
          Protocol.CRC16(ref crc16expected, buf, frameStart + 1, 7 + pkt.Data.Length);
          // OK when the stored and computed CRC match; otherwise the expected value is shown.
          var crc16verify = crc16 == crc16expected ? "OK" : $"FAIL (ожидаемое 0x{crc16expected:X4})";

          sb.AppendLine();
          sb.AppendFormat("CRC16: 0x{0:X4} {1}\r\n", crc16, crc16verify);
        }
        else
        {
          sb.AppendLine(BitConverter.ToString(pkt.Data).Replace('-', ' '));

          // i sits on the checksum byte here, right after the data.
          var cs = buf[i];
          // The 8-bit checksum covers NT, the function byte and the data: 2 + data bytes starting
          // at frameStart+1.
          var cs8 = Galsanor4.Checksum8(buf, frameStart + 1, 2 + pkt.Data.Length);
          var verifyMessage = cs == cs8 ? "OK" : $"FAIL (ожидаемое 0x{cs8:X2})";

          sb.AppendLine();
          sb.AppendFormat("CS8: 0x{0:X2} {1}\r\n", cs, verifyMessage);
        }

        sb.AppendLine("-------------------------------");
      }

      desc = sb.ToString();

    }

    /// <summary>
    /// Lists addresses, data head, function, each record's fields in quotes and the CRC check for
    /// one SPBus packet parsed by SPBusPacket.Parse.
    /// </summary>
    private void describeSPBusPacket(byte[] bytes, out string title, out string desc)
    {
      title = "--- магистральный протокол СПСеть ---";
      var bpkt = SPBusPacket.Parse(bytes);

      var sb = new StringBuilder();

      // The source and destination line appears only when both addresses were parsed.
      if (bpkt.DAD != null && bpkt.SAD != null)
        sb.AppendFormat("src 0x{0:X2} -> dst 0x{1:X2}\r\n", bpkt.SAD, bpkt.DAD);

      if (!string.IsNullOrEmpty(bpkt.DataHead))
        sb.AppendFormat("DataHead: '{0}'\r\n", bpkt.DataHead);

      sb.AppendFormat("Функция: 0x{0:X2} - {1}\r\n", (byte)bpkt.Func, bpkt.Func.ToString());
      sb.AppendLine("---------");

      for (var j = 0; j < bpkt.Records.Count; j++)
      {
        var fields = new StringBuilder();
        for (int i = 0; i < bpkt.Records[j].FieldCount; i++)
          fields.AppendFormat("'{0}', ", bpkt.Records[j].Fields[i]);
        // Drops the last comma and space after the final field.
        if (fields.Length > 0)
          fields.Remove(fields.Length - 2, 2);
        sb.AppendFormat("{0}\r\n", fields);
      }

      UInt16 crc16expected = 0;
      // The CRC covers everything after the first two bytes and before the last two, which hold it
      // high byte first; a 20-byte packet is checked over bytes 2 to 17 against bytes 18 and 19.
      Protocol.CRC16(ref crc16expected, bytes, 2, bytes.Length - 4);
      var crc16 = (UInt16)((bytes[bytes.Length - 2] << 8) | bytes[bytes.Length - 1]);
      sb.AppendLine("---------");
      sb.AppendFormat("CRC16 0x{0:X4} {1}\r\n", crc16, crc16 == crc16expected ? "OK" : "FAIL");

      desc = sb.ToString();
    }

    /// <summary>
    /// Rebuilds the bytes from the Event cell text instead of the event, so a merged received run
    /// decodes as one packet. Any exception during detection or decoding becomes an error title
    /// with the exception type and message; when no protocol matches, both strings stay empty.
    /// </summary>
    private void interpretPacket(DataGridViewRow row, out string title, out string description)
    {
      var evt = row.Cells[colEvtObj.Index].Value as MonitorEvent;
      // Line breaks and spaces are removed, so 10 01 0A plus a newline becomes 10010A, giving 3
      // bytes; an odd final digit is ignored by the division below.
      var hex = Convert.ToString(row.Cells[colEvent.Index].Value).Replace(Environment.NewLine, "").Replace(" ", "");
      var len = hex.Length / 2;
      var bytes = new byte[len];
      for (int i = 0; i < len; i++)
      {
        bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
      }

      description = "";
      title = "";
      try
      {
        var p = detectProtocol(bytes);

        if (p == BusProtocolType.SPBus)
        {
          describeSPBusPacket(bytes, out title, out description);
        }
        else if (p == BusProtocolType.M4)
        {
          FlowDir fd;
          // Received data is decoded as a response and sent data as a request, which decides
          // whether legacy frames use the response length table.
          if (evt.evtType == MonitorEventType.DataRx)
          {
            fd = FlowDir.Response;
          }
          else if (evt.evtType == MonitorEventType.DataTx)
          {
            fd = FlowDir.Request;
          }
          else
          {
            throw new Exception("wrong event type");
          }
          describeM4Packet(fd, bytes, out title, out description);
        }
      }
      catch (Exception x)
      {
        title = "Ошибка";
        description = x.GetType().Name + "\r\n" + x.Message;
      }
    }

    private enum FlowDir
    {
      Request = 0,
      Response = 1,
    }
    #endregion

    #region Save/Load
    /// <summary>
    /// Saves and loads the event array as XML under an events root element.
    /// </summary>
    XmlSerializer serializer = new XmlSerializer(typeof(MonitorEvent[]), new XmlRootAttribute() { ElementName = "events" });
    const string MON_FILE_EXT = "mevt";

    /// <summary>
    /// Writes every event since the last clear, including rows hidden by the filter and events not
    /// yet shown. The default name is built from the current time, and the lock holds AddEvent back
    /// while the file is written.
    /// </summary>
    private void toolStripButtonSave_Click(object sender, EventArgs e)
    {
      using (var d = new SaveFileDialog())
      {
        d.Filter = FILE_DLG_FILTER;
        d.DefaultExt = MON_FILE_EXT;
        d.FileName = DateTime.Now.ToString("dd-MMM-yyyy_HH-mm") + "." + MON_FILE_EXT;
        d.AutoUpgradeEnabled = true;
        if (d.ShowDialog(this) == DialogResult.OK)
        {
          using (var fs = new FileStream(d.FileName, FileMode.Create))
          lock (incomingEvents)
          {
            serializer.Serialize(fs, incomingEvents.ToArray());
          }
        }
      }
    }


    /// <summary>
    /// Replaces the current view with a saved file. The timer is stopped so it cannot build rows
    /// during the load, and the finally block restarts it even if reading fails.
    /// </summary>
    private void toolStripButtonLoad_Click(object sender, EventArgs e)
    {
      using (var d = new OpenFileDialog())
      {
        d.Filter = FILE_DLG_FILTER;
        d.DefaultExt = MON_FILE_EXT;
        d.AutoUpgradeEnabled = true;

        if (d.ShowDialog(this) == DialogResult.OK)
        {
          using (new WaitCursor())
          {
            using (var fs = new FileStream(d.FileName, FileMode.Open))
            lock (incomingEvents)
            {
              timer.Enabled = false;
              try
              {
                clearAll();
                var evts = (MonitorEvent[])serializer.Deserialize(fs);
                // Loaded events go straight into the grid and are not added to incomingEvents,
                // which stays empty after clearAll until new events arrive. A received run at the
                // end of the file stays pending until the timer flushes it.
                var newRows = createDgvRows(evts);
                dgv.Rows.AddRange(newRows);
              }
              finally
              {
                timer.Enabled = true;
              }
            }

            // Shows the loaded file's name after the original caption.
            Text = title + " - " + d.FileName;
          }
        }
      }
    }

    #endregion

    #region Designer

    /// <summary>
    /// Disposes the designer's components, including the timer, before the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Designer setup: the timer ticks every 200 ms and starts enabled, auto-scroll starts
		/// checked, and the event column is hidden.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MonitorForm));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.cellToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonLoad = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSave = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.filterComboBox = new System.Windows.Forms.ToolStripComboBox();
			this.clearToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.scrollToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.dgv = new System.Windows.Forms.DataGridView();
			this.colEvtObj = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colT = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colDT = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colAddr = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colEvent = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colDataLength = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colBtn = new Galsanor.WinUtils.DataGridViewButtonExColumn();
			this.colInfo = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgv)).BeginInit();
			this.SuspendLayout();
			// 
			// timer
			// 
			this.timer.Enabled = true;
			this.timer.Interval = 200;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// cellToolTip
			// 
			this.cellToolTip.AutoPopDelay = 32000;
			this.cellToolTip.InitialDelay = 500;
			this.cellToolTip.ReshowDelay = 100;
			this.cellToolTip.ToolTipTitle = "test";
			// 
			// toolStrip1
			// 
			this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.toolStripButtonLoad,
									this.toolStripButtonSave,
									this.toolStripSeparator3,
									this.filterComboBox,
									this.clearToolStripButton,
									this.toolStripSeparator1,
									this.scrollToolStripButton,
									this.toolStripSeparator2});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Padding = new System.Windows.Forms.Padding(0, 0, 3, 0);
			this.toolStrip1.Size = new System.Drawing.Size(1376, 31);
			this.toolStrip1.TabIndex = 5;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripButtonLoad
			// 
			this.toolStripButtonLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonLoad.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonLoad.Image")));
			this.toolStripButtonLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonLoad.Name = "toolStripButtonLoad";
			this.toolStripButtonLoad.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonLoad.Text = "toolStripButton2";
			this.toolStripButtonLoad.ToolTipText = "Загрузить события";
			this.toolStripButtonLoad.Click += new System.EventHandler(this.toolStripButtonLoad_Click);
			// 
			// toolStripButtonSave
			// 
			this.toolStripButtonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSave.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSave.Image")));
			this.toolStripButtonSave.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSave.Name = "toolStripButtonSave";
			this.toolStripButtonSave.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonSave.Text = "toolStripButton1";
			this.toolStripButtonSave.ToolTipText = "Сохранить события";
			this.toolStripButtonSave.Click += new System.EventHandler(this.toolStripButtonSave_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 31);
			// 
			// filterComboBox
			// 
			this.filterComboBox.Name = "filterComboBox";
			this.filterComboBox.Size = new System.Drawing.Size(180, 31);
			this.filterComboBox.ToolTipText = "Фильтр";
			this.filterComboBox.DropDown += new System.EventHandler(this.filterComboBox_DropDown);
			this.filterComboBox.SelectedIndexChanged += new System.EventHandler(this.filterComboBox_SelectedIndexChanged);
			// 
			// clearToolStripButton
			// 
			this.clearToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.clearToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("clearToolStripButton.Image")));
			this.clearToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.clearToolStripButton.Name = "clearToolStripButton";
			this.clearToolStripButton.Size = new System.Drawing.Size(28, 28);
			this.clearToolStripButton.Text = "Очистить";
			this.clearToolStripButton.Click += new System.EventHandler(this.clearToolStripButton_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
			// 
			// scrollToolStripButton
			// 
			this.scrollToolStripButton.Checked = true;
			this.scrollToolStripButton.CheckOnClick = true;
			this.scrollToolStripButton.CheckState = System.Windows.Forms.CheckState.Checked;
			this.scrollToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.scrollToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("scrollToolStripButton.Image")));
			this.scrollToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.scrollToolStripButton.Name = "scrollToolStripButton";
			this.scrollToolStripButton.Size = new System.Drawing.Size(28, 28);
			this.scrollToolStripButton.Text = "Автоматическая прокрутка";
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 31);
			// 
			// dgv
			// 
			this.dgv.AllowUserToAddRows = false;
			this.dgv.AllowUserToDeleteRows = false;
			dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
			this.dgv.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			this.dgv.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dgv.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
			this.dgv.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgv.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
									this.colEvtObj,
									this.colT,
									this.colDT,
									this.colAddr,
									this.colEvent,
									this.colDataLength,
									this.colBtn,
									this.colInfo});
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopLeft;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dgv.DefaultCellStyle = dataGridViewCellStyle3;
			this.dgv.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dgv.Location = new System.Drawing.Point(0, 31);
			this.dgv.Margin = new System.Windows.Forms.Padding(4);
			this.dgv.Name = "dgv";
			dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dgv.RowHeadersDefaultCellStyle = dataGridViewCellStyle4;
			this.dgv.RowHeadersVisible = false;
			this.dgv.RowHeadersWidth = 40;
			this.dgv.RowTemplate.Height = 18;
			this.dgv.RowTemplate.ReadOnly = true;
			this.dgv.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.dgv.Size = new System.Drawing.Size(1376, 846);
			this.dgv.TabIndex = 0;
			this.dgv.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellClick);
			this.dgv.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgv_CellFormatting);
			this.dgv.CellToolTipTextNeeded += new System.Windows.Forms.DataGridViewCellToolTipTextNeededEventHandler(this.dgv_CellToolTipTextNeeded);
			this.dgv.Scroll += new System.Windows.Forms.ScrollEventHandler(this.dgv_Scroll);
			// 
			// colEvtObj
			// 
			this.colEvtObj.HeaderText = "evtObj";
			this.colEvtObj.MinimumWidth = 8;
			this.colEvtObj.Name = "colEvtObj";
			this.colEvtObj.Visible = false;
			this.colEvtObj.Width = 150;
			// 
			// colT
			// 
			this.colT.DataPropertyName = "timestamp";
			this.colT.HeaderText = "T";
			this.colT.MinimumWidth = 8;
			this.colT.Name = "colT";
			this.colT.Width = 150;
			// 
			// colDT
			// 
			this.colDT.DataPropertyName = "deltaT";
			this.colDT.HeaderText = "dT";
			this.colDT.MinimumWidth = 8;
			this.colDT.Name = "colDT";
			this.colDT.Width = 60;
			// 
			// colAddr
			// 
			this.colAddr.DataPropertyName = "address";
			this.colAddr.HeaderText = "Адрес";
			this.colAddr.MinimumWidth = 8;
			this.colAddr.Name = "colAddr";
			this.colAddr.ReadOnly = true;
			this.colAddr.Width = 50;
			// 
			// colEvent
			// 
			this.colEvent.DataPropertyName = "eventText";
			this.colEvent.HeaderText = "Событие";
			this.colEvent.MinimumWidth = 8;
			this.colEvent.Name = "colEvent";
			this.colEvent.ReadOnly = true;
			this.colEvent.Width = 685;
			// 
			// colDataLength
			// 
			this.colDataLength.DataPropertyName = "dataLen";
			this.colDataLength.HeaderText = "Длина";
			this.colDataLength.MinimumWidth = 8;
			this.colDataLength.Name = "colDataLength";
			this.colDataLength.ReadOnly = true;
			this.colDataLength.Width = 85;
			// 
			// colBtn
			// 
			this.colBtn.HeaderText = "[D]";
			this.colBtn.MinimumWidth = 8;
			this.colBtn.Name = "colBtn";
			this.colBtn.ReadOnly = true;
			this.colBtn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.colBtn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			this.colBtn.Text = "»";
			this.colBtn.ToolTipText = "Декодировать пакет";
			this.colBtn.UseColumnTextForButtonValue = true;
			this.colBtn.Width = 30;
			// 
			// colInfo
			// 
			this.colInfo.DataPropertyName = "extraInfo";
			this.colInfo.HeaderText = "Текст";
			this.colInfo.MinimumWidth = 8;
			this.colInfo.Name = "colInfo";
			this.colInfo.Width = 285;
			// 
			// MonitorForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(1376, 877);
			this.Controls.Add(this.dgv);
			this.Controls.Add(this.toolStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "MonitorForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Монитор обмена";
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgv)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		System.ComponentModel.IContainer components;
		/// <summary>
		/// Drives timer_Tick, which moves queued events into the grid.
		/// </summary>
		System.Windows.Forms.Timer timer;
		System.Windows.Forms.ToolTip cellToolTip;
		System.Windows.Forms.ToolStrip toolStrip1;
		System.Windows.Forms.ToolStripComboBox filterComboBox;
		System.Windows.Forms.ToolStripButton scrollToolStripButton;
		System.Windows.Forms.ToolStripButton clearToolStripButton;
		System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		System.Windows.Forms.DataGridView dgv;
		System.Windows.Forms.ToolStripButton toolStripButtonSave;
		System.Windows.Forms.ToolStripButton toolStripButtonLoad;
		System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        /// <summary>
        /// Hidden column whose cells hold the MonitorEvent objects that the filter, colours,
        /// tooltips and decoding read back.
        /// </summary>
        System.Windows.Forms.DataGridViewTextBoxColumn colEvtObj;
        System.Windows.Forms.DataGridViewTextBoxColumn colT;
        System.Windows.Forms.DataGridViewTextBoxColumn colDT;
        System.Windows.Forms.DataGridViewTextBoxColumn colAddr;
        System.Windows.Forms.DataGridViewTextBoxColumn colEvent;
        System.Windows.Forms.DataGridViewTextBoxColumn colDataLength;
        /// <summary>
        /// Button column for decoding; setRowHeight shows its button only on rows that carry data.
        /// </summary>
        Galsanor.WinUtils.DataGridViewButtonExColumn colBtn;
        DataGridViewTextBoxColumn colInfo;
		#endregion
	}
}
