namespace Glow {
  using System;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Drawing.Imaging;
  using System.Globalization;
  using System.IO;
  using System.Reflection;
  using System.Text.RegularExpressions;
  using System.Windows.Forms;

  public partial class SwarmmakerForm : System.Windows.Forms.Form {
    /// <summary>
    /// int.MaxValue means no export is running. An export sets this to minus the frame count, and
    /// every paint adds one until it is back at int.MaxValue.
    /// </summary>
    private int currentFrameNumber = int.MaxValue;
    private Image background;
    private RectangleF clip;
    private NumberFormatInfo format = CultureInfo.InvariantCulture.NumberFormat;
    private Rectangle screenRectangle;
    private double angleStart;
    private System.Windows.Forms.NumericUpDown numericUpDownSinX;
    private System.Windows.Forms.NumericUpDown numericUpDownCosX;
    private System.Windows.Forms.NumericUpDown numericUpDownSinY;
    private System.Windows.Forms.NumericUpDown numericUpDownCosY;
    private System.Windows.Forms.Panel panelSettings;
    private System.Windows.Forms.Label labelTrail;
    private System.Windows.Forms.NumericUpDown numericUpDownTrail;
    private System.Windows.Forms.Label labelThickness;
    private System.Windows.Forms.NumericUpDown numericUpDownThickness;
    private System.Windows.Forms.Label labelSize;
    private System.Windows.Forms.NumericUpDown numericUpDownSize;
    private System.Windows.Forms.NumericUpDown numericUpDownCount;
    private System.Windows.Forms.Label labelCount;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.NumericUpDown numericUpDownBitmapSize;
    private System.Windows.Forms.Label labelBitmapSize;
    private System.Windows.Forms.NumericUpDown numericUpDownFrames;
    private System.Windows.Forms.Label labelFrames;
    private System.Windows.Forms.NumericUpDown numericUpDownSpeed;
    private System.Windows.Forms.Label labelSpeed;
    private System.Windows.Forms.StatusBar statusBar;
    private System.Windows.Forms.CheckBox checkBoxBorder;
    private System.Windows.Forms.Button buttonLoad;
    private System.Windows.Forms.Button buttonSave;
    private System.Windows.Forms.Button buttonColor;
    private System.Windows.Forms.Button buttonScale;
    private System.ComponentModel.Container components = null;
    private System.Windows.Forms.Timer timerRefresh;
    private System.Windows.Forms.ColorDialog colorDialog;
    private System.Windows.Forms.OpenFileDialog openFileDialog;
    private System.Windows.Forms.SaveFileDialog saveFileDialog;

    public SwarmmakerForm() {
      this.InitializeComponent();
      // Enable DoubleBuffering, user style, WM_PAINT required, no WM_ERASEBKGND:
      this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.DoubleBuffer, true);
      string path2 = "Background.png";
      // The optional background is loaded from the working directory. When present, it is drawn
      // behind every frame instead of a plain fill.
      if ( File.Exists(path2)) this.background = Image.FromFile(path2);
      // CodeBase is a URI, so its file prefix is removed to get a usable folder path.
      this.openFileDialog.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Replace("file:\\", "");
      this.saveFileDialog.InitialDirectory = this.openFileDialog.InitialDirectory;
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SwarmmakerForm));
      this.timerRefresh = new System.Windows.Forms.Timer(this.components);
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
      this.label8 = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.labelSpeed = new System.Windows.Forms.Label();
      this.labelFrames = new System.Windows.Forms.Label();
      this.labelBitmapSize = new System.Windows.Forms.Label();
      this.labelThickness = new System.Windows.Forms.Label();
      this.checkBoxBorder = new System.Windows.Forms.CheckBox();
      this.saveFileDialog = new SaveFileDialog();
      this.openFileDialog = new OpenFileDialog();
      this.statusBar = new System.Windows.Forms.StatusBar();
      this.colorDialog = new ColorDialog();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownSinX).BeginInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownCosX).BeginInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownSinY).BeginInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownCosY).BeginInit();
      this.panelSettings.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownSpeed).BeginInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownFrames).BeginInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownBitmapSize).BeginInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownCount).BeginInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownThickness).BeginInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownSize).BeginInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownTrail).BeginInit();
      this.SuspendLayout();
      // timerRefresh
      this.timerRefresh.Enabled = true;
      this.timerRefresh.Interval = 40;
      this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
      // numericUpDownSinX
      this.numericUpDownSinX.Location = new System.Drawing.Point(446, 12);
      this.numericUpDownSinX.Minimum = new decimal(new int[] {100, 0, 0, -2147483648});
      this.numericUpDownSinX.Name = "numericUpDownSinX";
      this.numericUpDownSinX.Size = new System.Drawing.Size(60, 20);
      this.numericUpDownSinX.TabIndex = 15;
      this.numericUpDownSinX.Value = new decimal(new int[] {5, 0, 0, 0});
      // numericUpDownCosX
      this.numericUpDownCosX.Location = new System.Drawing.Point(446, 38);
      this.numericUpDownCosX.Minimum = new decimal(new int[] {100, 0, 0, -2147483648});
      this.numericUpDownCosX.Name = "numericUpDownCosX";
      this.numericUpDownCosX.Size = new System.Drawing.Size(60, 20);
      this.numericUpDownCosX.TabIndex = 17;
      this.numericUpDownCosX.Value = new decimal(new int[] {2, 0, 0, 0});
      // numericUpDownSinY
      this.numericUpDownSinY.Location = new System.Drawing.Point(446, 64);
      this.numericUpDownSinY.Minimum = new decimal(new int[] {100, 0, 0, -2147483648});
      this.numericUpDownSinY.Name = "numericUpDownSinY";
      this.numericUpDownSinY.Size = new System.Drawing.Size(60, 20);
      this.numericUpDownSinY.TabIndex = 19;
      this.numericUpDownSinY.Value = new decimal(new int[] {1, 0, 0, 0});
      // numericUpDownCosY
      this.numericUpDownCosY.Location = new System.Drawing.Point(446, 90);
      this.numericUpDownCosY.Minimum = new decimal(new int[] {100, 0, 0, -2147483648});
      this.numericUpDownCosY.Name = "numericUpDownCosY";
      this.numericUpDownCosY.Size = new System.Drawing.Size(60, 20);
      this.numericUpDownCosY.TabIndex = 21;
      this.numericUpDownCosY.Value = new decimal(new int[] {7, 0, 0, 0});
      // panelSettings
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
      this.panelSettings.Controls.Add(this.label8);
      this.panelSettings.Controls.Add(this.label7);
      this.panelSettings.Controls.Add(this.label6);
      this.panelSettings.Controls.Add(this.label5);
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
      // buttonColor
      this.buttonColor.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
         | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonColor.Location = new System.Drawing.Point(512, 62);
      this.buttonColor.Name = "buttonColor";
      this.buttonColor.Size = new System.Drawing.Size(48, 23);
      this.buttonColor.TabIndex = 26;
      this.buttonColor.Text = "&Color";
      this.buttonColor.Click += new System.EventHandler(this.buttonColor_Click);
      // buttonLoad
      this.buttonLoad.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
         | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonLoad.Location = new System.Drawing.Point(512, 10);
      this.buttonLoad.Name = "buttonLoad";
      this.buttonLoad.Size = new System.Drawing.Size(140, 23);
      this.buttonLoad.TabIndex = 22;
      this.buttonLoad.Text = "&Load... (F3)";
      this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
      // buttonSave
      this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
         | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonSave.Location = new System.Drawing.Point(512, 36);
      this.buttonSave.Name = "buttonSave";
      this.buttonSave.Size = new System.Drawing.Size(140, 23);
      this.buttonSave.TabIndex = 23;
      this.buttonSave.Text = "&Save as... (F2)";
      this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
      // numericUpDownSpeed
      this.numericUpDownSpeed.Location = new System.Drawing.Point(136, 90);
      this.numericUpDownSpeed.Maximum = new decimal(new int[] {60, 0, 0, 0});
      this.numericUpDownSpeed.Minimum = new decimal(new int[] {1, 0, 0, 0});
      this.numericUpDownSpeed.Name = "numericUpDownSpeed";
      this.numericUpDownSpeed.Size = new System.Drawing.Size(60, 20);
      this.numericUpDownSpeed.TabIndex = 5;
      this.numericUpDownSpeed.Value = new decimal(new int[] {30, 0, 0, 0});
      this.numericUpDownSpeed.ValueChanged += new System.EventHandler(this.numericUpDownSpeed_ValueChanged);
      // numericUpDownFrames
      this.numericUpDownFrames.Location = new System.Drawing.Point(136, 38);
      this.numericUpDownFrames.Maximum = new decimal(new int[] {3600, 0, 0, 0});
      this.numericUpDownFrames.Minimum = new decimal(new int[] {1, 0, 0, 0});
      this.numericUpDownFrames.Name = "numericUpDownFrames";
      this.numericUpDownFrames.Size = new System.Drawing.Size(60, 20);
      this.numericUpDownFrames.TabIndex = 3;
      this.numericUpDownFrames.Value = new decimal(new int[] {30, 0, 0, 0});
      // numericUpDownBitmapSize
      this.numericUpDownBitmapSize.Increment = new decimal(new int[] {32, 0, 0, 0});
      this.numericUpDownBitmapSize.Location = new System.Drawing.Point(136, 12);
      this.numericUpDownBitmapSize.Maximum = new decimal(new int[] {1024, 0, 0, 0});
      this.numericUpDownBitmapSize.Minimum = new decimal(new int[] {32, 0, 0, 0});
      this.numericUpDownBitmapSize.Name = "numericUpDownBitmapSize";
      this.numericUpDownBitmapSize.Size = new System.Drawing.Size(60, 20);
      this.numericUpDownBitmapSize.TabIndex = 1;
      this.numericUpDownBitmapSize.Value = new decimal(new int[] {256, 0, 0, 0});
      this.numericUpDownBitmapSize.ValueChanged += new System.EventHandler(this.buttonScale_Click);
      // numericUpDownCount
      this.numericUpDownCount.Location = new System.Drawing.Point(283, 12);
      this.numericUpDownCount.Maximum = new decimal(new int[] {10000, 0, 0, 0});
      this.numericUpDownCount.Minimum = new decimal(new int[] {1, 0, 0, 0});
      this.numericUpDownCount.Name = "numericUpDownCount";
      this.numericUpDownCount.Size = new System.Drawing.Size(60, 20);
      this.numericUpDownCount.TabIndex = 7;
      this.numericUpDownCount.Value = new decimal(new int[] {15, 0, 0, 0});
      // buttonScale
      this.buttonScale.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
         | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonScale.Location = new System.Drawing.Point(512, 88);
      this.buttonScale.Name = "buttonScale";
      this.buttonScale.Size = new System.Drawing.Size(140, 23);
      this.buttonScale.TabIndex = 25;
      this.buttonScale.Text = "&Fit to bitmap size (F5)";
      this.buttonScale.Click += new System.EventHandler(this.buttonScale_Click);
      // numericUpDownThickness
      this.numericUpDownThickness.Location = new System.Drawing.Point(283, 64);
      this.numericUpDownThickness.Name = "numericUpDownThickness";
      this.numericUpDownThickness.Size = new System.Drawing.Size(60, 20);
      this.numericUpDownThickness.TabIndex = 11;
      this.numericUpDownThickness.Value = new decimal(new int[] {1, 0, 0, 0});
      // numericUpDownSize
      this.numericUpDownSize.DecimalPlaces = 1;
      this.numericUpDownSize.Increment = new decimal(new int[] {1, 0, 0, 65536});
      this.numericUpDownSize.Location = new System.Drawing.Point(283, 38);
      this.numericUpDownSize.Name = "numericUpDownSize";
      this.numericUpDownSize.Size = new System.Drawing.Size(60, 20);
      this.numericUpDownSize.TabIndex = 9;
      this.numericUpDownSize.Value = new decimal(new int[] {2, 0, 0, 0});
      // numericUpDownTrail
      this.numericUpDownTrail.DecimalPlaces = 1;
      this.numericUpDownTrail.Increment = new decimal(new int[] {1, 0, 0, 65536});
      this.numericUpDownTrail.Location = new System.Drawing.Point(283, 90);
      this.numericUpDownTrail.Maximum = new decimal(new int[] {1000, 0, 0, 0});
      this.numericUpDownTrail.Minimum = new decimal(new int[] {1000, 0, 0, -2147483648});
      this.numericUpDownTrail.Name = "numericUpDownTrail";
      this.numericUpDownTrail.Size = new System.Drawing.Size(60, 20);
      this.numericUpDownTrail.TabIndex = 13;
      this.numericUpDownTrail.Value = new decimal(new int[] {8, 0, 0, 65536});
      // labelCount
      this.labelCount.Location = new System.Drawing.Point(202, 14);
      this.labelCount.Name = "labelCount";
      this.labelCount.Size = new System.Drawing.Size(81, 16);
      this.labelCount.TabIndex = 6;
      this.labelCount.Text = "Particle &count:";
      this.labelCount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // labelTrail
      this.labelTrail.Location = new System.Drawing.Point(202, 92);
      this.labelTrail.Name = "labelTrail";
      this.labelTrail.Size = new System.Drawing.Size(81, 16);
      this.labelTrail.TabIndex = 12;
      this.labelTrail.Text = "&Trail size:";
      this.labelTrail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // labelSize
      this.labelSize.Location = new System.Drawing.Point(202, 40);
      this.labelSize.Name = "labelSize";
      this.labelSize.Size = new System.Drawing.Size(81, 16);
      this.labelSize.TabIndex = 8;
      this.labelSize.Text = "Particle size:";
      this.labelSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // label8
      this.label8.Location = new System.Drawing.Point(349, 92);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(97, 16);
      this.label8.TabIndex = 20;
      this.label8.Text = "Vertical cosine:";
      this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // label7
      this.label7.Location = new System.Drawing.Point(349, 66);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(97, 16);
      this.label7.TabIndex = 18;
      this.label7.Text = "&Vertical sine:";
      this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // label6
      this.label6.Location = new System.Drawing.Point(349, 40);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(97, 16);
      this.label6.TabIndex = 16;
      this.label6.Text = "Horizontal cosine:";
      this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // label5
      this.label5.Location = new System.Drawing.Point(349, 14);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(97, 16);
      this.label5.TabIndex = 14;
      this.label5.Text = "&Horizontal sine:";
      this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // labelSpeed
      this.labelSpeed.Location = new System.Drawing.Point(12, 92);
      this.labelSpeed.Name = "labelSpeed";
      this.labelSpeed.Size = new System.Drawing.Size(124, 16);
      this.labelSpeed.TabIndex = 4;
      this.labelSpeed.Text = "Frames per second:";
      this.labelSpeed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // labelFrames
      this.labelFrames.Location = new System.Drawing.Point(12, 40);
      this.labelFrames.Name = "labelFrames";
      this.labelFrames.Size = new System.Drawing.Size(124, 16);
      this.labelFrames.TabIndex = 2;
      this.labelFrames.Text = "Total number of frames:";
      this.labelFrames.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // labelBitmapSize
      this.labelBitmapSize.Location = new System.Drawing.Point(12, 14);
      this.labelBitmapSize.Name = "labelBitmapSize";
      this.labelBitmapSize.Size = new System.Drawing.Size(124, 16);
      this.labelBitmapSize.TabIndex = 0;
      this.labelBitmapSize.Text = "Bitmap size:";
      this.labelBitmapSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // labelThickness
      this.labelThickness.Location = new System.Drawing.Point(12, 66);
      this.labelThickness.Name = "labelThickness";
      this.labelThickness.Size = new System.Drawing.Size(271, 16);
      this.labelThickness.TabIndex = 10;
      this.labelThickness.Text = "Particle thickness:";
      this.labelThickness.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // checkBoxBorder
      this.checkBoxBorder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.checkBoxBorder.Location = new System.Drawing.Point(566, 65);
      this.checkBoxBorder.Name = "checkBoxBorder";
      this.checkBoxBorder.Size = new System.Drawing.Size(96, 17);
      this.checkBoxBorder.TabIndex = 24;
      this.checkBoxBorder.Text = "Show border";
      // saveFileDialog
      this.saveFileDialog.Filter = "Swarmmaker settings (*.xml)|*.xml|PNG image sequence (*.png)|*.png";
      this.saveFileDialog.Title = "Save as...";
      // openFileDialog
      this.openFileDialog.Filter = "Swarmmaker settings (*.xml)|*.xml";
      this.openFileDialog.Title = "Load...";
      // statusBar
      this.statusBar.Location = new System.Drawing.Point(0, 444);
      this.statusBar.Name = "statusBar";
      this.statusBar.Size = new System.Drawing.Size(664, 22);
      this.statusBar.TabIndex = 1;
      this.statusBar.Text = "Ready";
      // colorDialog
      this.colorDialog.AnyColor = true;
      this.colorDialog.Color = System.Drawing.Color.White;
      this.colorDialog.FullOpen = true;
      // form
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(664, 466);
      this.Controls.Add(this.statusBar);
      this.Controls.Add(this.panelSettings);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.KeyPreview = true;
      this.MinimumSize = new System.Drawing.Size(672, 300);
      this.Name = "SwarmmakerForm";
      this.Text = "Glow Swarmmaker 0.2 alpha";
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SwarmmakerForm_KeyDown);
      this.Resize += new System.EventHandler(this.SwarmmakerForm_Resize);
      this.Load += new System.EventHandler(this.SwarmmakerForm_Load);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.SwarmmakerForm_Paint);
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownSinX).EndInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownCosX).EndInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownSinY).EndInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownCosY).EndInit();
      this.panelSettings.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownSpeed).EndInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownFrames).EndInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownBitmapSize).EndInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownCount).EndInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownThickness).EndInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownSize).EndInit();
      ((System.ComponentModel.ISupportInitialize)this.numericUpDownTrail).EndInit();
      this.ResumeLayout(false);

    }

    [System.STAThread]
    private static void Main() {
      System.Windows.Forms.Application.EnableVisualStyles();
      System.Windows.Forms.Application.Run(new SwarmmakerForm());
    }

    /// <summary>
    /// The order matters. The layout is computed first, then the view is fitted to the bitmap size,
    /// then the timer is set from the speed.
    /// </summary>
    private void SwarmmakerForm_Load(object sender, System.EventArgs e) {
      this.SwarmmakerForm_Resize(sender, e);
      this.buttonScale_Click(sender, e);
      this.numericUpDownSpeed_ValueChanged(sender, e);
    }

    private void SwarmmakerForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
      switch (e.KeyCode) {
        case System.Windows.Forms.Keys.F2:
          this.buttonSave_Click(sender, e); break;
        case System.Windows.Forms.Keys.F3:
          this.buttonLoad_Click(sender, e); break;
        case System.Windows.Forms.Keys.F5:
          this.buttonScale_Click(sender, e); break;
        default: return;
      }
      // Only F2, F3 and F5 are consumed. Other keys return earlier and still reach the focused
      // control.
      e.Handled = true;
    }

    private void SwarmmakerForm_Paint(System.Object sender, System.Windows.Forms.PaintEventArgs e) {
			this.PaintSwarm(e.Graphics);
    }

    private void timerRefresh_Tick(System.Object sender, System.EventArgs e) {
      this.Invalidate();
    }

    private void numericUpDownSpeed_ValueChanged(System.Object sender, System.EventArgs e) {
      // With 30 frames per second, the interval is round(1000/30) = 33 ms.
      this.timerRefresh.Interval = (int)Math.Round(new decimal(1000)/this.numericUpDownSpeed.Value);
    }

    private void buttonColor_Click(System.Object sender, System.EventArgs e) {
      this.colorDialog.ShowDialog();
    }

    private void buttonLoad_Click(System.Object sender, System.EventArgs e) {
      if (this.openFileDialog.ShowDialog() != DialogResult.OK) return;
      if (!this.LoadSettings(this.openFileDialog.FileName)) MessageBox.Show("Not a valid settings file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			this.buttonScale_Click(sender, e);
      this.saveFileDialog.FileName = this.openFileDialog.FileName;
    }
    
    private void buttonSave_Click(System.Object sender, System.EventArgs e) {
      // This strips the last extension so the dialog proposes only the base name. The right type
      // is appended again after the choice.
      this.saveFileDialog.FileName = new Regex(@"\.[^.]*$", RegexOptions.RightToLeft).Replace(this.saveFileDialog.FileName, "");
      if (this.saveFileDialog.ShowDialog() != DialogResult.OK) return;
      string[] filters = this.saveFileDialog.Filter.Split("|".ToCharArray());
      // FilterIndex is 1-based, and the filter string alternates description and pattern.
      // 2*index-1 picks the pattern, such as "*.png", and the substring from position 2 takes
      // "png".
      int filter = this.saveFileDialog.FilterIndex * 2 - 1;
      if (filter >= filters.Length) MessageBox.Show("Invalid file format.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			else switch (filters[filter].Substring(2, 3).ToLower()) {
				case "png":
          if (!this.saveFileDialog.FileName.ToLower().EndsWith(".png")) this.saveFileDialog.FileName += ".png";
					this.statusBar.Text = "Saving image sequence, please wait...";
					// Resetting the phase makes the saved sequence start at the loop's first
					// frame.
					this.angleStart = 0;
          // Starting at -frames gives one full loop of unsaved paints first, so the clip rectangle
          // can grow to its full extent. Paints 0 to frames-1 are then written. With 30 frames,
          // values -30 to -1 are skipped and 0 to 29 become _001 to _030.
          this.currentFrameNumber = -(int)this.numericUpDownFrames.Value;
					this.buttonScale_Click(sender, e);
					break;
				default:
          if (!this.saveFileDialog.FileName.ToLower().EndsWith(".xml")) this.saveFileDialog.FileName += ".xml";
          this.SaveSettings(this.saveFileDialog.FileName);
          this.openFileDialog.FileName = this.saveFileDialog.FileName;
					break;
			}
    }

    private void PaintSwarm(Graphics graphicsScreen) {
			Pen drawingPen = new Pen(this.colorDialog.Color);
			Brush drawingBrush = new SolidBrush(this.colorDialog.Color);
			int bitmapSize = (int)this.numericUpDownBitmapSize.Value;
			int bitmapSizeHalf = bitmapSize/2;
			int frames = (int)this.numericUpDownFrames.Value;
			int count = (int)this.numericUpDownCount.Value;
			// Particles are spaced 2*PI/count apart, and the phase advances by 1/frames of that
			// spacing per paint. After `frames` paints, every particle sits where its neighbour
			// started, so the image repeats. With 30 frames and 15 particles, the step is
			// 2*PI/450.
			double speedAngle = 2 * Math.PI / frames / count;
			// The trail is measured in frame steps behind the particle, which is why it is
			// negative. For example, 0.8 reaches 0.8 of one step back along the path.
			double trailAngle = -speedAngle*(double)this.numericUpDownTrail.Value;
			float particleSize = (float)this.numericUpDownSize.Value;
			int thickness = (int)this.numericUpDownThickness.Value;
			double xAngle1 = (double)this.numericUpDownSinX.Value;
			double xAngle2 = (double)this.numericUpDownCosX.Value;
			double yAngle1 = (double)this.numericUpDownSinY.Value;
			double yAngle2 = (double)this.numericUpDownCosY.Value;
			Image image = new Bitmap(bitmapSize, bitmapSize);
			Graphics graphicsImage = Graphics.FromImage(image);
			// Without the border option, the bitmap stays transparent around the particles.
			if (this.checkBoxBorder.Checked) graphicsImage.Clear(Color.Black);
			graphicsImage.SmoothingMode = SmoothingMode.AntiAlias;
			double angle = 0;
			while (angle < 2 * Math.PI) {
				double angle2 = this.angleStart + angle;
				// Each coordinate is the centre plus two terms of at most half of half the size
				// each. It therefore stays within 0 to bitmapSize before clipping.
				double x1 = bitmapSizeHalf + Math.Sin(angle2*xAngle1) * bitmapSizeHalf * 0.5 + Math.Cos(angle2*xAngle2) * bitmapSizeHalf * 0.5;
				double y1 = bitmapSizeHalf + Math.Sin(angle2*yAngle1) * bitmapSizeHalf * 0.5 + Math.Cos(angle2*yAngle2) * bitmapSizeHalf * 0.5;
				double x2 = bitmapSizeHalf + Math.Sin((angle2+trailAngle)*xAngle1) * bitmapSizeHalf * 0.5 + Math.Cos((angle2+trailAngle)*xAngle2) * bitmapSizeHalf * 0.5;
				double y2 = bitmapSizeHalf + Math.Sin((angle2+trailAngle)*yAngle1) * bitmapSizeHalf * 0.5 + Math.Cos((angle2+trailAngle)*yAngle2) * bitmapSizeHalf * 0.5;
		    // The clip rectangle only ever grows here. Scaling by it stretches the path seen so
		    // far to fill the bitmap, so early paints can be scaled differently from later ones.
		    this.clip.X = (float)Math.Min(clip.X, Math.Floor(x1));
		    this.clip.Y = (float)Math.Min(clip.Y, Math.Floor(y1));
		    this.clip.Width = (float)Math.Max(this.clip.Width, Math.Ceiling(x1) - this.clip.X + particleSize);
		    this.clip.Height = (float)Math.Max(this.clip.Height, Math.Ceiling(y1) - this.clip.Y + particleSize);
				float scaleX = image.Width / this.clip.Width;
				float scaleY = image.Height / this.clip.Height;
				float posX1 = ((float)x1 - this.clip.X)*scaleX;
				float posY1 = ((float)y1 - this.clip.Y)*scaleY;
			  graphicsImage.DrawLine(drawingPen, posX1 + particleSize*0.5f, posY1 + particleSize*0.5f, ((float)x2 - this.clip.X)*scaleX + particleSize*0.5f, ((float)y2 - this.clip.Y)*scaleY + particleSize*0.5f);
				// Drawing the same anti-aliased ellipse again makes its soft edge more opaque, and
				// that is what thickness controls.
				for (int count2 = 0; count2 < thickness; count2++) graphicsImage.FillEllipse(drawingBrush, posX1, posY1, particleSize, particleSize);
				angle += speedAngle*frames;
			}
			this.angleStart += speedAngle;
			if (this.angleStart >= 2 * Math.PI) this.angleStart = 0;
      if (this.background != null)
        graphicsScreen.DrawImageUnscaled(this.background, this.screenRectangle.X + (this.screenRectangle.Width-this.background.Width)/2, this.screenRectangle.Y + (this.screenRectangle.Height-this.background.Height)/2);
			else if (this.checkBoxBorder.Checked) graphicsScreen.Clear(System.Drawing.Color.Gray);
      else graphicsScreen.Clear(System.Drawing.Color.Black);
			int imagePosX = this.screenRectangle.X + (this.screenRectangle.Width - image.Width)/2;
			int imagePosY = this.screenRectangle.Y + (this.screenRectangle.Height - image.Height)/2;
      graphicsScreen.DrawImageUnscaled(image, imagePosX, imagePosY);
      if (this.currentFrameNumber >= 0 && this.currentFrameNumber < frames) {
        // This replaces an existing _NNN before the extension, or inserts one. Both "a.png" and
        // "a_005.png" become "a_001.png".
        string path = new Regex(@"(?:_\d{3})?(?=\.[^.]*$)").Replace(this.saveFileDialog.FileName, string.Format("_{0:d3}", 1+this.currentFrameNumber));
        try {
          image.Save(path, ImageFormat.Png);
          this.statusBar.Text = string.Format("File \"{0}\" was saved successfully", new System.IO.FileInfo(path).Name);
        } catch (System.Exception err) {
          MessageBox.Show(err.Message);
          // A failed write ends the export, so an error box does not appear for every remaining
          // frame.
          this.currentFrameNumber = int.MaxValue;
        }
      }
      // The guard keeps the idle sentinel from overflowing.
      if (this.currentFrameNumber < int.MaxValue) this.currentFrameNumber++;
    }
  }
}
