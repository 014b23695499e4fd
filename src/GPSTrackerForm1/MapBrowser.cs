/*
 * Shows a generated Google Maps HTML page in a WebBrowser, with one marker per geotagged photo.
 * The user can save the visible map as a JPEG and step the popup photo size up or down.
 * CreateGoogleMapFileFromList writes the page from m_ary_ListPicsOfGPSGoogleMap, photoRatio and
 * the browser size. Resizing, debounced through timer1, and the size buttons rebuild and reload
 * that page. Before each rebuild they read the open photo index back through the page's
 * myGetPicNum so the same popup reopens. Closing the form disposes and empties the photo list.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace GpsLogger
{
    public partial class MapBrowser : Form
	{
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Holds GoogleMapPicsItem entries in page order; a list index equals the picNum index used
        /// by the page script.
        /// </summary>
        public System.Collections.ArrayList m_ary_ListPicsOfGPSGoogleMap;
        public uint webBrowserWidth;
        public uint webBrowserHeight;
        /// <summary>
        /// Popup size step from 0 to 4; the text box shows photoRatio minus 2, so -2 to 2.
        /// </summary>
        public uint photoRatio;
        public uint photoWidth;
        public uint photoHeight;
        /// <summary>
        /// Debounce counters for resizing, used together with m_nPrevResizeCount and
        /// m_nTimerOfCheckResize in timer1_Tick.
        /// </summary>
        public uint m_nResizeCount;
        public uint m_nPrevResizeCount;
        /// <summary>
        /// Index of the photo whose popup was open; -1 means none.
        /// </summary>
        public int m_CurPicCNum;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.TextBox textBox3;
        public uint m_nTimerOfCheckResize;
        private System.Drawing.Point webBrowserLocation;
        private System.Drawing.Bitmap bmpScreenshot;
        private System.Drawing.Graphics gfxScreenshot;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Must hold an absolute file path: Load navigates to it and CreateGoogleMapFileFromList
        /// writes to it. The form never assigns it.
        /// </summary>
        public string m_strGoogleMapFileUrl;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
                    // The components container holds timer1, so disposing it releases the timer.
                    this.DisposeComponents();
				}
			}
			finally
			{
                base.Dispose(disposing);
			}
		}

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapBrowser));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.button1 = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.button4 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.webBrowser1.Location = new System.Drawing.Point(0, 70);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(681, 520);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.LocationChanged += new System.EventHandler(this.webBrowser1_LocationChanged);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(14, 18);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(95, 32);
            this.button1.TabIndex = 1;
            this.button1.Text = "Catch Map";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "jpg";
            this.saveFileDialog1.Filter = "jpg files (*.jpg)|*.jpg";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.textBox3);
            this.groupBox1.Controls.Add(this.button4);
            this.groupBox1.Controls.Add(this.button3);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(125, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(216, 62);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Google Maps Display Setting";
            // 
            // textBox3
            // 
            this.textBox3.Enabled = false;
            this.textBox3.Location = new System.Drawing.Point(136, 25);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(32, 22);
            this.textBox3.TabIndex = 11;
            this.textBox3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // button4
            // 
            this.button4.Image = ((System.Drawing.Image)(resources.GetObject("button4.Image")));
            this.button4.Location = new System.Drawing.Point(174, 18);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(36, 36);
            this.button4.TabIndex = 10;
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // button3
            // 
            this.button3.Image = ((System.Drawing.Image)(resources.GetObject("button3.Image")));
            this.button3.Location = new System.Drawing.Point(94, 18);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(36, 36);
            this.button3.TabIndex = 9;
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(76, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "Photo ReSize : ";
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // MapBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(681, 590);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.webBrowser1);
            this.MinimumSize = new System.Drawing.Size(369, 384);
            this.Name = "MapBrowser";
            this.Text = "MapBrowser";
            this.Resize += new System.EventHandler(this.MapBrowser_Resize);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MapBrowser_FormClosing);
            this.Load += new System.EventHandler(this.MapBrowser_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

		private void MapBrowser_Load(object sender, System.EventArgs e)
		{
			// Load only displays the file and does not regenerate it, so the page must already
			// exist.
			System.Uri uri = new System.Uri(this.m_strGoogleMapFileUrl);

            this.webBrowser1.Navigate(uri);
			// The saved top-left position is where MapBrowser_Resize pins the browser.
			this.webBrowserLocation = this.webBrowser1.Location;

			this.textBox3.Text = ((int)this.photoRatio - 2).ToString();

			this.m_nResizeCount = 0u;
			this.m_nPrevResizeCount = 0u;
			this.m_nTimerOfCheckResize = 0u;
		}

        // ---------------------- GoogleMAP_Nav ----------------------

		public void GoogleMAP_Nav(string strGoogleMapInputFileUrl)
		{
			System.Uri uri = new System.Uri(strGoogleMapInputFileUrl);
            this.webBrowser1.Navigate(uri);
		}

        // ---------------------- CreateGoogleMapFileFromList ----------------------
        // Writes the Google Maps page: a marker per photo; myGetPicNum() gives the photo opened last (m_CurPicCNum at start).

		public void CreateGoogleMapFileFromList(string strGoogleMapFileUrl)
		{
			// Example with the 400x300 base: ratio 0 gives 200x150, ratio 2 gives 400x300 and
			// ratio 4 gives 600x450.
			uint picWidth = this.photoWidth * (this.photoRatio + 2u) / 4u;
			uint picHeight = this.photoHeight * (this.photoRatio + 2u) / 4u;
			System.Text.StringBuilder html = new System.Text.StringBuilder();
			html.AppendLine("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\">");
			html.AppendLine("<script type=\"text/javascript\" src=\"https://maps.googleapis.com/maps/api/js\"></script>");
			html.AppendLine("<script type=\"text/javascript\">");
			html.AppendLine("var picNum = " + this.m_CurPicCNum + ";\nvar pics = [");
			if (this.m_ary_ListPicsOfGPSGoogleMap != null)
			{
				foreach (GoogleMapPicsItem picsItem in this.m_ary_ListPicsOfGPSGoogleMap)
				{
					// Latitude and longitude strings go in unquoted as script numbers, so they
					// need a period decimal separator. The file path becomes a file URI for the
					// img src.
					html.AppendLine("  [" + picsItem.m_strExifGPS_dwLatitude + ", " + picsItem.m_strExifGPS_dwLongitude + ", \"" + new System.Uri(picsItem.m_strDSCIMGFIlename).AbsoluteUri + "\"],");
				}
			}
			html.AppendLine("];\nfunction myGetPicNum() { return picNum; }");
			html.AppendLine("function initialize() {");
			html.AppendLine("  var map = new google.maps.Map(document.getElementById(\"map\"), { center: new google.maps.LatLng(0, 0), zoom: 2 });");
			html.AppendLine("  var bounds = new google.maps.LatLngBounds(), infoWindow = new google.maps.InfoWindow(), markers = [];");
			html.AppendLine("  function openPic(n) {\n    picNum = n;");
			html.AppendLine("    infoWindow.setContent('<img src=\"' + pics[n][2] + '\" width=\"" + picWidth + "\" height=\"" + picHeight + "\">');");
			html.AppendLine("    infoWindow.open(map, markers[n]);\n  }");
			html.AppendLine("  for (var i = 0; i < pics.length; i++) {");
			html.AppendLine("    markers.push(new google.maps.Marker({ position: new google.maps.LatLng(pics[i][0], pics[i][1]), map: map }));");
			html.AppendLine("    bounds.extend(markers[i].getPosition());");
			html.AppendLine("    google.maps.event.addListener(markers[i], \"click\", (function (n) { return function () { openPic(n); }; })(i));\n  }");
			html.AppendLine("  if (pics.length > 0) { map.fitBounds(bounds); }");
			// An out-of-range picNum, including the constructor's -1, opens no popup.
			html.AppendLine("  if (picNum >= 0 && picNum < pics.length) { openPic(picNum); }\n}\n</script></head>");
			html.AppendLine("<body onload=\"initialize()\">");
			// The div size comes from webBrowserWidth and webBrowserHeight, which
			// MapBrowser_Resize updates before any rebuild.
			html.AppendLine("<div id=\"map\" style=\"width:" + this.webBrowserWidth + "px; height:" + this.webBrowserHeight + "px\"></div>\n</body></html>");
			// UTF-8 matches the page's meta charset.
			System.IO.File.WriteAllText(strGoogleMapFileUrl, html.ToString(), System.Text.Encoding.UTF8);
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				string fileName = this.saveFileDialog1.FileName;
				if (fileName != "")
				{
                    // DoEvents lets the area under the closed dialog repaint before pixels are
                    // copied from the screen.
                    System.Windows.Forms.Application.DoEvents();
                    this.bmpScreenshot = new Bitmap(this.webBrowser1.Width - 41, this.webBrowser1.Height - 40, PixelFormat.Format32bppArgb);
                    this.gfxScreenshot = Graphics.FromImage(this.bmpScreenshot);
                    // Starts 12,17 inside the browser and is 41 and 40 pixels smaller, matching
                    // the bitmap size. CopyFromScreen copies whatever is displayed there, so the
                    // rectangle is converted to screen coordinates first.
                    Rectangle mapRect = new Rectangle(12, 17, this.webBrowser1.Width - 41, this.webBrowser1.Height - 40);

                    Rectangle source_rect = this.webBrowser1.RectangleToScreen(mapRect);
                    this.gfxScreenshot.CopyFromScreen(source_rect.X, source_rect.Y, 0, 0, source_rect.Size, CopyPixelOperation.SourceCopy);
					this.bmpScreenshot.Save(fileName, ImageFormat.Jpeg);
				}
			}
        }

		private void MapBrowser_Resize(object sender, System.EventArgs e)
		{
			// Bottom docking moves the browser as the form height changes. Moving it back to the
			// saved position and adding that shift to its height keeps its top fixed.
			int diffY = this.webBrowser1.Location.Y - this.webBrowserLocation.Y;
			int height = this.webBrowser1.Height + diffY;
			this.webBrowser1.Location = this.webBrowserLocation;
			this.webBrowser1.Height = height;

            this.webBrowserWidth = (uint)(webBrowser1.Width - 41);
            this.webBrowserHeight = (uint)(webBrowser1.Height - 40);
            // Only the first event of a burst starts the timer; later events just raise the count.
            if (this.m_nResizeCount == 0u)
			{
                timer1.Enabled = true;
			}
            m_nResizeCount = m_nResizeCount + 1u;
		}

        private void webBrowser1_LocationChanged(object sender, System.EventArgs e)
		{
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			this.CreateGoogleMapFileFromList(this.m_strGoogleMapFileUrl);
			System.Uri uri = new System.Uri(this.m_strGoogleMapFileUrl);
            this.webBrowser1.Navigate(uri);
		}

		private void MapBrowser_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
            this.timer1.Enabled = false;
			if (this.m_ary_ListPicsOfGPSGoogleMap != null)
			{
				while (this.m_ary_ListPicsOfGPSGoogleMap.Count > 0)
				{
					(this.m_ary_ListPicsOfGPSGoogleMap[0] as GoogleMapPicsItem).Dispose();
					this.m_ary_ListPicsOfGPSGoogleMap.RemoveAt(0);
				}
			}
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// Each tick either sees new resize events and restarts the quiet count, or adds a
			// quiet tick. After 9 quiet ticks in a row, about 0.9 s at the default 100 ms
			// interval, the page is rebuilt once.
			if (this.m_nResizeCount > 0u)
			{
				if (this.m_nPrevResizeCount != this.m_nResizeCount)
				{
					this.m_nPrevResizeCount = this.m_nResizeCount;
					this.m_nTimerOfCheckResize = 0u;
				}
				else
				{
                    this.m_nTimerOfCheckResize++;
					if (this.m_nTimerOfCheckResize > 8u)
					{
                        this.m_nResizeCount = 0u;
                        this.m_nPrevResizeCount = 0u;
                        this.m_nTimerOfCheckResize = 0u;
                        timer1.Enabled = false;
						// Reads the open popup index from the current page before rebuilding, so
						// the new page reopens that popup.
						this.m_CurPicCNum = Convert.ToInt32(webBrowser1.Document.InvokeScript("myGetPicNum").ToString());
						this.CreateGoogleMapFileFromList(this.m_strGoogleMapFileUrl);
						System.Uri uri = new System.Uri(this.m_strGoogleMapFileUrl);

                        webBrowser1.Navigate(uri);
					}
				}
			}
		}

		// ---------------- button4  ------------------------------------------

		private void button4_Click(object sender, System.EventArgs e)
		{
            // Leaving the minimum re-enables the shrink button.
            if (this.photoRatio == 0u)
			{
                this.button3.Enabled = true;
			}
            this.photoRatio++;
            // 4 is the largest step; disabling the button stops further increments.
            if (this.photoRatio >= 4u)
			{
                this.button4.Enabled = false;
			}
            this.textBox3.Text = ((int)this.photoRatio - 2).ToString();
			// Keeps the open popup across the reload, as in timer1_Tick.
			this.m_CurPicCNum = Convert.ToInt32(webBrowser1.Document.InvokeScript("myGetPicNum").ToString());
			this.CreateGoogleMapFileFromList(this.m_strGoogleMapFileUrl);
			System.Uri uri = new System.Uri(this.m_strGoogleMapFileUrl);
            this.webBrowser1.Navigate(uri);
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
            if (this.photoRatio == 4u)
			{
                this.button4.Enabled = true;
			}
            this.photoRatio--;
            // photoRatio is unsigned, so this test means equal to 0; disabling button3 keeps the
            // decrement from wrapping around.
            if (this.photoRatio <= 0u)
			{
                this.button3.Enabled = false;
			}
            this.textBox3.Text = ((int)this.photoRatio - 2).ToString();
            this.m_CurPicCNum = Convert.ToInt32(webBrowser1.Document.InvokeScript("myGetPicNum").ToString());
			this.CreateGoogleMapFileFromList(this.m_strGoogleMapFileUrl);
			System.Uri uri = new System.Uri(this.m_strGoogleMapFileUrl);
            this.webBrowser1.Navigate(uri);
        }

		private void DisposeComponents()
		{
			if (this.components != null)
			{
				this.components.Dispose();
			}
		}

		public MapBrowser()   // Constructor function
		{
            this.InitializeComponent();
			// Same 41 and 40 pixel offsets as MapBrowser_Resize and the screenshot rectangle.
			this.webBrowserWidth = (uint)(this.webBrowser1.Width - 41);
			this.webBrowserHeight = (uint)(this.webBrowser1.Height - 40);
            this.photoRatio = 2u;
			this.photoWidth = 400u;
			this.photoHeight = 300u;
            this.m_nResizeCount = 0u;
            this.m_nPrevResizeCount = 0u;
			this.m_nTimerOfCheckResize = 0u;
			// -1 matches no marker index, so the first page opens no popup.
			this.m_CurPicCNum = -1;   // for Javascript
		}
	}
}
