namespace SimpleMousePendantLoader
{
    partial class Form1
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The form's own timers are not in components, so they are released here.
                foreach (System.Windows.Forms.Timer timer in new System.Windows.Forms.Timer[] { _gifTimer, dizzinessCheckTimer, btnTimerClose, btnTimerEnable, btnTimerPendant, loaderScaleTimer, _escResetTimer, cursorSwitchAnimationTimer })
                {
                    timer.Dispose();
                }
                Microsoft.Win32.SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
                StopMousePendant();
                CloseObsCaptureWindow();
                // Hidden before it is disposed, so no ghost icon stays in the tray.
                cursorloader.Visible = false;
                DisposeLoaderToolTip();
                DisposeCursorPackButtonImages();
                DisposeCursorPackCooldownTimer();
                InvalidateScaledGifFrames();
                DisposePreviewOwnedObjects();
                DisposeApngAnimations();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.linkLabel2 = new System.Windows.Forms.LinkLabel();
            this.linkLabel3 = new System.Windows.Forms.LinkLabel();
            this.cursorloader = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textBox1 = new System.Windows.Forms.Label();
            this.lblBackgroundRunHint = new System.Windows.Forms.Label();
            this.trackBarSize = new System.Windows.Forms.TrackBar();
            this.imagesizenub = new System.Windows.Forms.Label();
            this.trackBarRope = new System.Windows.Forms.TrackBar();
            this.ropeLengthLabel = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.Label();
            this.textBox5 = new System.Windows.Forms.Label();
            this.trackBarCursorSize = new System.Windows.Forms.TrackBar();
            this.lblCursorSizeValue = new System.Windows.Forms.Label();
            this.lblCursorSizeBase = new System.Windows.Forms.Label();
            this.btnRestoreDefaultCursor = new System.Windows.Forms.Button();
            this.btnInstallCursorPack = new System.Windows.Forms.Button();
            this.btnPendantSwitch = new System.Windows.Forms.PictureBox();
            this.pictureBox7 = new System.Windows.Forms.PictureBox();
            this.pictureBox6 = new System.Windows.Forms.PictureBox();
            this.picenable = new System.Windows.Forms.PictureBox();
            this.pictureBox5 = new System.Windows.Forms.PictureBox();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.picicon = new System.Windows.Forms.PictureBox();
            this.picno = new System.Windows.Forms.PictureBox();
            this.Drag_Panel = new System.Windows.Forms.PictureBox();
            this.Main = new System.Windows.Forms.PictureBox();
            contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(trackBarSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(trackBarRope)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(trackBarCursorSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(btnPendantSwitch)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(picenable)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(picicon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(picno)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(Drag_Panel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(Main)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = false;
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(138, 85);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(261, 206);
            this.label1.TabIndex = 5;
            this.label1.Text = "\r\n莉耶芙鼠标挂件1.3\r\n\r\n作者：示例作者（SampleAuthor）\r\n\r\n";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.linkLabel1.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 10F, System.Drawing.FontStyle.Bold);
            this.linkLabel1.LinkColor = System.Drawing.Color.FromArgb(128, 128, 255);
            this.linkLabel1.Location = new System.Drawing.Point(58, 358);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(43, 20);
            this.linkLabel1.TabIndex = 8;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "x.com";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked_1);
            // 
            // linkLabel2
            // 
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.linkLabel2.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 10F, System.Drawing.FontStyle.Bold);
            this.linkLabel2.LinkColor = System.Drawing.Color.FromArgb(128, 128, 255);
            this.linkLabel2.Location = new System.Drawing.Point(58, 328);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new System.Drawing.Size(41, 20);
            this.linkLabel2.TabIndex = 9;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.Text = "bilibili";
            this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // linkLabel3
            // 
            this.linkLabel3.AutoSize = true;
            this.linkLabel3.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.linkLabel3.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 10F, System.Drawing.FontStyle.Bold);
            this.linkLabel3.LinkColor = System.Drawing.Color.FromArgb(128, 128, 255);
            this.linkLabel3.Location = new System.Drawing.Point(58, 388);
            this.linkLabel3.Name = "linkLabel3";
            this.linkLabel3.Size = new System.Drawing.Size(85, 20);
            this.linkLabel3.TabIndex = 11;
            this.linkLabel3.TabStop = true;
            this.linkLabel3.Text = "更多光标more_cursor";
            this.linkLabel3.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel3_LinkClicked);
            // 
            // cursorloader
            // 
            this.cursorloader.Icon = ((System.Drawing.Icon)(resources.GetObject("cursorloader.Icon")));
            this.cursorloader.Text = "cursorloader";
            this.cursorloader.Visible = true;
            this.cursorloader.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.cursorloader_MouseDoubleClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mainToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(125, 64);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            this.contextMenuStrip1.Click += new System.EventHandler(this.contextMenuStrip1_Click);
            // 
            // mainToolStripMenuItem
            // 
            this.mainToolStripMenuItem.Name = "mainToolStripMenuItem";
            this.mainToolStripMenuItem.Size = new System.Drawing.Size(124, 30);
            this.mainToolStripMenuItem.Text = "Main";
            this.mainToolStripMenuItem.Click += new System.EventHandler(this.mainToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(124, 30);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 后台运行
            this.textBox1.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.textBox1.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 10F, System.Drawing.FontStyle.Bold);
            this.textBox1.ForeColor = System.Drawing.Color.White;
            this.textBox1.Location = new System.Drawing.Point(182, 82);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(207, 20);
            this.textBox1.TabIndex = 14;
            this.textBox1.Text = "后台运行";
            this.textBox1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // lblBackgroundRunHint
            // 
            this.lblBackgroundRunHint.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.lblBackgroundRunHint.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 8F);
            this.lblBackgroundRunHint.ForeColor = System.Drawing.Color.Gray;
            this.lblBackgroundRunHint.Location = new System.Drawing.Point(182, 104);
            this.lblBackgroundRunHint.Name = "lblBackgroundRunHint";
            this.lblBackgroundRunHint.Size = new System.Drawing.Size(207, 18);
            this.lblBackgroundRunHint.TabIndex = 28;
            this.lblBackgroundRunHint.Text = "隐藏在任务托盘";
            this.lblBackgroundRunHint.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // trackBarSize
            // 
            this.trackBarSize.AutoSize = false;
            this.trackBarSize.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.trackBarSize.Location = new System.Drawing.Point(255, 183);
            this.trackBarSize.Maximum = 150;
            this.trackBarSize.Minimum = 16;
            this.trackBarSize.Name = "trackBarSize";
            this.trackBarSize.Size = new System.Drawing.Size(145, 24);
            this.trackBarSize.TabIndex = 17;
            this.trackBarSize.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarSize.Value = 16;
            this.trackBarSize.Scroll += new System.EventHandler(this.trackBarSize_Scroll);
            // 
            // imagesizenub
            // 
            this.imagesizenub.AutoSize = true;
            this.imagesizenub.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.imagesizenub.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 10F, System.Drawing.FontStyle.Bold);
            this.imagesizenub.ForeColor = System.Drawing.Color.White;
            this.imagesizenub.Location = new System.Drawing.Point(319, 216);
            this.imagesizenub.Name = "imagesizenub";
            this.imagesizenub.Size = new System.Drawing.Size(31, 20);
            this.imagesizenub.TabIndex = 18;
            this.imagesizenub.Text = "99";
            this.imagesizenub.Click += new System.EventHandler(this.imagesizenub_Click);
            // 
            // trackBarRope
            // 
            this.trackBarRope.AutoSize = false;
            this.trackBarRope.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.trackBarRope.Location = new System.Drawing.Point(255, 258);
            this.trackBarRope.Maximum = 40;
            this.trackBarRope.Minimum = 16;
            this.trackBarRope.Name = "trackBarRope";
            this.trackBarRope.Size = new System.Drawing.Size(145, 24);
            this.trackBarRope.TabIndex = 20;
            this.trackBarRope.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarRope.Value = 16;
            this.trackBarRope.Scroll += new System.EventHandler(this.trackBarRope_Scroll);
            // 
            // ropeLengthLabel
            // 
            this.ropeLengthLabel.AutoSize = true;
            this.ropeLengthLabel.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.ropeLengthLabel.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 10F, System.Drawing.FontStyle.Bold);
            this.ropeLengthLabel.ForeColor = System.Drawing.Color.White;
            this.ropeLengthLabel.Location = new System.Drawing.Point(319, 295);
            this.ropeLengthLabel.Name = "ropeLengthLabel";
            this.ropeLengthLabel.Size = new System.Drawing.Size(31, 20);
            this.ropeLengthLabel.TabIndex = 21;
            this.ropeLengthLabel.Text = "99";

            // 显示鼠标挂件
            this.textBox2.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.textBox2.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 9.0f, System.Drawing.FontStyle.Bold);
            this.textBox2.ForeColor = System.Drawing.Color.White;
            this.textBox2.Location = new System.Drawing.Point(182, 129);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(207, 28);
            this.textBox2.TabIndex = 24;
            this.textBox2.Text = "显示挂件";
            this.textBox2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.textBox2.TextChanged += new System.EventHandler(this.textBox2_TextChanged);
            // 
            // textBox5
            // 
            this.textBox5.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.textBox5.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 9.0f, System.Drawing.FontStyle.Bold);
            this.textBox5.ForeColor = System.Drawing.Color.White;
            this.textBox5.Location = new System.Drawing.Point(182, 158);
            this.textBox5.Name = "textBox5";
            this.textBox5.Size = new System.Drawing.Size(140, 28);
            this.textBox5.TabIndex = 26;
            this.textBox5.Text = "Ctrl+Alt+H";
            this.textBox5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.textBox5.TextChanged += new System.EventHandler(this.textBox5_TextChanged);

            // 鼠标指针大小 | 显示当前大小 | 基准提示
            this.trackBarCursorSize.AutoSize = false;
            this.trackBarCursorSize.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.trackBarCursorSize.LargeChange = 8;
            this.trackBarCursorSize.Location = new System.Drawing.Point(216, 354);
            this.trackBarCursorSize.Maximum = MaximumCursorBaseSize;
            this.trackBarCursorSize.Minimum = 16;
            this.trackBarCursorSize.Name = "trackBarCursorSize";
            this.trackBarCursorSize.Size = new System.Drawing.Size(183, 24);
            this.trackBarCursorSize.TabIndex = 29;
            this.trackBarCursorSize.TickFrequency = 8;
            this.trackBarCursorSize.Value = CursorBaseSizeTierOrigin;
            this.trackBarCursorSize.ValueChanged += new System.EventHandler(this.trackBarCursorSize_ValueChanged);
            this.lblCursorSizeValue.BackColor = System.Drawing.Color.Transparent;
            this.lblCursorSizeValue.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 8F, System.Drawing.FontStyle.Bold);
            this.lblCursorSizeValue.ForeColor = System.Drawing.Color.White;
            this.lblCursorSizeValue.Location = new System.Drawing.Point(289, 392);
            this.lblCursorSizeValue.Name = "lblCursorSizeValue";
            this.lblCursorSizeValue.Size = new System.Drawing.Size(60, 16);
            this.lblCursorSizeValue.TabIndex = 30;
            this.lblCursorSizeValue.Text = "32px";
            this.lblCursorSizeValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.lblCursorSizeBase.BackColor = System.Drawing.Color.Transparent;
            this.lblCursorSizeBase.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 8F, System.Drawing.FontStyle.Bold);
            this.lblCursorSizeBase.ForeColor = System.Drawing.Color.FromArgb(150, 150, 160);
            this.lblCursorSizeBase.Location = new System.Drawing.Point(289, 406);
            this.lblCursorSizeBase.Name = "lblCursorSizeBase";
            this.lblCursorSizeBase.Size = new System.Drawing.Size(60, 16);
            this.lblCursorSizeBase.TabIndex = 31;
            this.lblCursorSizeBase.Text = "32px";
            this.lblCursorSizeBase.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.btnRestoreDefaultCursor.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.btnRestoreDefaultCursor.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(70, 70, 90);
            this.btnRestoreDefaultCursor.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(18, 16, 32);
            this.btnRestoreDefaultCursor.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(36, 33, 55);
            this.btnRestoreDefaultCursor.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRestoreDefaultCursor.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 8F, System.Drawing.FontStyle.Bold);
            this.btnRestoreDefaultCursor.ForeColor = System.Drawing.Color.White;
            this.btnRestoreDefaultCursor.Image = global::SimpleMousePendantLoader.Properties.Resources.Cursor_Restore;
            this.btnRestoreDefaultCursor.Location = new System.Drawing.Point(349, 353);
            this.btnRestoreDefaultCursor.Name = "btnRestoreDefaultCursor";
            this.btnRestoreDefaultCursor.Size = new System.Drawing.Size(40, 22);
            this.btnRestoreDefaultCursor.TabIndex = 31;
            this.btnRestoreDefaultCursor.UseVisualStyleBackColor = false;
            this.btnRestoreDefaultCursor.Click += new System.EventHandler(this.btnRestoreDefaultCursor_Click);
            this.btnRestoreDefaultCursor.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CursorPackButton_MouseDown);
            this.btnRestoreDefaultCursor.MouseLeave += new System.EventHandler(this.CursorPackButton_MouseLeave);
            this.btnRestoreDefaultCursor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CursorPackButton_MouseUp);

            // 启用自定义指针包
            this.btnInstallCursorPack.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.btnInstallCursorPack.FlatAppearance.BorderSize = 0;
            this.btnInstallCursorPack.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(70, 70, 90);
            this.btnInstallCursorPack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(18, 16, 32);
            this.btnInstallCursorPack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(36, 33, 55);
            this.btnInstallCursorPack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnInstallCursorPack.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 8F, System.Drawing.FontStyle.Bold);
            this.btnInstallCursorPack.ForeColor = System.Drawing.Color.White;
            this.btnInstallCursorPack.Image = global::SimpleMousePendantLoader.Properties.Resources.Cursor_Apply;
            this.btnInstallCursorPack.Location = new System.Drawing.Point(261, 308);
            this.btnInstallCursorPack.Name = "btnInstallCursorPack";
            this.btnInstallCursorPack.Size = new System.Drawing.Size(94, 40);
            this.btnInstallCursorPack.TabIndex = 28;
            this.btnInstallCursorPack.UseVisualStyleBackColor = false;
            this.btnInstallCursorPack.Click += new System.EventHandler(this.btnInstallCursorPack_Click);
            this.btnInstallCursorPack.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CursorPackButton_MouseDown);
            this.btnInstallCursorPack.MouseLeave += new System.EventHandler(this.CursorPackButton_MouseLeave);
            this.btnInstallCursorPack.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CursorPackButton_MouseUp);
            // 
            // btnPendantSwitch
            // 
            this.btnPendantSwitch.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.btnPendantSwitch.Image = global::SimpleMousePendantLoader.Properties.Resources.switc;
            this.btnPendantSwitch.Location = new System.Drawing.Point(138, 133);
            this.btnPendantSwitch.Name = "btnPendantSwitch";
            this.btnPendantSwitch.Size = new System.Drawing.Size(38, 39);
            this.btnPendantSwitch.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.btnPendantSwitch.TabIndex = 23;
            this.btnPendantSwitch.TabStop = false;
            this.btnPendantSwitch.Click += new System.EventHandler(this.btnPendantSwitch_Click);
            //
            // pictureBox7 - 绳索长度静态图标
            // 
            this.pictureBox7.Image = global::SimpleMousePendantLoader.Properties.Resources.RopeLength;
            this.pictureBox7.Location = new System.Drawing.Point(287, 291);
            this.pictureBox7.Name = "pictureBox7";
            this.pictureBox7.Size = new System.Drawing.Size(26, 22);
            this.pictureBox7.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox7.TabIndex = 22;
            this.pictureBox7.TabStop = false;
            // 
            // pictureBox6 - 挂件大小静态图标
            // 
            this.pictureBox6.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox6.Image")));
            this.pictureBox6.Location = new System.Drawing.Point(287, 216);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new System.Drawing.Size(26, 22);
            this.pictureBox6.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox6.TabIndex = 27;
            this.pictureBox6.TabStop = false;
            // 
            // picenable
            // 
            this.picenable.BackColor = System.Drawing.Color.Transparent;
            this.picenable.Image = global::SimpleMousePendantLoader.Properties.Resources.switc;
            this.picenable.Location = new System.Drawing.Point(138, 74);
            this.picenable.Name = "picenable";
            this.picenable.Size = new System.Drawing.Size(38, 39);
            this.picenable.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picenable.TabIndex = 12;
            this.picenable.TabStop = false;
            this.picenable.Click += new System.EventHandler(this.picenable_Click);
            // 
            // pictureBox5
            // 
            this.pictureBox5.Image = global::SimpleMousePendantLoader.Properties.Resources.morecursor;
            this.pictureBox5.Location = new System.Drawing.Point(28, 386);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new System.Drawing.Size(24, 24);
            this.pictureBox5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox5.TabIndex = 10;
            this.pictureBox5.TabStop = false;
            this.pictureBox5.Click += new System.EventHandler(this.pictureBox5_Click);
            // 
            // pictureBox4
            // 
            this.pictureBox4.Image = global::SimpleMousePendantLoader.Properties.Resources.bilibili;
            this.pictureBox4.Location = new System.Drawing.Point(28, 326);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(24, 24);
            this.pictureBox4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox4.TabIndex = 7;
            this.pictureBox4.TabStop = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = global::SimpleMousePendantLoader.Properties.Resources.x;
            this.pictureBox3.Location = new System.Drawing.Point(28, 356);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(24, 24);
            this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox3.TabIndex = 6;
            this.pictureBox3.TabStop = false;
            // 
            // picicon
            // 
            this.picicon.BackColor = System.Drawing.Color.Transparent;
            this.picicon.Image = global::SimpleMousePendantLoader.Properties.Resources.o6aaaaa;
            this.picicon.Location = new System.Drawing.Point(20, 85);
            this.picicon.Name = "picicon";
            this.picicon.Size = new System.Drawing.Size(100, 100);
            this.picicon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picicon.TabIndex = 3;
            this.picicon.TabStop = false;
            this.picicon.Click += new System.EventHandler(this.picicon_Click);
            // 
            // picno
            // 
            this.picno.BackColor = System.Drawing.Color.Transparent;
            this.picno.Image = global::SimpleMousePendantLoader.Properties.Resources.no_icon;
            this.picno.Location = new System.Drawing.Point(358, 7);
            this.picno.Name = "picno";
            this.picno.Size = new System.Drawing.Size(50, 50);
            this.picno.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picno.TabIndex = 2;
            this.picno.TabStop = false;
            this.picno.Click += new System.EventHandler(this.picno_Click);
            this.picno.MouseClick += new System.Windows.Forms.MouseEventHandler(this.picno_MouseClick);
            this.picno.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picno_MouseDown);
            this.picno.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picno_MouseUp);
            // 
            // Drag_Panel
            // 
            this.Drag_Panel.Image = global::SimpleMousePendantLoader.Properties.Resources.Drag_Panel;
            this.Drag_Panel.Location = new System.Drawing.Point(6, 7);
            this.Drag_Panel.Name = "Drag_Panel";
            this.Drag_Panel.Size = new System.Drawing.Size(404, 52);
            this.Drag_Panel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Drag_Panel.TabIndex = 1;
            this.Drag_Panel.TabStop = false;
            this.Drag_Panel.Click += new System.EventHandler(this.Drag_Panel_Click);
            this.Drag_Panel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Drag_Panel_MouseDown);
            // 
            // Main
            // 
            this.Main.BackColor = System.Drawing.Color.FromArgb(26, 23, 45);
            this.Main.Image = global::SimpleMousePendantLoader.Properties.Resources.MainWindow;
            this.Main.Location = new System.Drawing.Point(1, 0);
            this.Main.Name = "Main";
            this.Main.Size = new System.Drawing.Size(416, 442);
            this.Main.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Main.TabIndex = 0;
            this.Main.TabStop = false;
            this.Main.Click += new System.EventHandler(this.Main_Click);
            // 
            // Form1
            // 
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(416, 442);
            this.Controls.Add(this.btnRestoreDefaultCursor);
            this.Controls.Add(this.lblCursorSizeValue);
            this.Controls.Add(this.lblCursorSizeBase);
            this.Controls.Add(this.trackBarCursorSize);
            this.Controls.Add(this.btnInstallCursorPack);
            this.Controls.Add(this.textBox5);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.btnPendantSwitch);
            this.Controls.Add(this.pictureBox7);
            this.Controls.Add(this.ropeLengthLabel);
            this.Controls.Add(this.trackBarRope);
            this.Controls.Add(this.pictureBox6);
            this.Controls.Add(this.imagesizenub);
            this.Controls.Add(this.trackBarSize);
            this.Controls.Add(this.lblBackgroundRunHint);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.picenable);
            this.Controls.Add(this.linkLabel3);
            this.Controls.Add(this.pictureBox5);
            this.Controls.Add(this.linkLabel2);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.pictureBox4);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.picicon);
            this.Controls.Add(this.picno);
            this.Controls.Add(this.Drag_Panel);
            this.Controls.Add(this.Main);
            this.Font = new System.Drawing.Font("Fusion Pixel 10px Mono zh_hans", 10F);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(trackBarSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(trackBarRope)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(trackBarCursorSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(btnPendantSwitch)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(picenable)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(picicon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(picno)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(Drag_Panel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(Main)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.LinkLabel linkLabel2;
        private System.Windows.Forms.LinkLabel linkLabel3;
        private System.Windows.Forms.NotifyIcon cursorloader;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem mainToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.Label textBox1;
        private System.Windows.Forms.Label lblBackgroundRunHint;
        private System.Windows.Forms.TrackBar trackBarSize;
        private System.Windows.Forms.Label imagesizenub;
        private System.Windows.Forms.TrackBar trackBarRope;
        private System.Windows.Forms.Label ropeLengthLabel;
        private System.Windows.Forms.Label textBox2;
        private System.Windows.Forms.Label textBox5;
        private System.Windows.Forms.TrackBar trackBarCursorSize;
        private System.Windows.Forms.Label lblCursorSizeValue;
        private System.Windows.Forms.Label lblCursorSizeBase;
        private System.Windows.Forms.Button btnRestoreDefaultCursor;
        private System.Windows.Forms.Button btnInstallCursorPack;
        private System.Windows.Forms.PictureBox btnPendantSwitch;
        private System.Windows.Forms.PictureBox pictureBox7;
        private System.Windows.Forms.PictureBox pictureBox6;
        private System.Windows.Forms.PictureBox picenable;
        private System.Windows.Forms.PictureBox pictureBox5;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.PictureBox picicon;
        private System.Windows.Forms.PictureBox picno;
        private System.Windows.Forms.PictureBox Drag_Panel;
        private System.Windows.Forms.PictureBox Main;
    }
}
