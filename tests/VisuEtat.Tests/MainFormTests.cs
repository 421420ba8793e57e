using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CrystalDecisions.Windows.Forms;
using Xunit;

namespace VisuEtat.Tests
{
	/// <summary>
	/// MainForm's fields are static: these tests stay in one class so that they never run at once.
	/// </summary>
	public class MainFormTests : IDisposable
	{
		private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		private readonly string rpt;
		private readonly string xml;
		private readonly List<string> shownTitles = new List<string>();

		public MainFormTests()
		{
			rpt = Write("r.rpt", "Client\n\nCommande\n");
			xml = Write("d.xml", Data("Dupont"));
			MainForm.rptFile = MainForm.xmlFile = MainForm.expFile = MainForm.viewFile = MainForm.appTitle = "";
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private string Write(string name, string text)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		private static string Data(string name)
		{
			return "<D><Client><Nom>" + name + "</Nom><Ville>Lyon</Ville></Client><Commande><Numero>7</Numero></Commande></D>";
		}

		private static string[] Report(string name)
		{
			return new[] { "r.rpt", "Client", name + "\tLyon", "Commande", "7" };
		}

		private static string[] ViewerLines(MainForm form)
		{
			string text = form.Controls.OfType<CrystalReportViewer>().Single().Controls.OfType<TextBox>().Single().Text;
			return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Runs Main as the program starts; each window or message it opens is closed once shown and
		/// its title kept in shownTitles.
		/// </summary>
		private void RunMain(params string[] args)
		{
			shownTitles.Clear();
			EventHandler close = (sender, e) =>
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				{
					shownTitles.Add(form.Text);
					form.Close();
				}
			};
			Application.Idle += close;
			try
			{
				typeof(MainForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
			finally
			{
				Application.Idle -= close;
			}
		}

		[Fact]
		public void ExportFormatFollowsExtension()
		{
			foreach (var (extension, format) in new[] { ("pdf", "PortableDocFormat"), ("xls", "Excel"), ("rtf", "RichText"), ("doc", "WordForWindows"), ("htm", "HTML40") })
			{
				string file = Path.Combine(dir, "out." + extension);
				RunMain(rpt, xml, file, "0");
				Assert.Equal(new[] { format }.Concat(Report("Dupont")), File.ReadAllLines(file));
				Assert.NotEmpty(shownTitles);
			}
			RunMain(rpt, xml, Path.Combine(dir, "out.txt"), "0");
			Assert.False(File.Exists(Path.Combine(dir, "out.txt")));

			// A data file that is not XML is reported, and nothing is exported.
			string xls = Write("d.xls", "\u00d0\u00cf\u0011\u00e0");
			RunMain(rpt, xls, Path.Combine(dir, "d.pdf"), "0");
			Assert.Equal(new[] { xls }, shownTitles);
			Assert.False(File.Exists(Path.Combine(dir, "d.pdf")));
		}

		[Fact]
		public void FourthArgumentOneEndsAfterExport()
		{
			string file = Path.Combine(dir, "out.pdf");
			try
			{
				RunMain(rpt, xml, file, "1");
			}
			catch (Win32Exception)
			{
				// Mono 6.8 cannot open a document with its application.
			}
			Assert.True(File.Exists(file));
			Assert.Empty(shownTitles);
		}

		[Fact]
		public void ViewerShowsReportWithDataRows()
		{
			MainForm.rptFile = rpt;
			MainForm.xmlFile = xml;
			using (MainForm form = new MainForm())
				Assert.Equal(Report("Dupont"), ViewerLines(form));

			// A report with no tables reads no data file.
			MainForm.rptFile = Write("vide.rpt", "");
			MainForm.xmlFile = Path.Combine(dir, "absent.xml");
			using (MainForm form = new MainForm())
				Assert.Equal(new[] { "vide.rpt" }, ViewerLines(form));

			// A data file that is not XML, such as a spreadsheet, is reported; the window still opens.
			string xls = Write("d.xls", "\u00d0\u00cf\u0011\u00e0");
			RunMain(rpt, xls);
			Assert.Equal(2, shownTitles.Count);
			Assert.Equal(xls, shownTitles[0]);
		}

		[Fact]
		public void RefreshRereadsDataFile()
		{
			MainForm.rptFile = rpt;
			MainForm.xmlFile = xml;
			using (MainForm form = new MainForm())
			{
				form.Show();
				Write("d.xml", Data("Martin"));
				form.Controls.OfType<CrystalReportViewer>().Single().Controls.OfType<Button>().Single().PerformClick();
				Assert.Equal(Report("Martin"), ViewerLines(form));
			}
		}

		[Fact]
		public void FifthArgumentSetsWindowTitle()
		{
			// The report is not loaded: the window keeps the title that InitializeComponent gives it.
			RunMain(Path.Combine(dir, "absent.rpt"), xml);
			string defaultTitle = shownTitles.Single();
			Assert.NotEmpty(defaultTitle);
			RunMain(rpt, xml);
			Assert.Equal(new[] { defaultTitle }, shownTitles);
			RunMain(rpt, xml, Path.Combine(dir, "out.pdf"), "0", "Mon état");
			Assert.Equal(new[] { "Mon état" }, shownTitles);
		}
	}
}
