using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using GARREVEX;
using Xunit;

namespace App.Tests
{
    public class ControlTests
    {
        private static XmlNode Section(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<root><SEC>" + xml + "</SEC></root>");
            return doc.SelectSingleNode("root/SEC");
        }

        private static bool Refused(BitmapEdit edit, char c)
        {
            KeyPressEventArgs e = new KeyPressEventArgs(c);
            typeof(TextBox).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(edit.txtEdit, new object[] { e });
            return e.Handled;
        }

        [Fact]
        public void InitBtnPlacesAndCutsTheButtonFromItsLayoutNode()
        {
            Panel parent = new Panel();
            ButtonInfo info = new ButtonInfo(new Bitmap(60, 40), new Bitmap(60, 40), null, null, null, null);
            info.xmlNode = Section("<BTN_OK>ok,12,7,30,16</BTN_OK>");
            BitmapBtn btn = new BitmapBtn();
            btn.InitBtn(info, parent, "BTN_OK");

            Assert.Equal(new Rectangle(12, 7, 30, 16), btn.Bounds);
            Assert.Equal(new Size(30, 16), btn.BackgroundImage.Size);
            Assert.Same(parent, btn.Parent);
        }

        [Fact]
        public void BitmapEditKeepsNumbersInRangeAndFileNamesValid()
        {
            ButtonInfo info = new ButtonInfo(new Bitmap(60, 40), null, null, null, null, null);
            info.xmlNode = Section("<EDIT>e,0,0,50,20</EDIT>");
            BitmapEdit number = new BitmapEdit();
            number.InitBtn(info, new Panel(), "EDIT");
            number.SetMinToMaxNumber(1, 255);
            Assert.True(Refused(number, 'a'));
            Assert.False(Refused(number, '7'));
            number.txtEdit.Text = "300";
            Assert.Equal("255", number.txtEdit.Text);
            number.txtEdit.Text = "0";
            Assert.Equal("1", number.txtEdit.Text);

            BitmapEdit name = new BitmapEdit();
            name.IsFileName = true;
            Assert.True(Refused(name, '?'));
            Assert.True(Refused(name, '\\'));
            Assert.False(Refused(name, 'a'));
            Assert.False(Refused(name, '\r'));
        }

        [Fact]
        public void XmlChildReadersParseTextAndFallBackWhenMissing()
        {
            XmlNode node = Section("<On>True</On><Count>42</Count><Name>Profile1</Name>");
            Assert.True(node.GetXmlChildNodeValueBool("On"));
            Assert.Equal(42, node.GetXmlChildNodeValueInt("Count"));
            Assert.Equal("Profile1", node.GetXmlChildNodeValueStr("Name"));
            Assert.Equal("", node.GetXmlChildNodeValueStr("Missing"));
            Assert.Equal(0, node.GetXmlChildNodeValueInt("Missing"));
        }

        [Fact]
        public void FloatAttributesKeepTheirWholeDigitsAndReadAPeriodUnderACommaCulture()
        {
            XmlElement xe = new XmlDocument().CreateElement("P");
            xe.SetAttribute("Big", "1234567");
            xe.SetAttribute("Exp", "1.5E+10");
            xe.SetAttribute("Dot", "1.5");
            Assert.Equal(1234567f, PublicObj.GetXmlChildNodeAttributeSingle(xe, "Big"));
            Assert.Equal(1.5e10f, PublicObj.GetXmlChildNodeAttributeSingle(xe, "Exp"));

            CultureInfo was = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5f, new Feline().GetXmlChildNodeAttributeSingle(xe, "Dot"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = was;
            }
        }

        [Fact]
        public void LabelNamingAMissingImageIsStillBuilt()
        {
            FelineLabel label = new FelineLabel(Section("<Text>a</Text><Font><Size>9</Size></Font>"
                + "<Picture><Normal><File>missing.png</File><Width>5</Width><Height>5</Height></Normal></Picture>"), new Feline());
            Assert.Null(label.Image);
        }

        [Fact]
        public void SliderWithoutAPressedImagePaints()
        {
            ButtonInfo info = new ButtonInfo(new Bitmap(200, 20), null, null, null, null, null);
            info.xmlNode = Section("<SLIDER>s,0,0,200,20</SLIDER>");
            info.btnStr = "SLIDER";
            info.parent = new Panel();
            PngHSliderBar slider = new PngHSliderBar();
            slider.init(info, true);
            slider.MaxSliderValue = 100;
            slider.Value = 50;
            using (Bitmap bmp = new Bitmap(200, 20))
            using (Graphics g = Graphics.FromImage(bmp))
                Drive.Raise(slider, "OnPaint", new PaintEventArgs(g, slider.ClientRectangle));
        }
    }
}
