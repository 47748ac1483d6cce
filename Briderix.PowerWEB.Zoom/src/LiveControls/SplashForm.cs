/*
 * Shows a borderless, centered splash form with a picture, a logo, notice labels and a link that
 * opens a web page in a browser process. A one-second timer counts ticks, and clicking the form or
 * picture, losing focus, or reaching the tick limit all end in CloseSplash. The timer is started
 * by the constructor and on Load, and each activation resets the count so the countdown starts
 * over.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
namespace LiveControls
{
	internal class SplashForm : Form
	{
		private PictureBox splashPicture ;
		private Timer closeTimer ;
		private System.ComponentModel.IContainer components ;
		private PictureBox logoPicture ;
		private LinkLabel websiteLink ;
		private Label copyrightLabel ;
		private Label infoLabel ;

		/// <summary>
		/// Counts timer ticks since the last StartTimer; both StartTimer and CloseSplash reset it
		/// to zero.
		/// </summary>
		private int tickCount = 0 ;

		public SplashForm()
		{
			InitializeComponent();
			StartTimer();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e) ;
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container() ;
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SplashForm)) ;
			this.splashPicture = new System.Windows.Forms.PictureBox() ;
			this.closeTimer = new System.Windows.Forms.Timer(this.components) ;
			this.logoPicture = new System.Windows.Forms.PictureBox() ;
			this.websiteLink = new System.Windows.Forms.LinkLabel() ;
			this.copyrightLabel = new System.Windows.Forms.Label() ;
			this.infoLabel = new System.Windows.Forms.Label() ;
			this.SuspendLayout() ;
			// 
			// pictureBox1
			// 
			this.splashPicture.BackColor = System.Drawing.Color.White ;
			this.splashPicture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle ;
			this.splashPicture.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image"))) ;
			this.splashPicture.Name = "pictureBox1" ;
			this.splashPicture.Size = new System.Drawing.Size(600, 384) ;
			this.splashPicture.TabIndex = 2 ;
			this.splashPicture.TabStop = false ;
			this.splashPicture.Click += new System.EventHandler(this.OnSplashClick) ;
			// 
			// timer1
			// 
			this.closeTimer.Interval = 1000 ;
			this.closeTimer.Tick += new System.EventHandler(this.OnTimerTick) ;
			// 
			// pictureBox2
			// 
			this.logoPicture.BackColor = System.Drawing.Color.White ;
			this.logoPicture.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image"))) ;
			this.logoPicture.Location = new System.Drawing.Point(72, 344) ;
			this.logoPicture.Name = "pictureBox2" ;
			this.logoPicture.Size = new System.Drawing.Size(100, 38) ;
			this.logoPicture.TabIndex = 3 ;
			this.logoPicture.TabStop = false ;
			// 
			// linkLabel1
			// 
			this.websiteLink.ActiveLinkColor = System.Drawing.Color.Blue ;
			this.websiteLink.BackColor = System.Drawing.Color.White ;
			this.websiteLink.Cursor = System.Windows.Forms.Cursors.Hand ;
			this.websiteLink.Location = new System.Drawing.Point(312, 317) ;
			this.websiteLink.Name = "linkLabel1" ;
			this.websiteLink.Size = new System.Drawing.Size(80, 23) ;
			this.websiteLink.TabIndex = 5 ;
			this.websiteLink.TabStop = true ;
			this.websiteLink.Text = "www.vendor.example." ;
			this.websiteLink.VisitedLinkColor = System.Drawing.Color.Blue ;
			this.websiteLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkClicked) ;
			// 
			// label2
			// 
			this.copyrightLabel.BackColor = System.Drawing.Color.White ;
			this.copyrightLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0))) ;
			this.copyrightLabel.Location = new System.Drawing.Point(192, 344) ;
			this.copyrightLabel.Name = "label2" ;
			this.copyrightLabel.Size = new System.Drawing.Size(344, 24) ;
			this.copyrightLabel.TabIndex = 6 ;
			this.copyrightLabel.Text = "This product is licensed as-is according to the End-User License Agreement.   Copyright 2006, Example Software Ltd.  All rights reserved." ;
			// 
			// label3
			// 
			this.infoLabel.BackColor = System.Drawing.Color.White ;
			this.infoLabel.Location = new System.Drawing.Point(24, 304) ;
			this.infoLabel.Name = "label3" ;
			this.infoLabel.Size = new System.Drawing.Size(568, 32) ;
			this.infoLabel.TabIndex = 7 ;
			this.infoLabel.Text = "PowerWEB Zoom Free is a free version of PowerWEB Zoom.  For more information on feature" +
"s available in the full version of PowerWEB Zoom for ASP.NET, visit Example Software at " ;
			// 
			// SplashForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13) ;
			this.BackColor = System.Drawing.Color.WhiteSmoke ;
			this.ClientSize = new System.Drawing.Size(600, 384) ;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.websiteLink,
																		  this.infoLabel,
																		  this.copyrightLabel,
																		  this.logoPicture,
																		  this.splashPicture}) ;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None ;
			this.Name = "SplashForm" ;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen ;
			this.Text = "SplashForm" ;
			this.Click += new System.EventHandler(this.OnSplashClick) ;
			this.Load += new System.EventHandler(this.OnSplashLoad) ;
			this.Activated += new System.EventHandler(this.OnSplashActivated) ;
			this.Deactivate += new System.EventHandler(this.OnSplashDeactivate) ;
			this.ResumeLayout(false) ;

		}

		private void OnSplashClick(object sender, System.EventArgs e)
		{
			CloseSplash() ;
		}

		private void OnSplashLoad(object sender, System.EventArgs e)
		{
			this.closeTimer.Start() ;
		}

		private void CloseSplash()
		{
			this.closeTimer.Stop() ;
			tickCount = 0 ;
			this.Close() ;
		}

		private void StartTimer()
		{
			tickCount = 0 ;
			closeTimer.Start() ;
		}

		private void OnTimerTick(object sender, System.EventArgs e)
		{
			tickCount ++ ;
			// With the 1000 ms interval, 30 ticks close the form about 30 seconds after the last
			// activation.
			if(tickCount==30)
			{
				CloseSplash() ;
			}
		}


		private void OnSplashActivated(object sender, System.EventArgs e)
		{
			// Restarting here resets the count, so every time the form regains focus the countdown
			// begins again.
			StartTimer() ;
		}

		private void OnSplashDeactivate(object sender, System.EventArgs e)
		{
			// Losing focus closes the form at once instead of waiting for the countdown.
			CloseSplash() ;
		}

		private void OnLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start("IExplore", "http://www.vendor.example") ;
		}


	}
}
