/*
 * Drives SwarmmakerForm through xUnit as a shown window, reading and writing its private fields
 * and calling its private methods by reflection, so each test depends on those member names. Each
 * test gets a fresh form and a fresh random temp folder from the constructor, and Dispose removes
 * both. Frame paints through DrawToBitmap, and the export, clip and animation tests advance the
 * form by calling it repeatedly. The settings tests write and read XML files in the folder. The
 * key tests raise OnKeyDown directly and check Handled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Glow.Tests {
	/// <summary>
	/// Each test shows the form as Main does and reaches its private members by reflection.
	/// Frames are painted through the form's Paint event (DrawToBitmap), as the timer's
	/// Invalidate would.
	/// </summary>
	public class SwarmmakerFormTests : IDisposable {
		/// <summary>
		/// Matches only non-public instance members; for a public or static name, GetField or
		/// GetMethod returns null and the helper throws NullReferenceException.
		/// </summary>
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		private readonly SwarmmakerForm form = new SwarmmakerForm();
		/// <summary>
		/// A random name under the temp path keeps each test's files apart, which Files relies on
		/// because it lists everything in the folder.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public SwarmmakerFormTests() {
			Directory.CreateDirectory(folder);
			form.Show();
		}

		public void Dispose() {
			form.Dispose();
			// Recursive delete removes the PNG and XML files the tests leave behind.
			Directory.Delete(folder, true);
		}

		private object Field(string name) {
			return typeof(SwarmmakerForm).GetField(name, Private).GetValue(form);
		}

		private void SetField(string name, object value) {
			typeof(SwarmmakerForm).GetField(name, Private).SetValue(form, value);
		}

		private object Call(string name, params object[] arguments) {
			return typeof(SwarmmakerForm).GetMethod(name, Private).Invoke(form, arguments);
		}

		private NumericUpDown Number(string name) {
			// Controls share a numericUpDown prefix, so Number("Trail") reads the field
			// numericUpDownTrail.
			return (NumericUpDown) Field("numericUpDown" + name);
		}

		private IEnumerable<NumericUpDown> Numbers() {
			// Only NumericUpDown controls placed directly in panelSettings are returned.
			return ((Panel) Field("panelSettings")).Controls.OfType<NumericUpDown>();
		}

		private ColorDialog ColorDialog {
			get { return (ColorDialog) Field("colorDialog"); }
		}

		private KeyEventArgs Press(Keys key) {
			KeyEventArgs e = new KeyEventArgs(key);
			// Calls Control.OnKeyDown on the form so its key handling runs without a real key
			// press; the returned args carry Handled back to the test.
			typeof(Control).GetMethod("OnKeyDown", Private).Invoke(form, new object[] { e });
			return e;
		}

		private Bitmap Frame() {
			Bitmap screen = new Bitmap(form.ClientSize.Width, form.ClientSize.Height);
			form.DrawToBitmap(screen, new Rectangle(Point.Empty, screen.Size));
			return screen;
		}

		/// <summary>The bitmap's place: centred between the settings panel and the status bar.</summary>
		private Rectangle BitmapSquare() {
			int top = ((Panel) Field("panelSettings")).Bottom;
			int bottom = ((StatusBar) Field("statusBar")).Top;
			int size = (int) Number("BitmapSize").Value;
			// With a 500-pixel-wide client, size 128, panel bottom 100 and status bar top 400, the
			// square starts at x (500-128)/2 = 186 and y 100 + (300-128)/2 = 186.
			return new Rectangle((form.ClientSize.Width - size) / 2, top + (bottom - top - size) / 2, size, size);
		}

		/// <summary>What buttonSave_Click does once its dialog returns a PNG file name.</summary>
		private void StartExport(string name) {
			((SaveFileDialog) Field("saveFileDialog")).FileName = Path.Combine(folder, name);
			// A negative frame number starts export with a warm-up pass: with 30 frames the
			// counter starts at -30, and the export test expects no files until that many frames
			// are painted.
			SetField("currentFrameNumber", -(int) Number("Frames").Value);
		}

		private string[] Files() {
			// Sorting the names makes the sequence comparisons independent of file system order.
			return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name).ToArray();
		}

		private static string Setting(XmlDocument xml, string name) {
			// Returns the value attribute of the first matching Setting; if no setting matches,
			// SelectSingleNode gives null and reading Value throws.
			return xml.SelectSingleNode("//Setting[@name='" + name + "']/@value").Value;
		}

		[Fact]
		public void StartsWithItsIconAndTheTimerPaintsFrames() {
			Assert.Equal(new Size(32, 32), form.Icon.Size);
			// Each paint moves the swarm on by one frame step, 2π / (frames * count).
			double fiveFrames = 5 * Math.PI * 2 / 30 / 15;
			// The five-second bound makes a stopped timer fail the assertion instead of hanging
			// the test.
			DateTime end = DateTime.Now.AddSeconds(5);
			while ((double) Field("angleStart") < fiveFrames && DateTime.Now < end) {
				// DoEvents pumps the message queue so the form's timer can tick and paint on this
				// thread.
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.True((double) Field("angleStart") >= fiveFrames);
		}

		[Fact]
		public void PreviewShowsTheSwarmInItsColourInsideTheBitmapMovesAndReleasesEachFrame() {
			ColorDialog.Color = Color.Red;
			for (int i = 0; i < (int) Number("Frames").Value; i++) {
				Frame();
			}
			Bitmap first = Frame();
			Bitmap second = Frame();
			Rectangle square = BitmapSquare();
			int particlePixels = 0;
			bool moved = false;
			for (int x = 0; x < second.Width; x++) {
				for (int y = 0; y < second.Height; y++) {
					Color pixel = second.GetPixel(x, y);
					moved |= pixel != first.GetPixel(x, y);
					// Black counts as background; any other pixel counts as a particle and must
					// lie inside the bitmap square with no green or blue, matching the red set
					// above.
					if (pixel.ToArgb() == Color.Black.ToArgb()) {
						continue;
					}
					particlePixels++;
					Assert.True(square.Contains(x, y), "particle outside the bitmap at " + x + "," + y);
					Assert.Equal(0, pixel.G);
					Assert.Equal(0, pixel.B);
				}
			}
			Assert.True(particlePixels > 0);
			Assert.True(moved);

			// Each frame's pen, brush, bitmap and graphics are released: at the largest size a
			// hundred frames would otherwise hold hundreds of megabytes until finalizers run.
			Number("BitmapSize").Value = Number("BitmapSize").Maximum;
			Process process = Process.GetCurrentProcess();
			long start = process.WorkingSet64;
			for (int i = 0; i < 100; i++) {
				Frame().Dispose();
			}
			process.Refresh();
			// 100L << 20 is 100 MiB; the working set may grow by up to that much over the hundred
			// large frames.
			Assert.InRange(process.WorkingSet64 - start, long.MinValue, 100L << 20);
		}

		[Fact]
		public void BorderShowsTheBitmapBlackOnGrayCentredInThePreviewArea() {
			ColorDialog.Color = Color.Red;
			((CheckBox) Field("checkBoxBorder")).Checked = true;
			Bitmap screen = Frame();
			Rectangle square = BitmapSquare();
			for (int x = 0; x < screen.Width; x++) {
				for (int y = 0; y < screen.Height; y++) {
					bool gray = screen.GetPixel(x, y).ToArgb() == Color.Gray.ToArgb();
					// Gray must fill exactly the area outside the square, and no pixel inside it
					// may be gray.
					Assert.True(gray != square.Contains(x, y), "wrong fill at " + x + "," + y);
				}
			}
			// One pixel in from the lower-left corner, the bitmap itself must be black.
			Assert.Equal(Color.Black.ToArgb(), screen.GetPixel(square.Left + 1, square.Bottom - 2).ToArgb());
		}

		[Fact]
		public void FitStartsTheClipBoxAgainFromTheNextPoints() {
			// Three ways to trigger a fit: the Scale button, the F5 key and a change of bitmap
			// size.
			Action[] fits = {
				() => ((Button) Field("buttonScale")).PerformClick(),
				() => Assert.True(Press(Keys.F5).Handled),
				() => Number("BitmapSize").Value = 128,
			};
			foreach (Action fit in fits) {
				// No fit could leave this oversized clip box in place, so the asserts below show
				// it was rebuilt after the next frame.
				SetField("clip", new RectangleF(-1000, -1000, 5000, 5000));
				fit();
				Frame();
				RectangleF clip = (RectangleF) Field("clip");
				float size = (float) Number("BitmapSize").Value;
				Assert.InRange(clip.X, 0, size);
				Assert.InRange(clip.Y, 0, size);
				// Right and bottom may pass the bitmap size by up to the Size setting plus one
				// pixel.
				Assert.InRange(clip.Right, 0, size + (float) Number("Size").Value + 1);
				Assert.InRange(clip.Bottom, 0, size + (float) Number("Size").Value + 1);
			}
		}

		[Fact]
		public void FramesPerSecondSetTheTimerIntervalRounded() {
			Number("Speed").Value = 7;
			// 1000 / 7 is 142.86, which rounds to a 143-millisecond interval.
			Assert.Equal(143, ((System.Windows.Forms.Timer) Field("timerRefresh")).Interval);
		}

		[Fact]
		public void SaveWritesWindowColourAndEveryNumberInvariant() {
			string file = Path.Combine(folder, "settings.xml");
			ColorDialog.Color = Color.FromArgb(255, 0x12, 0x34, 0x56);
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German culture writes decimals with a comma, so the invariant comparisons below
			// catch any culture-dependent formatting; finally restores the thread's culture even
			// if saving throws.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try {
				Call("SaveSettings", file);
			} finally {
				Thread.CurrentThread.CurrentCulture = culture;
			}

			XmlDocument xml = new XmlDocument();
			xml.Load(file);
			XmlElement window = (XmlElement) xml.SelectSingleNode("/SwarmmakerSettings/Window");
			Assert.Equal(form.Width.ToString(CultureInfo.InvariantCulture), window.GetAttribute("width"));
			Assert.Equal(form.Height.ToString(CultureInfo.InvariantCulture), window.GetAttribute("height"));
			// The colour is written as eight hexadecimal ARGB digits, with alpha first.
			Assert.Equal("FF123456", Setting(xml, "Color"));
			// Twelve Setting entries in all, each of which the loop below checks.
			Assert.Equal(12, xml.SelectNodes("//Setting").Count);
			foreach (NumericUpDown number in Numbers()) {
				Assert.Equal(number.Value.ToString(CultureInfo.InvariantCulture), Setting(xml, number.Name));
			}
			// Trail must be written with a point, as 0.8, even under the German culture.
			Assert.Equal("0.8", Setting(xml, "numericUpDownTrail"));
		}

		[Fact]
		public void LoadBringsBackColourNumbersAndWindowSize() {
			string file = Path.Combine(folder, "settings.xml");
			ColorDialog.Color = Color.FromArgb(255, 0x12, 0x34, 0x56);
			Number("Trail").Value = 12.5m;
			Number("Count").Value = 40;
			Size size = form.Size;
			Call("SaveSettings", file);

			ColorDialog.Color = Color.Red;
			Number("Trail").Value = 1;
			Number("Count").Value = 2;
			// The size is changed so the assertion after loading shows the file restored it.
			form.Size = size + new Size(40, 30);
			Assert.True((bool) Call("LoadSettings", file));

			Assert.Equal(Color.FromArgb(255, 0x12, 0x34, 0x56).ToArgb(), ColorDialog.Color.ToArgb());
			Assert.Equal(12.5m, Number("Trail").Value);
			Assert.Equal(40, Number("Count").Value);
			Assert.Equal(size, form.Size);
		}

		[Fact]
		public void LoadGivesWhiteWithoutColourAndFailsOnBadFiles() {
			string file = Path.Combine(folder, "settings.xml");
			ColorDialog.Color = Color.Red;
			// A file with one setting and no colour or window entries still loads, and the colour
			// falls back to white.
			File.WriteAllText(file, "<SwarmmakerSettings><Setting name='numericUpDownCount' value='3' /></SwarmmakerSettings>");
			Assert.True((bool) Call("LoadSettings", file));
			Assert.Equal(Color.White.ToArgb(), ColorDialog.Color.ToArgb());
			Assert.Equal(3, Number("Count").Value);

			File.WriteAllText(file, "not settings");
			Assert.False((bool) Call("LoadSettings", file));
			// A well-formed file whose Count value is 10001 must also make LoadSettings return
			// false.
			File.WriteAllText(file, "<SwarmmakerSettings><Setting name='numericUpDownCount' value='10001' /></SwarmmakerSettings>");
			Assert.False((bool) Call("LoadSettings", file));
		}

		[Fact]
		public void ExportWritesOneNumberedPngPerFrameAfterAWarmUpLoop() {
			Number("Frames").Value = 4;
			Number("BitmapSize").Value = 64;
			StartExport("seq_007.png");
			for (int i = 0; i < 4; i++) {
				Frame();
			}
			// The first four paints are the warm-up pass and write nothing.
			Assert.Empty(Files());
			for (int i = 0; i < 8; i++) {
				Frame();
			}
			// Eight more paints yield only four files, so export ends after one numbered pass; the
			// trailing _007 is replaced by a three-digit index starting at 001.
			Assert.Equal(new[] { "seq_001.png", "seq_002.png", "seq_003.png", "seq_004.png" }, Files());
			using (Image image = Image.FromFile(Path.Combine(folder, "seq_004.png"))) {
				Assert.Equal(new Size(64, 64), image.Size);
			}
			Assert.Equal("File \"seq_004.png\" was saved successfully", ((StatusBar) Field("statusBar")).Text);

			StartExport("plain.png");
			for (int i = 0; i < 8; i++) {
				Frame();
			}
			// A name without trailing digits gets an underscore and the index appended.
			Assert.Equal(new[] { "plain_001.png", "plain_002.png", "plain_003.png", "plain_004.png" }, Files().Where(name => name.StartsWith("plain")));
		}

		[Fact]
		public void ExportStopsAtAFailedWriteWithoutReportingSuccess() {
			Number("Frames").Value = 2;
			// The subfolder does not exist, so the first write fails.
			StartExport(Path.Combine("missing", "seq.png"));
			HashSet<Form> errors = new HashSet<Form>();
			// The error box is modal: a timer ticking in its loop notes and closes it.
			using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 }) {
				closer.Tick += (sender, e) => {
					// Any open form other than the main one is taken to be the error box.
					foreach (Form box in Application.OpenForms.Cast<Form>().Where(open => open != form).ToList()) {
						errors.Add(box);
						box.Close();
					}
				};
				closer.Start();
				for (int i = 0; i < 6; i++) {
					Frame();
				}
			}
			// A single box shows that export stops at the first failed write instead of failing
			// again on each remaining frame.
			Assert.Single(errors);
			Assert.DoesNotContain("saved", ((StatusBar) Field("statusBar")).Text);
		}

		[Fact]
		public void F6NudgesShapeValuesWithinTheirLimitsAndLeavesTheFormatAlone() {
			// With Trail at its maximum, an upward nudge must be clamped instead of passing the
			// limit.
			Number("Trail").Value = Number("Trail").Maximum;
			Dictionary<NumericUpDown, decimal> before = Numbers().ToDictionary(number => number, number => number.Value);
			Assert.True(Press(Keys.F6).Handled);
			foreach (NumericUpDown number in Numbers()) {
				// Bitmap size, frame count and speed are the format settings that F6 must leave
				// unchanged.
				if (number == Number("BitmapSize") || number == Number("Frames") || number == Number("Speed")) {
					Assert.Equal(before[number], number.Value);
					continue;
				}
				// Each value may move by at most one two-thousandth of its range; for a 0 to 100
				// control that is 0.05, clamped to the control's limits.
				decimal variation = (number.Maximum - number.Minimum) / 2000;
				Assert.InRange(number.Value, Math.Max(number.Minimum, before[number] - variation), Math.Min(number.Maximum, before[number] + variation));
			}
			// At least one value must differ, showing that F6 changed something.
			Assert.Contains(Numbers(), number => number.Value != before[number]);
		}

		[Fact]
		public void F7RandomisesTheFocusedNumberAndOtherKeysPassThrough() {
			NumericUpDown trail = Number("Trail");
			form.ActiveControl = trail;
			Assert.True(Press(Keys.F7).Handled);
			// A fresh form's Trail is expected to hold 0.8, so a different value shows F7 acted on
			// the focused control.
			Assert.NotEqual(0.8m, trail.Value);
			Assert.InRange(trail.Value, trail.Minimum, trail.Maximum);

			// A key with no binding leaves Handled false, so normal key processing continues.
			Assert.False(Press(Keys.A).Handled);
		}
	}
}
