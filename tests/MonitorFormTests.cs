/*
 * Drives MonitorForm directly, reaching its private members by name, to check theme colours and
 * DPI row height, the save and load round trip, clearing, auto-scroll, tooltips, address filtering
 * and how received bytes group into rows. Each test builds its own form in a using block so it is
 * disposed at the end, and shows it only where scrolling or a dialog is involved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Galsanor.Comms;
using Galsanor.Comms.Win;
using Galsanor.WinUtils;
using Xunit;
using static Ui;

public class MonitorFormTests
{
  [Fact]
  public void DarkThemeColoursTheGridAndButtonsAndRowsScaleByDpi()
  {
    using (var light = new MonitorForm())
    using (var dark = new MonitorForm(true))
    {
      Assert.Equal(Color.FromArgb(20, 20, 20), Grid(dark).BackgroundColor);
      Assert.Equal(Color.White, Grid(dark).DefaultCellStyle.ForeColor);
      Assert.Equal(Color.FromArgb(40, 40, 40), Get<DataGridViewButtonExColumn>(dark, "colBtn").ButtonFaceColor);
      Assert.NotEqual(Grid(dark).BackgroundColor, Grid(light).BackgroundColor);
      // The light theme leaves ButtonFaceColor empty, so its button cells fall back to the system
      // button; the row height must cover 16 pixels scaled by DpiX / 96, for example 24 at 144
      // DPI.
      Assert.True(Get<DataGridViewButtonExColumn>(light, "colBtn").ButtonFaceColor.IsEmpty);
      using (var g = light.CreateGraphics())
        Assert.True(Grid(light).RowTemplate.Height >= (int)(16 * g.DpiX / 96));
    }
  }

  [Fact]
  public void SavedEventsLoadBackIntoTheGridButNotIntoTheNextSave()
  {
    using (var f = new MonitorForm())
    {
      var tx = Evt(MonitorEventType.DataTx, "a:1", 0x41, 0x42);
      f.AddEvent(tx);
      f.AddEvent(Evt(MonitorEventType.Info, "a:1"));
      var serializer = Get<XmlSerializer>(f, "serializer");
      var file = new MemoryStream();
      // Serializes the form's incomingEvents list with the form's own serializer; the round trip
      // must keep every field.
      serializer.Serialize(file, Get<List<MonitorEvent>>(f, "incomingEvents").ToArray());

      file.Position = 0;
      var loaded = (MonitorEvent[])serializer.Deserialize(file);
      Assert.Equal(tx.timestamp, loaded[0].timestamp);
      Assert.Equal(new byte[] { 0x41, 0x42 }, loaded[0].data);
      Assert.Equal("a:1", loaded[0].address);
      Assert.Equal("DataTx", loaded[0].info);
      Assert.Equal(MonitorEventType.Info, loaded[1].evtType);

      Call(f, "clearAll");
      // Rows built from loaded events show their data both as hex and as text, 0x41 0x42 giving
      // "AB", yet incomingEvents stays empty, so a later save holds none of them.
      Grid(f).Rows.AddRange((DataGridViewRow[])Call(f, "createDgvRows", new object[] { loaded }));
      Assert.Equal("41 42", Cell(f, 0, "colEvent").Trim());
      Assert.Equal("AB", Cell(f, 0, "colInfo").Trim());
      Assert.Empty(Get<List<MonitorEvent>>(f, "incomingEvents"));

      // A file that is no log fails to load, and leaves the file closed and the monitor running.
      // The timer types the path into Mono's Open dialog and presses Open.
      var bad = Path.GetTempFileName();
      File.WriteAllText(bad, "not a log");
      f.Show();
      var answer = new System.Windows.Forms.Timer { Interval = 100 };
      answer.Tick += (s, e) =>
      {
        answer.Stop();
        var dialog = Application.OpenForms.Cast<Form>().Last();
        dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = bad;
        ((Button)dialog.AcceptButton).PerformClick();
      };
      answer.Start();
      // The handler runs through reflection, so the load's exception arrives wrapped in
      // TargetInvocationException.
      Assert.Throws<TargetInvocationException>(() => Call(f, "toolStripButtonLoad_Click", null, EventArgs.Empty));
      Assert.True(Get<System.Windows.Forms.Timer>(f, "timer").Enabled);
      // Opening with FileShare.None succeeds only if no handle is still open on the file, which
      // shows the failed load closed it.
      new FileStream(bad, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
      File.Delete(bad);
    }
  }

  [Fact]
  public void ClearEmptiesTheGridAndTheSaveListAndBlanksTheNextDt()
  {
    using (var f = new MonitorForm())
    {
      f.AddEvent(Evt(MonitorEventType.Info, "a"));
      f.AddEvent(Evt(MonitorEventType.Info, "a"));
      Tick(f);
      // The second row's DT starts with '+' because it follows an earlier event; after clearing,
      // the first new row has no earlier event, so its DT is blank.
      Assert.StartsWith("+", Cell(f, 1, "colDT"));

      Call(f, "clearToolStripButton_Click", null, EventArgs.Empty);
      Assert.Equal(0, Grid(f).RowCount);
      Assert.Empty(Get<List<MonitorEvent>>(f, "incomingEvents"));

      f.AddEvent(Evt(MonitorEventType.Info, "a"));
      Tick(f);
      Assert.Equal("", Cell(f, 0, "colDT"));
    }
  }

  [Fact]
  public void AutoScrollFollowsNewRowsUntilTheUserScrollsUp()
  {
    using (var f = new MonitorForm())
    {
      f.Show();
      var follow = Get<ToolStripButton>(f, "scrollToolStripButton");
      for (int i = 0; i < 100; i++)
        f.AddEvent(Evt(MonitorEventType.Info, "a"));
      Tick(f);
      Assert.True(follow.Checked);
      // With 100 rows and follow on, the grid scrolls so that the last row, index 99, is the first
      // one displayed.
      Assert.Equal(99, Grid(f).FirstDisplayedScrollingRowIndex);

      // Two small upward scrolls stand for the user scrolling up, which must turn follow off.
      Call(f, "dgv_Scroll", null, new ScrollEventArgs(ScrollEventType.SmallDecrement, 40));
      Call(f, "dgv_Scroll", null, new ScrollEventArgs(ScrollEventType.SmallDecrement, 30));
      Assert.False(follow.Checked);
    }
  }

  [Fact]
  public void ToolTipsShowTimeDescriptionCutTextAndTheDecodeHint()
  {
    using (var f = new MonitorForm())
    {
      var info = Evt(MonitorEventType.Info, "a");
      info.info = new string('x', 1200);
      f.AddEvent(info);
      f.AddEvent(Evt(MonitorEventType.DataTx, "a", 1, 2));
      Tick(f);

      Assert.Equal(info.timestamp.ToString(), ToolTip(f, 0, "colT"));
      var tip = ToolTip(f, 0, "colEvent");
      Assert.StartsWith("Информация" + Environment.NewLine + "xxx", tip);
      Assert.EndsWith("[показаны не все данные!]", tip);
      // The tip is cut to 1000 characters, counting the description line before the text, and the
      // notice follows, so its length is 1000 plus the notice's length.
      Assert.Equal(1000 + "\r\n\r\n [показаны не все данные!]".Length, tip.Length);
      Assert.StartsWith("Передача данных", ToolTip(f, 1, "colInfo"));
      // An Info row shows '-' as the button column's tip, while a data row shows the decode hint.
      Assert.Equal("-", ToolTip(f, 0, "colBtn"));
      Assert.Equal("Декодировать пакет", ToolTip(f, 1, "colBtn"));
    }
  }

  [Fact]
  public void ChoosingAnAddressShowsOnlyItsRowsLaterOnesToo()
  {
    using (var f = new MonitorForm())
    {
      f.AddEvent(Evt(MonitorEventType.Info, "a"));
      f.AddEvent(Evt(MonitorEventType.Info, "b"));
      Tick(f);
      var filter = Get<ToolStripComboBox>(f, "filterComboBox");
      filter.Items.AddRange(new object[] { "[все]", "a", "b" });

      // Choosing "b" hides the "a" rows, including one added after the choice; index 0, "[все]",
      // shows every row again.
      filter.SelectedIndex = 2;
      f.AddEvent(Evt(MonitorEventType.Info, "a"));
      f.AddEvent(Evt(MonitorEventType.Info, "b"));
      Tick(f);
      var visible = Grid(f).Rows.Cast<DataGridViewRow>().Where(r => r.Visible).Select(r => Cell(f, r.Index, "colAddr"));
      Assert.Equal(new[] { "b", "b" }, visible);

      filter.SelectedIndex = 0;
      Assert.All(Grid(f).Rows.Cast<DataGridViewRow>(), r => Assert.True(r.Visible));
    }
  }

  [Fact]
  public void EachRxBurstGetsItsOwnRowAtStartAndAfterAPause()
  {
    using (var f = new MonitorForm())
    {
      f.AddEvent(Evt(MonitorEventType.DataRx, "a", 1, 2));
      f.AddEvent(Evt(MonitorEventType.DataRx, "a", 3));
      f.AddEvent(Evt(MonitorEventType.DataTx, "a", 9, 9));
      f.AddEvent(Evt(MonitorEventType.DataRx, "a", 4, 5));
      // Rx(1,2) and Rx(3) merge into one row, Tx(9,9) ends that burst, and Rx(4,5) starts another.
      Tick(f);
      Thread.Sleep(350);
      Tick(f);
      Thread.Sleep(20);
      // After the 350 ms pause, Rx(6) gets a row of its own instead of joining 04 05, and that row
      // has a later timestamp.
      f.AddEvent(Evt(MonitorEventType.DataRx, "a", 6));
      Tick(f);
      Thread.Sleep(350);
      Tick(f);

      var rows = Grid(f).Rows.Cast<DataGridViewRow>().ToArray();
      Assert.Equal(new[] { "01 02 03", "09 09", "04 05", "06" }, rows.Select(r => Cell(f, r.Index, "colEvent").Trim()));
      var events = rows.Select(r => (MonitorEvent)r.Cells[0].Value).ToArray();
      Assert.Equal(new[] { MonitorEventType.DataRx, MonitorEventType.DataTx, MonitorEventType.DataRx, MonitorEventType.DataRx }, events.Select(e => e.evtType).ToArray());
      Assert.Equal(new byte[] { 4, 5 }, events[2].data);
      Assert.True(events[3].timestamp > events[2].timestamp);
    }
  }
}
