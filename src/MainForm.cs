using System;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Windows.Forms;
using CrystalDecisions.Shared;

namespace VisuEtat
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Main sets these before the form is built. The constructor asks only for the ones still
		/// empty and stores the user's choices, so a refresh reuses the same files.
		/// </summary>
		public static string rptFile = "";
		public static string xmlFile = "";
		public static string expFile = "";
		public static string viewFile = "";
		public static string appTitle = "";

		private CrystalDecisions.Windows.Forms.CrystalReportViewer crystalReportViewer;
		private System.ComponentModel.Container components = null;
		#region private void crystalReportViewer_ReportRefresh(object sender, System.EventArgs e)
		/// <summary>
		/// Action réalisée sur le CrystalReportViewer lors de l'appuie
		/// sur le bouton de rafraichissement
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void crystalReportViewer_ReportRefresh(object sender, CrystalDecisions.Windows.Forms.ViewerEventArgs eventArgs)
		{
			// Each refresh builds a new document and rereads both files from disk, so changes made
			// to them since the last view are shown.
			ReportDocument cDoc = new ReportDocument();

			// Chargement du fichier d'état
			cDoc.Load(rptFile);
			if (cDoc.IsLoaded)
			{
				if (cDoc.Database.Tables.Count > 0)
				{
					DataSet set = new DataSet();
				    set.ReadXml(xmlFile);
					cDoc.SetDataSource(set);
				}

				// Affichage de l'état, puis fermeture du document affiché jusque-là
				ReportDocument shownDoc = (ReportDocument)this.crystalReportViewer.ReportSource;
				this.crystalReportViewer.ReportSource = cDoc;
				shownDoc.Close();
			}
			return;
		}
		#endregion

		public MainForm()
		{
			InitializeComponent();

			ReportDocument cDoc = new ReportDocument();

			// Récupération du nom du fichier d'état
			if (rptFile == "")
			{
				System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
				ofd.Title = "Sélectionnez le fichier à afficher";
				ofd.Filter = "Fichiers de rapport (*.rpt)|*.rpt|Tous les fichiers (*.*)|*.*";
				ofd.InitialDirectory = "";
				if (ofd.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					rptFile = ofd.FileName;
					cDoc.Load(rptFile);
				}
			}
			else
			{
				cDoc.Load(rptFile);
			}

			// Vérifie que le fichier d'état a été chargé correctement
			if (!cDoc.IsLoaded)
				return;

			// A report with no database tables is shown without asking for a data file.
			if (cDoc.Database.Tables.Count > 0)
			{
				// Récupération du nom du fichier de données
				if (xmlFile == "")
				{
					System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
					ofd.Title = "Sélectionnez le fichier de données";
					ofd.Filter = "Fichiers XML (*.xml)|*.xml|Fichiers XLS (*.xls)|*.xls|Tous les fichiers (*.*)|*.*";
					ofd.InitialDirectory = System.IO.Path.GetDirectoryName(xmlFile != "" ? xmlFile : cDoc.FilePath);
					// Cancelling here leaves the viewer empty, with the default title and no
					// refresh handler attached.
					if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
						return;
					xmlFile = ofd.FileName;
				}

				// Ajout du fichier XML en tant que source de donnée
				DataSet set = new DataSet();
				try
				{
					set.ReadXml(xmlFile);
				}
				catch (System.Xml.XmlException e)
				{
					// A data file that is not XML, such as a spreadsheet, is reported and leaves the
					// viewer empty.
					System.Windows.Forms.MessageBox.Show(e.Message, xmlFile);
					return;
				}
				cDoc.SetDataSource(set);
			}

			// Modification du titre de l'IHM
			if (appTitle != "")
				this.Text = appTitle;

			// Action réalisée sur le CrystalReportViewer lors du rafraichissement
			this.crystalReportViewer.ReportRefresh += new CrystalDecisions.Windows.Forms.RefreshEventHandler(this.crystalReportViewer_ReportRefresh);

			this.crystalReportViewer.DisplayGroupTree = false;
			this.crystalReportViewer.ShowCloseButton = false;
			this.crystalReportViewer.ShowGroupTreeButton = false;
			this.crystalReportViewer.ShowRefreshButton = true;
			this.crystalReportViewer.ReportSource = cDoc;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
			
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.crystalReportViewer = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
			this.SuspendLayout();
			// 
			// crystalReportViewer
			// 
			this.crystalReportViewer.ActiveViewIndex = -1;
			this.crystalReportViewer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.crystalReportViewer.Location = new System.Drawing.Point(0, 0);
			this.crystalReportViewer.Name = "crystalReportViewer";
			this.crystalReportViewer.ReportSource = null;
			this.crystalReportViewer.Size = new System.Drawing.Size(592, 466);
			this.crystalReportViewer.TabIndex = 0;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(592, 466);
			this.Controls.Add(this.crystalReportViewer);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(600, 500);
			this.Name = "MainForm";
			this.Text = "COVADIS - Visualisation d'un état";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Arguments are positional. To set the window title (fifth argument), all four earlier
			// arguments must be given.
			if (args.Length > 0)
				rptFile = args[0];
			if (args.Length > 1)
				xmlFile = args[1];
			if (args.Length > 2)
				expFile = args[2];
			if (args.Length > 3)
				viewFile = args[3];
			if (args.Length > 4)
				appTitle = args[4];

			// Mode automatique
			if (rptFile != "" && xmlFile != "" && expFile != "")
			{
				ReportDocument cDoc = new ReportDocument();

				// Chargement du fichier d'état
				cDoc.Load(rptFile);
				if (cDoc.IsLoaded)
				{
					// Ajout du fichier de données
					DataSet set = new DataSet();
					try
					{
						set.ReadXml(xmlFile);
					}
					catch (System.Xml.XmlException e)
					{
						// A data file that is not XML is reported, and the program ends.
						System.Windows.Forms.MessageBox.Show(e.Message, xmlFile);
						return;
					}
					cDoc.SetDataSource(set);

					// Exportation du rapport
					if (expFile.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
					    cDoc.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, expFile);
					else if (expFile.EndsWith("xls", StringComparison.OrdinalIgnoreCase))
					    cDoc.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.Excel, expFile);
					else if (expFile.EndsWith("rtf", StringComparison.OrdinalIgnoreCase))
					    cDoc.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.RichText, expFile);
					else if (expFile.EndsWith("doc", StringComparison.OrdinalIgnoreCase))
					    cDoc.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.WordForWindows, expFile);
					else if (expFile.EndsWith("htm", StringComparison.OrdinalIgnoreCase))
					    cDoc.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.HTML40, expFile);
					else
						expFile = "";
					cDoc.Close();

					// The program ends here only when the export ran and the fourth argument is
					// exactly "1", and above when the data file is not XML. In every other case,
					// including a completed export, it goes on to open the viewer window.
					if (expFile != "" && viewFile == "1")
					{
						// Ouverture du fichier exporté avec l'application associée
						// Starting a file path opens it with the application associated with its
						// extension.
						System.Diagnostics.Process.Start(expFile);
						return;
					}
				}
			}

			// Affichage de l'IHM
			Application.Run(new MainForm());
		}
	}
}
