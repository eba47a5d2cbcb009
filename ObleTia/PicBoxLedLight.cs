/*
 * Draws a round LED lamp on a PictureBox and lets callers switch its colour or make it blink.
 * SetColour paints the circle at once and records whether a lit colour or dark grey is showing.
 * OnPaint redraws from that record. The timer flips between the last lit colour and dark grey
 * every 250 ms while Active is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObleTia
{
    public class PicBoxLedLight : PictureBox
    {
        /// <summary>
        /// Last colour other than DarkGray passed to SetColour; blinking and StopBlink return to
        /// it.
        /// </summary>
        public Color defaultColor { get; private set; }

        private int diameter = 18;
        private System.Windows.Forms.Timer tmrBlink;
        /// <summary>
        /// Starts false, so the lamp first paints dark grey.
        /// </summary>
        private bool defaultColorActive;
        private int locOffset;

        /// <summary>
        /// Set true by the red, green and blue setters; StartBlink does nothing while it is false.
        /// </summary>
        public bool Active { get; set; }

        #region Constructors
        public PicBoxLedLight()
        {
            InitializeComponent();
            // InitializeComponent sets the width to 20, so 20 - 2 = 18 equals diameter and
            // locOffset stays 0; a 30 px width would give (30 - 18) / 2 = 6.
            if (Width - 2 != diameter)
            {
                locOffset = (Width - diameter) / 2;
            }
            tmrBlink = new System.Windows.Forms.Timer();
            tmrBlink.Interval = 250;
            tmrBlink.Tick += new EventHandler(TmrBlink_Tick);
        }
        #endregion Constructors

        #region Public methods
        public void StartBlink()
        {
            if (Active)
            {
                tmrBlink.Start();
            }
        }

        /// <summary>
        /// Stops on dark grey while keeping Active, then relights the last colour only if the lamp
        /// was active.
        /// </summary>
        public void StopBlink()
        {
            tmrBlink.Stop();
            SetColourDarkGrey(true);
            if (Active)
            {
                SetColour(defaultColor);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Each tick shows the state opposite to the current one, so a full on-off cycle takes two
        /// ticks, or 500 ms.
        /// </summary>
        private void TmrBlink_Tick(object sender, EventArgs e)
        {
            if (defaultColorActive)
            {
                SetColourDarkGrey(true);
            } else
            {
                SetColour(defaultColor);
            }
        }
        #endregion

        #region Protected methods
        protected override void OnPaint(PaintEventArgs pe)
        {
            // Every repaint draws the circle in the colour last set, so the lamp keeps its state.
            BackColor = Color.FromArgb(3, 125, 180);
            BorderStyle = BorderStyle.None;
            base.OnPaint(pe);
            // We now draw an ellipse (circle) to mimic a LED
            using (SolidBrush brush = new SolidBrush(defaultColorActive ? defaultColor : Color.DarkGray))
            {
                pe.Graphics.FillEllipse(brush, locOffset, locOffset, diameter, diameter);
            }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// The timer is disposed along with the designer components so its Tick no longer reaches a
        /// disposed control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                tmrBlink.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Both OnPaint and the blink timer work from the state recorded here.
        /// </summary>
        private void SetColour(Color c)
        {
            // Refresh first repaints the circle. The colour is then drawn over it through
            // CreateGraphics.
            Refresh();
            using (Graphics g = CreateGraphics())
            using (SolidBrush myBrush = new SolidBrush(c))
            {
                g.FillEllipse(myBrush, locOffset, locOffset, diameter, diameter);
            }
            // DarkGray never replaces defaultColor, so the next tick or StopBlink can bring back
            // the earlier lit colour.
            if (!c.Equals(Color.DarkGray))
            {
                defaultColor = c;
                defaultColorActive = true;
            } else
            {
                defaultColorActive = false;
            }
        }
        #endregion

        #region Public methods

        public enum BackColour
        {
            DarkGrey = 0,
            Red = 1,
            Green = 2
        }

        /// <summary>
        /// Blue has no enum value, and any value outside the three cases leaves the lamp unchanged.
        /// </summary>
        private void SetColour(BackColour backColour)
        {
            switch (backColour)
            {
                case BackColour.Red:
                    {
                        SetColourRed();
                        break;
                    }
                case BackColour.Green:
                    {
                        SetColourGreen();
                        break;
                    }
                case BackColour.DarkGrey:
                    {
                        SetColourDarkGrey();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        public void SetColourRed()
        {
            SetColour(Color.Red);
            Active = true;
        }

        public void SetColourGreen()
        {
            SetColour(Color.LightGreen);
            Active = true;
        }

        public void SetColourBlue()
        {
            SetColour(Color.Blue);
            Active = true;
        }

        /// <summary>
        /// Passing true keeps Active, which is how blinking and StopBlink turn the lamp grey
        /// without marking it switched off.
        /// </summary>
        public void SetColourDarkGrey(bool IgnoreStateChange = false)
        {
            SetColour(Color.DarkGray);
            Active = IgnoreStateChange ? Active : false;
        }
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            SuspendLayout();
            Size = new Size(20, 20);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
