namespace GARREVEX
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// A skinned button with a borderless edit box over its cut-out. As a file name it refuses the
    /// characters Windows does not allow in names; as a number it keeps only digits within a range.
    /// </summary>
    public class BitmapEdit : BitmapBtn
    {
        public TextBox txtEdit = new TextBox();
        private bool isFileName;
        private bool isNumber;
        private int minNumber;
        private int maxNumber;

        public BitmapEdit()
        {
            this.txtEdit.BorderStyle = BorderStyle.None;
            this.txtEdit.Dock = DockStyle.Fill;
            this.Padding = new Padding(2);
            this.txtEdit.KeyPress += new KeyPressEventHandler(this.OnEditKeyPress);
            this.txtEdit.TextChanged += new EventHandler(this.OnEditTextChanged);
        }

        public bool IsFileName
        {
            set
            {
                this.isFileName = value;
            }
        }

        public void SetMinToMaxNumber(int min, int max)
        {
            this.isNumber = true;
            this.minNumber = min;
            this.maxNumber = max;
            this.txtEdit.MaxLength = max.ToString().Length;
        }

        public override void InitBtn(ButtonInfo btnInfo, Control parent)
        {
            base.InitBtn(btnInfo, parent);
            this.txtEdit.Font = this.Font;
            if (this.txtEdit.Parent == null)
            {
                this.Controls.Add(this.txtEdit);
            }
        }

        public override bool IsDisabled
        {
            get
            {
                return base.IsDisabled;
            }
            set
            {
                base.IsDisabled = value;
                this.txtEdit.Enabled = !value;
            }
        }

        private void OnEditKeyPress(object sender, KeyPressEventArgs e)
        {
            if (this.isNumber)
            {
                EditRestrict.NumberKeyPress(sender, e);
            }
            else if (this.isFileName && "\\/:*?\"<>|".IndexOf(e.KeyChar) >= 0)
            {
                e.Handled = true;
            }
        }

        // Pasted text passes no key filter, so the range is enforced on the text itself.
        private void OnEditTextChanged(object sender, EventArgs e)
        {
            if (!this.isNumber || this.txtEdit.Text == string.Empty)
            {
                return;
            }
            long value;
            string digits = string.Concat(Array.FindAll(this.txtEdit.Text.ToCharArray(), char.IsDigit));
            long.TryParse(digits == string.Empty ? "0" : digits, out value);
            value = Math.Min(Math.Max(value, this.minNumber), this.maxNumber);
            if (this.txtEdit.Text != value.ToString())
            {
                this.txtEdit.Text = value.ToString();
                this.txtEdit.SelectionStart = this.txtEdit.Text.Length;
            }
        }
    }

    /// <summary>Key filters for edit boxes: control characters always pass.</summary>
    public static class EditRestrict
    {
        public static void NumberKeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar);
        }

        public static void NumberHexKeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !char.IsControl(e.KeyChar) && !Uri.IsHexDigit(e.KeyChar);
        }
    }
}
