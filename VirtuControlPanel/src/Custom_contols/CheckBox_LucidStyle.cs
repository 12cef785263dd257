/*
 * A WinForms check box drawn as a flat, borderless button whose image switches between two
 * resource pictures as its checked state changes. The constructor sets this appearance and shows
 * the starting image. Each later checked change runs the same image update again.
 */
using System;
using System.Windows.Forms;

namespace VirtuControlPanel.Custom_contols
{
    public class CheckBox_LucidStyle : CheckBox
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // The two images are disposed only when disposing is true, after the base control has
            // been disposed.
            if (disposing)
            {
                checkedImage.Dispose();
                uncheckedImage.Dispose();
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        /// <summary>
        /// Field initializers run before the constructor body, so both images already exist when
        /// the constructor first calls updateImage.
        /// </summary>
        System.Drawing.Image checkedImage = VirtuControlPanel.Properties.Resources.checkBox_checked;
        System.Drawing.Image uncheckedImage = VirtuControlPanel.Properties.Resources.checkBox_unchecked;

        public CheckBox_LucidStyle()
        {
            InitializeComponent();
            this.Appearance = System.Windows.Forms.Appearance.Button;
            this.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.FlatAppearance.BorderSize = 0;
            this.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.updateImage();
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            // The base call comes first, so CheckedChanged handlers run before the image is
            // swapped.
            base.OnCheckedChanged(e);
            updateImage();
        }

        protected void onMouseDown(object sender, MouseEventArgs e)
        {
            // Turns the text white, and onMouseUp sets it back to black.
            this.ForeColor = System.Drawing.Color.White;
        }

        protected void onMouseUp(object sender, MouseEventArgs e)
        {
            this.ForeColor = System.Drawing.Color.Black;
        }

        /// <summary>
        /// Reuses the two image fields, so toggling never creates a new image.
        /// </summary>
        private void updateImage()
        {
            if (this.Checked)
                this.Image = checkedImage;
            else
                this.Image = uncheckedImage;
        }
    }
}
