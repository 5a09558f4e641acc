/*
 * Animates a swarm of particles along one closed curve and can save the settings as XML or the
 * loop as a numbered PNG sequence. Each axis of the curve is a centre plus a sine and a cosine of
 * the angle times a user factor. A timer invalidates the form, and the Paint handler calls
 * PaintSwarm. Each call draws one frame into a fresh square bitmap, shows it centred between the
 * settings panel and the status bar, then moves the shared angleStart on by one frame step. The
 * clip box carries across frames: buttonScale_Click resets it, PaintSwarm grows it to fit every
 * plotted point, and it sets the drawing scale. Saving a PNG sequence arms currentFrameNumber, and
 * the paint calls that follow write the frames in order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Text.RegularExpressions;

namespace Glow {
	/// <summary>
	/// The designer-built controls hold all settings. The fields below carry the animation phase,
	/// the fit box and the export counter from one paint to the next.
	/// </summary>
	public class SwarmmakerForm : Form {
		/// <summary>
		/// int.MaxValue means no export is running. An export sets this to -frames, so one full
		/// unsaved loop runs first and lets clip settle. Frames 0 to frames-1 are then saved.
		/// </summary>
		private int currentFrameNumber = int.MaxValue;
		/// <summary>
		/// Optional image loaded at start-up. When set, it is drawn centred behind the swarm
		/// instead of a plain clear.
		/// </summary>
		private Image background;
		/// <summary>
		/// Bounding box, in curve coordinates, of all points plotted since the last reset by
		/// buttonScale_Click. PaintSwarm maps this box onto the whole bitmap.
		/// </summary>
		private RectangleF clip;
		/// <summary>
		/// Area where the background and the bitmap are centred, recomputed on each resize.
		/// </summary>
		private Rectangle screenRectangle;
		/// <summary>
		/// Phase in radians added to every particle's angle. PaintSwarm raises it by one frame step
		/// per call and wraps it at 2π.
		/// </summary>
		private double angleStart = 0;
		private System.ComponentModel.Container components;
		private NumericUpDown numericUpDownSinX;
		private NumericUpDown numericUpDownCosX;
		private NumericUpDown numericUpDownSinY;
		private NumericUpDown numericUpDownCosY;
		private Panel panelSettings;
		private Label labelTrail;
		private NumericUpDown numericUpDownTrail;
		private Label labelThickness;
		private NumericUpDown numericUpDownThickness;
		private Label labelSize;
		private NumericUpDown numericUpDownSize;
		private NumericUpDown numericUpDownCount;
		private Label labelCount;
		private Label labelCosY;
		private Label labelSinY;
		private Label labelCosX;
		private Label labelSinX;
		private NumericUpDown numericUpDownBitmapSize;
		private Label labelBitmapSize;
		private NumericUpDown numericUpDownFrames;
		private Label labelFrames;
		private NumericUpDown numericUpDownSpeed;
		private Label labelSpeed;
		private StatusBar statusBar;
		private CheckBox checkBoxBorder;
		/// <summary>
		/// Invariant number format for every number written to or read from settings files.
		/// </summary>
		private NumberFormatInfo format = CultureInfo.InvariantCulture.NumberFormat;
		private Button buttonLoad;
		private Button buttonSave;
		private Button buttonColor;
		private Button buttonScale;
		private Timer timerRefresh;
		private ColorDialog colorDialog;
		private OpenFileDialog openFileDialog;
		private SaveFileDialog saveFileDialog;
		
		public SwarmmakerForm() {
			InitializeComponent();
			// Double buffering lets the timer repaint without flicker.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			
			// The relative name is resolved against the current working directory, so the image is
			// found only when the program starts in the folder that holds it.
			string filename = "Background.png";
			if (File.Exists(filename)) {
				background = Image.FromFile(filename);
			}
			// CodeBase is a file URI. Removing the prefix leaves a plain folder path for the
			// dialogs.
			openFileDialog.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Replace("file:\\", string.Empty);
			saveFileDialog.InitialDirectory = openFileDialog.InitialDirectory;
		}
		
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SwarmmakerForm));
			this.timerRefresh = new System.Windows.Forms.Timer(components);
			this.numericUpDownSinX = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownCosX = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownSinY = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownCosY = new System.Windows.Forms.NumericUpDown();
			this.panelSettings = new System.Windows.Forms.Panel();
			this.buttonColor = new System.Windows.Forms.Button();
			this.buttonLoad = new System.Windows.Forms.Button();
			this.buttonSave = new System.Windows.Forms.Button();
			this.numericUpDownSpeed = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownFrames = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownBitmapSize = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownCount = new System.Windows.Forms.NumericUpDown();
			this.buttonScale = new System.Windows.Forms.Button();
			this.numericUpDownThickness = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownSize = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownTrail = new System.Windows.Forms.NumericUpDown();
			this.labelCount = new System.Windows.Forms.Label();
			this.labelTrail = new System.Windows.Forms.Label();
			this.labelSize = new System.Windows.Forms.Label();
			this.labelCosY = new System.Windows.Forms.Label();
			this.labelSinY = new System.Windows.Forms.Label();
			this.labelCosX = new System.Windows.Forms.Label();
			this.labelSinX = new System.Windows.Forms.Label();
			this.labelSpeed = new System.Windows.Forms.Label();
			this.labelFrames = new System.Windows.Forms.Label();
			this.labelBitmapSize = new System.Windows.Forms.Label();
			this.labelThickness = new System.Windows.Forms.Label();
			this.checkBoxBorder = new System.Windows.Forms.CheckBox();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.colorDialog = new System.Windows.Forms.ColorDialog();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSinX)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownCosX)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSinY)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownCosY)).BeginInit();
			this.panelSettings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSpeed)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownFrames)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownBitmapSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownThickness)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownTrail)).BeginInit();
			this.SuspendLayout();
			// 
			// timerRefresh
			// 
			this.timerRefresh.Enabled = true;
			this.timerRefresh.Interval = 40;
			this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
			// 
			// numericUpDownSinX
			// 
			this.numericUpDownSinX.Location = new System.Drawing.Point(446, 12);
			this.numericUpDownSinX.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
			this.numericUpDownSinX.Name = "numericUpDownSinX";
			this.numericUpDownSinX.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownSinX.TabIndex = 15;
			this.numericUpDownSinX.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			// 
			// numericUpDownCosX
			// 
			this.numericUpDownCosX.Location = new System.Drawing.Point(446, 38);
			this.numericUpDownCosX.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
			this.numericUpDownCosX.Name = "numericUpDownCosX";
			this.numericUpDownCosX.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownCosX.TabIndex = 17;
			this.numericUpDownCosX.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			// 
			// numericUpDownSinY
			// 
			this.numericUpDownSinY.Location = new System.Drawing.Point(446, 64);
			this.numericUpDownSinY.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
			this.numericUpDownSinY.Name = "numericUpDownSinY";
			this.numericUpDownSinY.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownSinY.TabIndex = 19;
			this.numericUpDownSinY.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// numericUpDownCosY
			// 
			this.numericUpDownCosY.Location = new System.Drawing.Point(446, 90);
			this.numericUpDownCosY.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
			this.numericUpDownCosY.Name = "numericUpDownCosY";
			this.numericUpDownCosY.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownCosY.TabIndex = 21;
			this.numericUpDownCosY.Value = new decimal(new int[] {
            7,
            0,
            0,
            0});
			// 
			// panelSettings
			// 
			this.panelSettings.Controls.Add(this.buttonColor);
			this.panelSettings.Controls.Add(this.buttonLoad);
			this.panelSettings.Controls.Add(this.buttonSave);
			this.panelSettings.Controls.Add(this.numericUpDownSpeed);
			this.panelSettings.Controls.Add(this.numericUpDownFrames);
			this.panelSettings.Controls.Add(this.numericUpDownBitmapSize);
			this.panelSettings.Controls.Add(this.numericUpDownCount);
			this.panelSettings.Controls.Add(this.buttonScale);
			this.panelSettings.Controls.Add(this.numericUpDownThickness);
			this.panelSettings.Controls.Add(this.numericUpDownSize);
			this.panelSettings.Controls.Add(this.numericUpDownTrail);
			this.panelSettings.Controls.Add(this.numericUpDownSinX);
			this.panelSettings.Controls.Add(this.numericUpDownCosX);
			this.panelSettings.Controls.Add(this.numericUpDownSinY);
			this.panelSettings.Controls.Add(this.numericUpDownCosY);
			this.panelSettings.Controls.Add(this.labelCount);
			this.panelSettings.Controls.Add(this.labelTrail);
			this.panelSettings.Controls.Add(this.labelSize);
			this.panelSettings.Controls.Add(this.labelCosY);
			this.panelSettings.Controls.Add(this.labelSinY);
			this.panelSettings.Controls.Add(this.labelCosX);
			this.panelSettings.Controls.Add(this.labelSinX);
			this.panelSettings.Controls.Add(this.labelSpeed);
			this.panelSettings.Controls.Add(this.labelFrames);
			this.panelSettings.Controls.Add(this.labelBitmapSize);
			this.panelSettings.Controls.Add(this.labelThickness);
			this.panelSettings.Controls.Add(this.checkBoxBorder);
			this.panelSettings.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelSettings.Location = new System.Drawing.Point(0, 0);
			this.panelSettings.Name = "panelSettings";
			this.panelSettings.Size = new System.Drawing.Size(664, 122);
			this.panelSettings.TabIndex = 0;
			// 
			// buttonColor
			// 
			this.buttonColor.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonColor.Location = new System.Drawing.Point(512, 62);
			this.buttonColor.Name = "buttonColor";
			this.buttonColor.Size = new System.Drawing.Size(48, 23);
			this.buttonColor.TabIndex = 26;
			this.buttonColor.Text = "&Color";
			this.buttonColor.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// buttonLoad
			// 
			this.buttonLoad.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonLoad.Location = new System.Drawing.Point(512, 10);
			this.buttonLoad.Name = "buttonLoad";
			this.buttonLoad.Size = new System.Drawing.Size(140, 23);
			this.buttonLoad.TabIndex = 22;
			this.buttonLoad.Text = "&Load... (F3)";
			this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
			// 
			// buttonSave
			// 
			this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSave.Location = new System.Drawing.Point(512, 36);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(140, 23);
			this.buttonSave.TabIndex = 23;
			this.buttonSave.Text = "&Save as... (F2)";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// numericUpDownSpeed
			// 
			this.numericUpDownSpeed.Location = new System.Drawing.Point(136, 90);
			this.numericUpDownSpeed.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
			this.numericUpDownSpeed.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownSpeed.Name = "numericUpDownSpeed";
			this.numericUpDownSpeed.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownSpeed.TabIndex = 5;
			this.numericUpDownSpeed.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
			this.numericUpDownSpeed.ValueChanged += new System.EventHandler(this.numericUpDownSpeed_ValueChanged);
			// 
			// numericUpDownFrames
			// 
			this.numericUpDownFrames.Location = new System.Drawing.Point(136, 38);
			this.numericUpDownFrames.Maximum = new decimal(new int[] {
            3600,
            0,
            0,
            0});
			this.numericUpDownFrames.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownFrames.Name = "numericUpDownFrames";
			this.numericUpDownFrames.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownFrames.TabIndex = 3;
			this.numericUpDownFrames.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
			// 
			// numericUpDownBitmapSize
			// 
			this.numericUpDownBitmapSize.Increment = new decimal(new int[] {
            32,
            0,
            0,
            0});
			this.numericUpDownBitmapSize.Location = new System.Drawing.Point(136, 12);
			this.numericUpDownBitmapSize.Maximum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
			this.numericUpDownBitmapSize.Minimum = new decimal(new int[] {
            32,
            0,
            0,
            0});
			this.numericUpDownBitmapSize.Name = "numericUpDownBitmapSize";
			this.numericUpDownBitmapSize.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownBitmapSize.TabIndex = 1;
			this.numericUpDownBitmapSize.Value = new decimal(new int[] {
            256,
            0,
            0,
            0});
			this.numericUpDownBitmapSize.ValueChanged += new System.EventHandler(this.buttonScale_Click);
			// 
			// numericUpDownCount
			// 
			this.numericUpDownCount.Location = new System.Drawing.Point(283, 12);
			this.numericUpDownCount.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.numericUpDownCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownCount.Name = "numericUpDownCount";
			this.numericUpDownCount.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownCount.TabIndex = 7;
			this.numericUpDownCount.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
			// 
			// buttonScale
			// 
			this.buttonScale.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonScale.Location = new System.Drawing.Point(512, 88);
			this.buttonScale.Name = "buttonScale";
			this.buttonScale.Size = new System.Drawing.Size(140, 23);
			this.buttonScale.TabIndex = 25;
			this.buttonScale.Text = "&Fit to bitmap size (F5)";
			this.buttonScale.Click += new System.EventHandler(this.buttonScale_Click);
			// 
			// numericUpDownThickness
			// 
			this.numericUpDownThickness.Location = new System.Drawing.Point(283, 64);
			this.numericUpDownThickness.Name = "numericUpDownThickness";
			this.numericUpDownThickness.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownThickness.TabIndex = 11;
			this.numericUpDownThickness.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// numericUpDownSize
			// 
			this.numericUpDownSize.DecimalPlaces = 1;
			this.numericUpDownSize.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.numericUpDownSize.Location = new System.Drawing.Point(283, 38);
			this.numericUpDownSize.Name = "numericUpDownSize";
			this.numericUpDownSize.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownSize.TabIndex = 9;
			this.numericUpDownSize.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			// 
			// numericUpDownTrail
			// 
			this.numericUpDownTrail.DecimalPlaces = 1;
			this.numericUpDownTrail.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.numericUpDownTrail.Location = new System.Drawing.Point(283, 90);
			this.numericUpDownTrail.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.numericUpDownTrail.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147483648});
			this.numericUpDownTrail.Name = "numericUpDownTrail";
			this.numericUpDownTrail.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownTrail.TabIndex = 13;
			this.numericUpDownTrail.Value = new decimal(new int[] {
            8,
            0,
            0,
            65536});
			// 
			// labelCount
			// 
			this.labelCount.Location = new System.Drawing.Point(202, 14);
			this.labelCount.Name = "labelCount";
			this.labelCount.Size = new System.Drawing.Size(81, 16);
			this.labelCount.TabIndex = 6;
			this.labelCount.Text = "Particle &count:";
			this.labelCount.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelTrail
			// 
			this.labelTrail.Location = new System.Drawing.Point(202, 92);
			this.labelTrail.Name = "labelTrail";
			this.labelTrail.Size = new System.Drawing.Size(81, 16);
			this.labelTrail.TabIndex = 12;
			this.labelTrail.Text = "&Trail size:";
			this.labelTrail.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelSize
			// 
			this.labelSize.Location = new System.Drawing.Point(202, 40);
			this.labelSize.Name = "labelSize";
			this.labelSize.Size = new System.Drawing.Size(81, 16);
			this.labelSize.TabIndex = 8;
			this.labelSize.Text = "Particle size:";
			this.labelSize.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelCosY
			// 
			this.labelCosY.Location = new System.Drawing.Point(349, 92);
			this.labelCosY.Name = "labelCosY";
			this.labelCosY.Size = new System.Drawing.Size(97, 16);
			this.labelCosY.TabIndex = 20;
			this.labelCosY.Text = "Vertical cosine:";
			this.labelCosY.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelSinY
			// 
			this.labelSinY.Location = new System.Drawing.Point(349, 66);
			this.labelSinY.Name = "labelSinY";
			this.labelSinY.Size = new System.Drawing.Size(97, 16);
			this.labelSinY.TabIndex = 18;
			this.labelSinY.Text = "&Vertical sine:";
			this.labelSinY.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelCosX
			// 
			this.labelCosX.Location = new System.Drawing.Point(349, 40);
			this.labelCosX.Name = "labelCosX";
			this.labelCosX.Size = new System.Drawing.Size(97, 16);
			this.labelCosX.TabIndex = 16;
			this.labelCosX.Text = "Horizontal cosine:";
			this.labelCosX.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelSinX
			// 
			this.labelSinX.Location = new System.Drawing.Point(349, 14);
			this.labelSinX.Name = "labelSinX";
			this.labelSinX.Size = new System.Drawing.Size(97, 16);
			this.labelSinX.TabIndex = 14;
			this.labelSinX.Text = "&Horizontal sine:";
			this.labelSinX.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelSpeed
			// 
			this.labelSpeed.Location = new System.Drawing.Point(12, 92);
			this.labelSpeed.Name = "labelSpeed";
			this.labelSpeed.Size = new System.Drawing.Size(124, 16);
			this.labelSpeed.TabIndex = 4;
			this.labelSpeed.Text = "Frames per second:";
			this.labelSpeed.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelFrames
			// 
			this.labelFrames.Location = new System.Drawing.Point(12, 40);
			this.labelFrames.Name = "labelFrames";
			this.labelFrames.Size = new System.Drawing.Size(124, 16);
			this.labelFrames.TabIndex = 2;
			this.labelFrames.Text = "Total number of frames:";
			this.labelFrames.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelBitmapSize
			// 
			this.labelBitmapSize.Location = new System.Drawing.Point(12, 14);
			this.labelBitmapSize.Name = "labelBitmapSize";
			this.labelBitmapSize.Size = new System.Drawing.Size(124, 16);
			this.labelBitmapSize.TabIndex = 0;
			this.labelBitmapSize.Text = "Bitmap size:";
			this.labelBitmapSize.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelThickness
			// 
			this.labelThickness.Location = new System.Drawing.Point(12, 66);
			this.labelThickness.Name = "labelThickness";
			this.labelThickness.Size = new System.Drawing.Size(271, 16);
			this.labelThickness.TabIndex = 10;
			this.labelThickness.Text = "Particle thickness:";
			this.labelThickness.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// checkBoxBorder
			// 
			this.checkBoxBorder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBoxBorder.Location = new System.Drawing.Point(566, 65);
			this.checkBoxBorder.Name = "checkBoxBorder";
			this.checkBoxBorder.Size = new System.Drawing.Size(96, 17);
			this.checkBoxBorder.TabIndex = 24;
			this.checkBoxBorder.Text = "Show border";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.Filter = "Swarmmaker settings (*.xml)|*.xml|PNG image sequence (*.png)|*.png";
			this.saveFileDialog.Title = "Save as...";
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "Swarmmaker settings (*.xml)|*.xml";
			this.openFileDialog.Title = "Load...";
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 444);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(664, 22);
			this.statusBar.TabIndex = 1;
			this.statusBar.Text = "Ready";
			// 
			// colorDialog
			// 
			this.colorDialog.AnyColor = true;
			this.colorDialog.Color = System.Drawing.Color.White;
			this.colorDialog.FullOpen = true;
			// 
			// SwarmmakerForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(664, 466);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.panelSettings);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size(672, 300);
			this.Name = "SwarmmakerForm";
			this.Text = "Glow Swarmmaker 0.2 alpha";
			this.Load += new System.EventHandler(this.SwarmmakerForm_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SwarmmakerForm_KeyDown);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.SwarmmakerForm_Paint);
			this.Resize += new System.EventHandler(this.SwarmmakerForm_Resize);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSinX)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownCosX)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSinY)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownCosY)).EndInit();
			this.panelSettings.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSpeed)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownFrames)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownBitmapSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownThickness)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownTrail)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Windows Forms and its common dialogs need a single-threaded apartment.
		/// </summary>
		[STAThread]
		private static void Main() {
			// Visual styles must be enabled before the first control is created, so this call
			// comes before the form is constructed.
			Application.EnableVisualStyles();
			Application.Run(new SwarmmakerForm());
		}
		
		/// <summary>
		/// The screen area is set first, then clip is reset, then the timer rate is applied from
		/// the loaded speed.
		/// </summary>
		private void SwarmmakerForm_Load(object sender, EventArgs e) {
			// Called directly so screenRectangle is set before the first paint. The Resize handler
			// is attached only after the designer has set ClientSize.
			SwarmmakerForm_Resize(sender, e);
			buttonScale_Click(sender, e);
			numericUpDownSpeed_ValueChanged(sender, e);
		}
		
		private void SwarmmakerForm_Resize(object sender, EventArgs e) {
			// This is the area between the settings panel and the status bar. Drawing is centred
			// in it.
			screenRectangle = new Rectangle(panelSettings.Left, panelSettings.Bottom, panelSettings.Width, statusBar.Top - panelSettings.Bottom);
		}

		/// <summary>
		/// KeyPreview is set on the form, so these keys reach this handler first, whichever control
		/// has focus.
		/// </summary>
		private void SwarmmakerForm_KeyDown(object sender, KeyEventArgs e) {
			switch (e.KeyCode) {
				case Keys.F2: {
					buttonSave_Click(sender, e);
					break;
				}
				case Keys.F3: {
					buttonLoad_Click(sender, e);
					break;
				}
				case Keys.F5: {
					buttonScale_Click(sender, e);
					break;
				}
				case Keys.F6: {
					Random random = new Random();
					foreach (Control control in panelSettings.Controls) {
						if (control is NumericUpDown &&
							control != numericUpDownBitmapSize &&
							control != numericUpDownFrames &&
							control != numericUpDownSpeed
						) {
							NumericUpDown numericUpDown = control as NumericUpDown;
							// Each value moves at random by at most half of a thousandth of its
							// range, then is clamped to its limits. Bitmap size, frame count and
							// speed are left unchanged so the output format stays the same.
							decimal variation = (numericUpDown.Maximum - numericUpDown.Minimum) / 1000;
							// random.Next() / int.MaxValue lies from 0 to just under 1. The sine
							// fields run from -100 to 100, so their variation is 0.2, and a value
							// of 5 moves to somewhere from 4.9 to just under 5.1.
							decimal newValue = numericUpDown.Value + (decimal) random.Next() / int.MaxValue * variation - variation / 2;
							// The clamp is needed because setting Value outside Minimum..Maximum
							// throws ArgumentOutOfRangeException.
							numericUpDown.Value = Math.Min(Math.Max(numericUpDown.Minimum, newValue), numericUpDown.Maximum);
						}
					}
					break;
				}
				case Keys.F7: {
					// Focus on any other kind of control does nothing. For example, Thickness runs
					// from 0 to 100, so it gets any value from 0 to just under 100.
					if (ActiveControl is NumericUpDown) {
						NumericUpDown numericUpDown = ActiveControl as NumericUpDown;
						// This picks a uniform random value across the full range of the focused
						// field.
						numericUpDown.Value = numericUpDown.Minimum + (decimal) new Random().Next() / int.MaxValue * (numericUpDown.Maximum - numericUpDown.Minimum);
					}
					break;
				}
				default: {
					return;
				}
			}
			// Only keys the switch handles are marked handled. Other keys continue to the focused
			// control.
			e.Handled = true;
		}
		
		private void SwarmmakerForm_Paint(object sender, PaintEventArgs e) {
			PaintSwarm(e.Graphics);
		}

		private void timerRefresh_Tick(object sender, EventArgs e) {
			Invalidate();
		}
		
		/// <summary>
		/// This also runs when a loaded file sets the speed. Math.Round on a decimal rounds halves
		/// to even. At 60 fps, 1000/60 = 16.67 gives 17 ms; at 1 fps the interval is 1000 ms.
		/// </summary>
		private void numericUpDownSpeed_ValueChanged(object sender, EventArgs e) {
			// Speed is at least 1, so there is no division by zero. At 30 fps, 1000/30 rounds to a
			// 33 ms interval.
			timerRefresh.Interval = (int) Math.Round(1000 / numericUpDownSpeed.Value);
		}
		
		private void buttonColor_Click(object sender, EventArgs e) {
			// The dialog result is not checked, and on cancel the colour stays as it was.
			// PaintSwarm reads colorDialog.Color each frame, so a new colour shows on the next
			// tick, and SaveSettings stores it.
			colorDialog.ShowDialog();
		}
		
		/// <summary>
		/// This is also wired to the bitmap size field's ValueChanged, so changing the size refits
		/// the drawing too.
		/// </summary>
		private void buttonScale_Click(object sender, EventArgs e) {
			// The extreme start values make the first plotted point set the box. clip then only
			// grows to hold every point. Calling this again refits the drawing to the bitmap.
			clip = new RectangleF(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);
		}
		
		/// <summary>
		/// Cancel leaves everything unchanged. After any load attempt, even a failed one, the fit
		/// box is reset and the save dialog takes the same file name.
		/// </summary>
		private void buttonLoad_Click(object sender, EventArgs e) {
			if (openFileDialog.ShowDialog() != DialogResult.OK) {
				return;
			}
			
			if (!LoadSettings(openFileDialog.FileName)) {
				MessageBox.Show("Not a valid settings file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			
			buttonScale_Click(sender, e);
			saveFileDialog.FileName = openFileDialog.FileName;
		}
		
		private void buttonSave_Click(object sender, EventArgs e) {
			// The extension is removed so the dialog does not show the wrong one when the other
			// file type is chosen.
			saveFileDialog.FileName = new Regex(@"\.[^.]*$", RegexOptions.IgnoreCase).Replace(saveFileDialog.FileName, string.Empty);
			if (saveFileDialog.ShowDialog() != DialogResult.OK) {
				return;
			}
			
			string[] filterStrings = saveFileDialog.Filter.Split("|".ToCharArray());
			// FilterIndex is 1-based and the filter alternates label and pattern, so index 1 gives
			// the first pattern.
			int filterStringIndex = saveFileDialog.FilterIndex * 2 - 1;
			
			if (filterStringIndex >= filterStrings.Length) {
				MessageBox.Show("Invalid file format.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			// From a pattern such as "*.png" this takes "png".
			string extension = filterStrings[filterStringIndex].Substring(2, 3).ToLower();
			// Any extension other than png falls to the default branch and is saved as XML
			// settings.
			switch (extension) {
				case "png": {
					if (!saveFileDialog.FileName.ToLower().EndsWith(".png")) {
						saveFileDialog.FileName += ".png";
					}
					statusBar.Text = "Saving image sequence, please wait...";
					angleStart = 0;
					// Frame 0 is drawn from angle 0 after the warm-up loop, because that loop
					// moves angleStart by exactly 2π/count.
					currentFrameNumber = -(int) numericUpDownFrames.Value;
					// Resetting clip makes the warm-up loop refit the drawing from scratch before
					// frame 0 is saved.
					buttonScale_Click(sender, e);
					break;
				}
				default: {
					if (!saveFileDialog.FileName.ToLower().EndsWith(".xml")) {
						saveFileDialog.FileName += ".xml";
					}
					SaveSettings(saveFileDialog.FileName);
					// The load dialog now points at the file just written.
					openFileDialog.FileName = saveFileDialog.FileName;
					break;
				}
			}
		}
		
		/// <summary>
		/// Returns false on any exception while loading or applying values, such as a file that is
		/// not XML or a value outside a field's limits. Assigning a Value raises ValueChanged, so a
		/// loaded speed updates the timer and a loaded bitmap size resets clip at once.
		/// </summary>
		private bool LoadSettings(string filename) {
			XmlDocument xmlDocument = new XmlDocument();
			// No external entities or DTDs are fetched while the document loads.
			xmlDocument.XmlResolver = null;
			try {
				xmlDocument.Load(filename);
				
				XmlNodeList list;
				
				// Only the first Window element is read; without one, the window size is left
				// alone.
				list = xmlDocument.GetElementsByTagName("Window");
				if (list.Count > 0) {
					// A missing attribute throws here, and the load then reports failure. Settings
					// read before the error stay applied.
					Width = Convert.ToInt32(list[0].Attributes["width"].Value);
					Height = Convert.ToInt32(list[0].Attributes["height"].Value);
				}
				
				// Looks anywhere in the document for a Setting named Color. For example,
				// "FFFFFFFF" parses to -1, which FromArgb turns into opaque white.
				XmlNode node = xmlDocument.SelectSingleNode("//Setting[@name='Color']/@value");
				if (node != null) {
					// The colour is read as ARGB hex, matching the format SaveSettings writes.
					colorDialog.Color = Color.FromArgb(int.Parse(node.Value, NumberStyles.AllowHexSpecifier));
				} else {
					colorDialog.Color = Color.White;
				}
				
				// Only NumericUpDown and ComboBox controls take a value. The border check box and
				// the buttons are never restored, even when a setting with their name exists.
				foreach (Control control in panelSettings.Controls) {
					// Settings are matched by control Name, so renaming a control stops older
					// files from loading that value.
					node = xmlDocument.SelectSingleNode("//Setting[@name='" + control.Name + "']/@value");
					if (
						node == null ||
						node.NodeType != XmlNodeType.Attribute
					) {
						continue;
					}
					if (control is NumericUpDown) {
						(control as NumericUpDown).Value = Convert.ToDecimal(node.Value, format);
					} else if (control is ComboBox) {
						(control as ComboBox).SelectedIndex = Convert.ToInt32(node.Value, format);
					}
				}
			}
			catch {
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Writes a SwarmmakerSettings root holding one Window element, a Color setting and one
		/// Setting for each NumericUpDown or ComboBox, in the panel's control order. LoadSettings
		/// reads this layout back.
		/// </summary>
		private void SaveSettings(string filename) {
			XmlDocument xmlDocument = new XmlDocument();
			XmlNode xmlNode = xmlDocument.CreateElement("SwarmmakerSettings");
			XmlNode subNode;
			XmlAttribute xmlAttribute;
			
			subNode = xmlDocument.CreateElement("Window");
			
			xmlAttribute = xmlDocument.CreateAttribute("width");
			// Invariant formatting lets files load the same way under any locale.
			xmlAttribute.Value = Width.ToString(format);
			subNode.Attributes.Append(xmlAttribute);
			
			xmlAttribute = xmlDocument.CreateAttribute("height");
			xmlAttribute.Value = Height.ToString(format);
			subNode.Attributes.Append(xmlAttribute);
			
			xmlNode.AppendChild(subNode);
			
			subNode = xmlDocument.CreateElement("Setting");
			
			xmlAttribute = xmlDocument.CreateAttribute("name");
			xmlAttribute.Value = "Color";
			subNode.Attributes.Append(xmlAttribute);

			xmlAttribute = xmlDocument.CreateAttribute("value");
			// ARGB as uppercase hex without padding, so white, which is -1, is written as
			// "FFFFFFFF".
			xmlAttribute.Value = colorDialog.Color.ToArgb().ToString("X");
			subNode.Attributes.Append(xmlAttribute);
			
			xmlNode.AppendChild(subNode);
			
			foreach (Control control in panelSettings.Controls) {
				string value;
				if (control is ComboBox) {
					value = (control as ComboBox).SelectedIndex.ToString(format);
				} else if (control is NumericUpDown) {
					value = (control as NumericUpDown).Value.ToString(format);
				} else {
					continue;
				}
				subNode = xmlDocument.CreateElement("Setting");
				
				xmlAttribute = xmlDocument.CreateAttribute("name");
				xmlAttribute.Value = control.Name;
				subNode.Attributes.Append(xmlAttribute);

				xmlAttribute = xmlDocument.CreateAttribute("value");
				xmlAttribute.Value = value;
				subNode.Attributes.Append(xmlAttribute);
				
				xmlNode.AppendChild(subNode);
			}
			
			xmlDocument.AppendChild(xmlNode);
			xmlDocument.Save(filename);
		}
		
		/// <summary>
		/// Draws one animation frame to an offscreen bitmap, shows it centred on the form and,
		/// during an export, saves it as a PNG. Each call also advances the animation by one frame.
		/// </summary>
		private void PaintSwarm(Graphics graphicsScreen) {
			// A new pen and brush are made each frame, so a colour change shows at once.
			Pen pen = new Pen(colorDialog.Color);
			Brush fillBrush = new SolidBrush(colorDialog.Color);
			
			int resolution = (int) numericUpDownBitmapSize.Value;
			// For example, bitmap size 256 gives halfSize 128, so each axis term swings by up to
			// 64 pixels around 128.
			int halfSize = resolution / 2;
			int frames = (int) numericUpDownFrames.Value;
			int count = (int) numericUpDownCount.Value;
			
			// Frame step in radians. With frames 30 and count 15 it is 2π/450. The t loop steps by
			// 2π/15, drawing one particle per step. After 30 frames angleStart has moved one
			// particle spacing, so the last frame joins the first without a jump.
			double oneFrameWorth = Math.PI * 2 / frames / count;
			// A negative offset puts the trail end behind the particle. A negative Trail value
			// moves it ahead instead.
			double trailOffset = -oneFrameWorth * (double) numericUpDownTrail.Value;
			float partSize = (float) numericUpDownSize.Value;
			
			int thickness = (int) numericUpDownThickness.Value;
			
			double sinX = (double) numericUpDownSinX.Value;
			double cosX = (double) numericUpDownCosX.Value;
			double sinY = (double) numericUpDownSinY.Value;
			double cosY = (double) numericUpDownCosY.Value;

			// Nothing drawn in one frame carries into the next, so trails come only from the line
			// drawn to the trail point.
			Image screenBitmap = new Bitmap(resolution, resolution);
			Graphics graphicsBitmap = Graphics.FromImage(screenBitmap);
			// Without the border the bitmap is not cleared, so only particles and trails are
			// painted on it.
			if (checkBoxBorder.Checked) {
				graphicsBitmap.Clear(Color.Black);
			}
			graphicsBitmap.SmoothingMode = SmoothingMode.AntiAlias;
			for (double t = 0; t < Math.PI * 2; ) {
				double angle = angleStart + t;
				// With the default factors 5, 2, 1 and 7 at angle 0, x1 = 128 + 0 + 64 = 192 and
				// y1 = 128 + 0 + 64 = 192.
				double x1 = halfSize + Math.Sin(angle * sinX) * halfSize * 0.5 + Math.Cos(angle * cosX) * halfSize * 0.5;
				double y1 = halfSize + Math.Sin(angle * sinY) * halfSize * 0.5 + Math.Cos(angle * cosY) * halfSize * 0.5;
				// The trail end is the same curve evaluated trailOffset radians away.
				double x2 = halfSize + Math.Sin((angle + trailOffset) * sinX) * halfSize * 0.5 + Math.Cos((angle + trailOffset) * cosX) * halfSize * 0.5;
				double y2 = halfSize + Math.Sin((angle + trailOffset) * sinY) * halfSize * 0.5 + Math.Cos((angle + trailOffset) * cosY) * halfSize * 0.5;
				// x1 and y1 stay within 0..resolution, because each axis is halfSize plus two
				// terms of at most halfSize/2.
				clip.X      = (float) Math.Min(clip.X,      Math.Floor(x1));
				clip.Y      = (float) Math.Min(clip.Y,      Math.Floor(y1));
				// partSize is added because the ellipse is drawn from the point's top-left corner,
				// so its far edge must fit as well. For example, after a reset a first point at
				// 192,192 with size 2 gives a clip of 192,192,2,2, and so a scale of 128, until
				// more points widen the box.
				clip.Width  = (float) Math.Max(clip.Width,  Math.Ceiling(x1) - clip.X + partSize);
				clip.Height = (float) Math.Max(clip.Height, Math.Ceiling(y1) - clip.Y + partSize);
				
				// The two scales can differ, so the box is stretched to fill the square bitmap.
				float scaleX = screenBitmap.Width / clip.Width;
				float scaleY = screenBitmap.Height / clip.Height;
				
				float sx1 = ((float) x1 - clip.X) * scaleX;
				float sy1 = ((float) y1 - clip.Y) * scaleY;
				
				// Adding half of partSize moves both ends from the ellipse's top-left corner to
				// its centre, so the trail leaves from the middle of the particle.
				graphicsBitmap.DrawLine(pen, sx1 + partSize * 0.5f, sy1 + partSize * 0.5f, ((float) x2 - clip.X) * scaleX + partSize * 0.5f, ((float) y2 - clip.Y) * scaleY + partSize * 0.5f);
				// Repeated fills over the same spot make the antialiased edge more solid. Zero
				// thickness draws lines only.
				for (int i = 0; i < thickness; i += 1) {
					graphicsBitmap.FillEllipse(fillBrush, sx1, sy1, partSize, partSize);
				}
				
				// Each step is 2π/count, so count particles are spread evenly along the curve.
				// With count 15 the step is about 0.419 rad.
				t += oneFrameWorth * frames;
			}
			
			// The wrap keeps the angle small. Particles every 2π/count make a reset at 2π look the
			// same.
			angleStart += oneFrameWorth;
			if (angleStart >= Math.PI * 2) {
				angleStart = 0;
			}

			if (background != null) {
				// The image is drawn at its own size, centred in screenRectangle, without clearing
				// first.
				graphicsScreen.DrawImageUnscaled(background, screenRectangle.X + (screenRectangle.Width - background.Width) / 2, screenRectangle.Y + (screenRectangle.Height - background.Height) / 2);
			} else if (checkBoxBorder.Checked) {
				// With the border on, grey around the black bitmap marks its edges.
				graphicsScreen.Clear(Color.Gray);
			} else {
				graphicsScreen.Clear(Color.Black);
			}
			// For example, a 664-pixel-wide area and a 256-pixel bitmap give x = 0 + 204.
			int x = screenRectangle.X + (screenRectangle.Width - screenBitmap.Width) / 2;
			int y = screenRectangle.Y + (screenRectangle.Height - screenBitmap.Height) / 2;
			graphicsScreen.DrawImageUnscaled(screenBitmap, x, y);

			// Only counter values 0 to frames-1 save a file. The warm-up values below 0 and the
			// idle value int.MaxValue do not.
			if (
				currentFrameNumber >= 0 &&
				currentFrameNumber <  frames
			) {
				// This replaces any _ddd suffix already before the extension. Re-exporting to
				// name_001.png then gives name_001.png, name_002.png and so on, not
				// name_001_001.png.
				string filename = new Regex(@"(?:_\d{3})?(?=\.[^.]*$)").Replace(saveFileDialog.FileName, string.Format("_{0:d3}", 1 + currentFrameNumber), 1);
				// For example, "out.png" at counter 0 becomes "out_001.png". From counter 999 on,
				// the number has four digits, such as "out_1000.png".
				try {
					screenBitmap.Save(filename, ImageFormat.Png);
					// The status bar keeps the last saved name after the export ends.
					statusBar.Text = string.Format("File \"{0}\" was saved successfully", new FileInfo(filename).Name);
				}
				catch (Exception exc) {
					// The counter goes back to idle before the error box, whose loop paints again,
					// so one failed write ends the whole export.
					currentFrameNumber = int.MaxValue;
					MessageBox.Show(exc.Message);
				}
			}
			// All four GDI+ objects are created in this call, so they are released every frame.
			graphicsBitmap.Dispose();
			screenBitmap.Dispose();
			fillBrush.Dispose();
			pen.Dispose();
			// The counter stops at int.MaxValue, so idle never wraps round into the export range.
			if (currentFrameNumber < int.MaxValue) {
				// After the last saved frame, the counter keeps rising past frames, which the save
				// check ignores, until a new export sets it negative again.
				currentFrameNumber++;
			}
		}
	}
}
