/*
 * Dialog that computes an emitter coefficient from a chosen nozzle diameter and an orifice flow
 * coefficient. Init stores the flow unit and options object, then fills the orifice box and checks
 * the 2.5 in button. The TextChanged and CheckedChanged events this raises recompute the
 * coefficient into the second text box. OK writes the orifice value back to the options object and
 * the coefficient to m_rEmitterCoeff, sets m_bOK and closes. Callers read m_bOK and
 * m_rEmitterCoeff after the dialog closes.
 */
using CyneTra.Core.Utl;
using CyneTra.Core.UDF;
using CyneTra.Core.Water;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
	internal class frmEmitterCalculator : System.Windows.Forms.Form
	{
		#region class members

		// Options object to transfer data to and from dialog
		private UDFOptions m_pUDFOptions;

		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton optType8;
		private System.Windows.Forms.RadioButton optType7;
		private System.Windows.Forms.RadioButton optType6;
		private System.Windows.Forms.RadioButton optType5;
		private System.Windows.Forms.RadioButton optType4;
		private System.Windows.Forms.RadioButton optType3;
		private System.Windows.Forms.RadioButton optType2;
		private System.Windows.Forms.RadioButton optType1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtOrifice;
		private System.Windows.Forms.TextBox txtEmitterCoeff;
		private System.Windows.Forms.Label label2;
		private	bool		m_bInit = false;
		private FlowUnit m_nFlowUnit = FlowUnit.GPM;
        /// <summary>
        /// Set true only by okButton_Click, so Cancel leaves it false.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// Keeps 160 unless OK is pressed, when it takes the parsed text of txtEmitterCoeff.
        /// </summary>
        public double m_rEmitterCoeff = 160;
        private System.ComponentModel.IContainer components = null;

		#endregion



		public frmEmitterCalculator()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}


		#region public method

		/// <summary>
		/// Must run before the dialog is shown, because ReadData and the calculation dereference
		/// m_pUDFOptions.
		/// </summary>
		public bool Init(FlowUnit nFlowUnit, UDFOptions pUDFOptions)
		{

            // Assigned before ReadData, since setting the text boxes there already triggers a
            // calculation that reads this unit.
            m_nFlowUnit = nFlowUnit;
			m_bInit = true;
			m_pUDFOptions = pUDFOptions;

			return ReadData();
		}

		#endregion

		#region private method

		// Helper function:  populate textboxes from options data store
		private bool ReadData()
		{

			// Reading page1
			txtOrifice.Text = m_pUDFOptions.OrificeFlowCoeff.ToString();

			// Checking this button raises CheckedChanged, so the coefficient is computed as soon
			// as the dialog is loaded.
			optType3.Checked = true;


			m_bInit = false;

			return true;
		}

		// Helper Function:  Put back user's selections into UDF options
		private bool SaveData()
		{
			// page1 Data
            m_pUDFOptions.OrificeFlowCoeff = StringHandling.Str2Dbl(txtOrifice.Text, 0);
            // Parses whatever the user left in the box, including a hand-edited value, with 0
            // passed as the fallback.
            m_rEmitterCoeff = StringHandling.Str2Dbl(txtEmitterCoeff.Text, 0);
			return true;
		}

		// Helper Function: Caculate Emitter Coefficient
		private void CaculateEmitterCoeff()
		{
			double tmpDouble;
			double tmpDouble2;

			// Caculate Emitter Coefficient
            double dNozzleSize = 2.5;
			// 2.5 stays the diameter if no button is checked. Switching buttons fires
			// CheckedChanged on both, so this runs twice with the same result.
			if (optType1.Checked)
			{
				dNozzleSize = 1.5;
			}
			else if (optType2.Checked)
			{
				dNozzleSize = 2.0;
			}
			else if (optType3.Checked)
			{
				dNozzleSize = 2.5;
			}
			else if (optType4.Checked)
			{
				dNozzleSize = 3.0;
			}
			else if (optType5.Checked)
			{
				dNozzleSize = 4.0;
			}
			else if (optType6.Checked)
			{
				dNozzleSize = 4.5;
			}
			else if (optType7.Checked)
			{
				dNozzleSize = 5.0;
			}
			else if (optType8.Checked)
			{
				dNozzleSize = 6.25;
			}

			// Factor that turns 1 cfs into the current flow unit.
			tmpDouble = ModelUtl.FlowUnitConversion(1, FlowUnit.CFS, m_nFlowUnit);

			tmpDouble2 = StringHandling.Str2Dbl(txtOrifice.Text, 0);
			// Example in CFS with orifice 0.9 and the 2.5 in nozzle: 0.06649 × 1 × 0.9 × 6.25 ≈
			// 0.374.
			tmpDouble = 0.06649 * tmpDouble * tmpDouble2 * dNozzleSize * dNozzleSize;
			// Flow units whose enum value is 5 or more are scaled by a further factor of about
			// 1.19.
			if ((int)m_nFlowUnit >= 5)
			{
				tmpDouble = Math.Sqrt(1.4202770562770561) * tmpDouble;
			}

			// SaveData parses the displayed text, so the stored coefficient keeps this two-decimal
			// rounding; 0.374 becomes 0.37.
			tmpDouble = Math.Round(tmpDouble, 2);
            txtEmitterCoeff.Text = tmpDouble.ToString();

		}
		#endregion

		#region event handler

		private void okButton_Click(object sender, System.EventArgs e)
		{
			// SaveData currently always returns true, so this guard only matters if SaveData is
			// changed to fail.
			if (!SaveData())
				return;

			m_bOK = true;
			this.Close();
		}

		private void optType1_CheckedChanged(object sender, System.EventArgs e)
		{
			CaculateEmitterCoeff();
		}

		private void optType2_CheckedChanged(object sender, System.EventArgs e)
		{
			CaculateEmitterCoeff();
		}

		private void optType3_CheckedChanged(object sender, System.EventArgs e)
		{
			CaculateEmitterCoeff();
		}

		private void optType4_CheckedChanged(object sender, System.EventArgs e)
		{
			CaculateEmitterCoeff();
		}

		private void optType5_CheckedChanged(object sender, System.EventArgs e)
		{
			CaculateEmitterCoeff();
		}

		private void optType6_CheckedChanged(object sender, System.EventArgs e)
		{
			CaculateEmitterCoeff();
		}

		private void optType7_CheckedChanged(object sender, System.EventArgs e)
		{
			CaculateEmitterCoeff();
		}

		private void optType8_CheckedChanged(object sender, System.EventArgs e)
		{
			CaculateEmitterCoeff();
		}

		private void txtOrifice_TextChanged(object sender, System.EventArgs e)
		{
			CaculateEmitterCoeff();
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.optType8 = new System.Windows.Forms.RadioButton();
			this.optType7 = new System.Windows.Forms.RadioButton();
			this.optType6 = new System.Windows.Forms.RadioButton();
			this.optType5 = new System.Windows.Forms.RadioButton();
			this.optType4 = new System.Windows.Forms.RadioButton();
			this.optType3 = new System.Windows.Forms.RadioButton();
			this.optType2 = new System.Windows.Forms.RadioButton();
			this.optType1 = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.txtOrifice = new System.Windows.Forms.TextBox();
			this.txtEmitterCoeff = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(15, 175);
			this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(100, 34);
			this.button1.TabIndex = 33;
			this.button1.Text = "&Cancel";
			// 
			// okButton
			// 
			this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.okButton.Location = new System.Drawing.Point(427, 175);
			this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(100, 34);
			this.okButton.TabIndex = 32;
			this.okButton.Text = "&OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.optType8);
			this.groupBox1.Controls.Add(this.optType7);
			this.groupBox1.Controls.Add(this.optType6);
			this.groupBox1.Controls.Add(this.optType5);
			this.groupBox1.Controls.Add(this.optType4);
			this.groupBox1.Controls.Add(this.optType3);
			this.groupBox1.Controls.Add(this.optType2);
			this.groupBox1.Controls.Add(this.optType1);
			this.groupBox1.Location = new System.Drawing.Point(15, 6);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(512, 112);
			this.groupBox1.TabIndex = 34;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Nozzle to Open";
			// 
			// optType8
			// 
			this.optType8.AutoSize = true;
			this.optType8.Location = new System.Drawing.Point(177, 69);
			this.optType8.Name = "optType8";
			this.optType8.Size = new System.Drawing.Size(73, 24);
			this.optType8.TabIndex = 7;
			this.optType8.TabStop = true;
			this.optType8.Text = "6.25 in";
			this.optType8.UseVisualStyleBackColor = true;
			this.optType8.CheckedChanged += new System.EventHandler(this.optType8_CheckedChanged);
			// 
			// optType7
			// 
			this.optType7.AutoSize = true;
			this.optType7.Location = new System.Drawing.Point(102, 69);
			this.optType7.Name = "optType7";
			this.optType7.Size = new System.Drawing.Size(54, 24);
			this.optType7.TabIndex = 6;
			this.optType7.TabStop = true;
			this.optType7.Text = "5 in";
			this.optType7.UseVisualStyleBackColor = true;
			this.optType7.CheckedChanged += new System.EventHandler(this.optType7_CheckedChanged);
			// 
			// optType6
			// 
			this.optType6.AutoSize = true;
			this.optType6.Location = new System.Drawing.Point(17, 69);
			this.optType6.Name = "optType6";
			this.optType6.Size = new System.Drawing.Size(65, 24);
			this.optType6.TabIndex = 5;
			this.optType6.TabStop = true;
			this.optType6.Text = "4.5 in";
			this.optType6.UseVisualStyleBackColor = true;
			this.optType6.CheckedChanged += new System.EventHandler(this.optType6_CheckedChanged);
			// 
			// optType5
			// 
			this.optType5.AutoSize = true;
			this.optType5.Location = new System.Drawing.Point(376, 26);
			this.optType5.Name = "optType5";
			this.optType5.Size = new System.Drawing.Size(54, 24);
			this.optType5.TabIndex = 4;
			this.optType5.TabStop = true;
			this.optType5.Text = "4 in";
			this.optType5.UseVisualStyleBackColor = true;
			this.optType5.CheckedChanged += new System.EventHandler(this.optType5_CheckedChanged);
			// 
			// optType4
			// 
			this.optType4.AutoSize = true;
			this.optType4.Location = new System.Drawing.Point(283, 26);
			this.optType4.Name = "optType4";
			this.optType4.Size = new System.Drawing.Size(54, 24);
			this.optType4.TabIndex = 3;
			this.optType4.TabStop = true;
			this.optType4.Text = "3 in";
			this.optType4.UseVisualStyleBackColor = true;
			this.optType4.CheckedChanged += new System.EventHandler(this.optType4_CheckedChanged);
			// 
			// optType3
			// 
			this.optType3.AutoSize = true;
			this.optType3.Location = new System.Drawing.Point(177, 26);
			this.optType3.Name = "optType3";
			this.optType3.Size = new System.Drawing.Size(65, 24);
			this.optType3.TabIndex = 2;
			this.optType3.TabStop = true;
			this.optType3.Text = "2.5 in";
			this.optType3.UseVisualStyleBackColor = true;
			this.optType3.CheckedChanged += new System.EventHandler(this.optType3_CheckedChanged);
			// 
			// optType2
			// 
			this.optType2.AutoSize = true;
			this.optType2.Location = new System.Drawing.Point(102, 26);
			this.optType2.Name = "optType2";
			this.optType2.Size = new System.Drawing.Size(54, 24);
			this.optType2.TabIndex = 1;
			this.optType2.TabStop = true;
			this.optType2.Text = "2 in";
			this.optType2.UseVisualStyleBackColor = true;
			this.optType2.CheckedChanged += new System.EventHandler(this.optType2_CheckedChanged);
			// 
			// optType1
			// 
			this.optType1.AutoSize = true;
			this.optType1.Location = new System.Drawing.Point(17, 26);
			this.optType1.Name = "optType1";
			this.optType1.Size = new System.Drawing.Size(65, 24);
			this.optType1.TabIndex = 0;
			this.optType1.TabStop = true;
			this.optType1.Text = "1.5 in";
			this.optType1.UseVisualStyleBackColor = true;
			this.optType1.CheckedChanged += new System.EventHandler(this.optType1_CheckedChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(16, 132);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(163, 20);
			this.label1.TabIndex = 35;
			this.label1.Text = "Orifice flow coefficient:";
			// 
			// txtOrifice
			// 
			this.txtOrifice.Location = new System.Drawing.Point(185, 128);
			this.txtOrifice.Name = "txtOrifice";
			this.txtOrifice.Size = new System.Drawing.Size(65, 27);
			this.txtOrifice.TabIndex = 36;
			this.txtOrifice.TextChanged += new System.EventHandler(this.txtOrifice_TextChanged);
			// 
			// txtEmitterCoeff
			// 
			this.txtEmitterCoeff.Location = new System.Drawing.Point(417, 129);
			this.txtEmitterCoeff.Name = "txtEmitterCoeff";
			this.txtEmitterCoeff.Size = new System.Drawing.Size(110, 27);
			this.txtEmitterCoeff.TabIndex = 38;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(277, 131);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(134, 20);
			this.label2.TabIndex = 37;
			this.label2.Text = "Emitter coefficient:";
			// 
			// frmEmitterCalculator
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(550, 228);
			this.Controls.Add(this.txtEmitterCoeff);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtOrifice);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmEmitterCalculator";
			this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Caculate Hydrant Emitter Coefficient";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
