// Stand-in for the report engine and its Windows Forms viewer. A report file is plain text: each
// non-empty line names one table of the data set that the report shows.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CrystalDecisions.Shared
{
	public enum ExportFormatType { PortableDocFormat, Excel, RichText, WordForWindows, HTML40 }
}

namespace CrystalDecisions.CrystalReports.Engine
{
	public class Database
	{
		public List<string> Tables { get; } = new List<string>();
	}

	public class ReportDocument
	{
		private DataSet dataSet;

		public Database Database { get; } = new Database();
		public bool IsLoaded { get; private set; }
		public string FilePath { get; private set; }

		public void Load(string filename)
		{
			// A missing file makes this stub return quietly and leave the document unloaded,
			// whereas Crystal Reports' Load throws.
			if (!File.Exists(filename))
				return;
			Database.Tables.Clear();
			foreach (string line in File.ReadAllLines(filename))
			{
				string name = line.Trim();
				if (name != "")
					Database.Tables.Add(name);
			}
			FilePath = filename;
			IsLoaded = true;
		}

		public void Close()
		{
			dataSet = null;
			IsLoaded = false;
		}

		public void SetDataSource(DataSet dataSet)
		{
			this.dataSet = dataSet;
		}

		public void ExportToDisk(CrystalDecisions.Shared.ExportFormatType formatType, string fileName)
		{
			// This stub writes the format's name and then the report text as plain text, whatever
			// format is asked for; Crystal Reports writes a file in the chosen format.
			File.WriteAllText(fileName, formatType + Environment.NewLine + GetText());
		}

		/// <summary>
		/// The report file's name, then each table's name and its rows, one line a row, tab-separated.
		/// </summary>
		internal string GetText()
		{
			StringBuilder text = new StringBuilder(Path.GetFileName(FilePath)).AppendLine();
			foreach (string name in Database.Tables)
			{
				text.AppendLine(name);
				if (dataSet != null && dataSet.Tables.Contains(name))
					foreach (DataRow row in dataSet.Tables[name].Rows)
						text.AppendLine(string.Join("\t", row.ItemArray));
			}
			return text.ToString();
		}
	}
}

namespace CrystalDecisions.Windows.Forms
{
	public class ViewerEventArgs : EventArgs { }

	public delegate void RefreshEventHandler(object source, ViewerEventArgs e);

	public class CrystalReportViewer : Control
	{
		private readonly TextBox text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
		private readonly Button refresh = new Button { Text = "Refresh", Dock = DockStyle.Bottom };
		private object reportSource;
		private bool showRefreshButton = true;

		public event RefreshEventHandler ReportRefresh;
		public int ActiveViewIndex { get; set; }
		public bool DisplayGroupTree { get; set; }
		public bool ShowCloseButton { get; set; }
		public bool ShowGroupTreeButton { get; set; }

		public CrystalReportViewer()
		{
			Controls.Add(text);
			Controls.Add(refresh);
			refresh.Click += (sender, e) => ReportRefresh?.Invoke(this, new ViewerEventArgs());
		}

		public bool ShowRefreshButton
		{
			get { return showRefreshButton; }
			set { showRefreshButton = refresh.Visible = value; }
		}

		public object ReportSource
		{
			get { return reportSource; }
			set
			{
				reportSource = value;
				CrystalDecisions.CrystalReports.Engine.ReportDocument report = value as CrystalDecisions.CrystalReports.Engine.ReportDocument;
				text.Text = report == null ? "" : report.GetText();
			}
		}
	}
}
