namespace GARREVEX
{
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// The skin images, layout node and callback that BitmapBtn.InitBtn applies. One instance is
    /// filled once per skin section and reused for every button of that section.
    /// </summary>
    public class ButtonInfo
    {
        public Bitmap bmpNormal;
        public Bitmap bmpOver;
        public Bitmap bmpDown;
        public Bitmap bmpDisable;
        public Bitmap bmpSelected;
        public Bitmap bmpMask;
        public XmlNode xmlNode;
        public string btnStr;
        public Control parent;
        public MouseEventHandler clickCallback;
        public Point offsetPos;
        public Point offsetPicPos;
        public bool bTransparentBG;

        public ButtonInfo(Bitmap normal, Bitmap over, Bitmap down, Bitmap disable, Bitmap selected, Bitmap mask)
        {
            this.SetBmp(normal, over, down, disable, selected, mask);
        }

        public void SetBmp(Bitmap normal, Bitmap over, Bitmap down, Bitmap disable, Bitmap selected, Bitmap mask)
        {
            this.bmpNormal = normal;
            this.bmpOver = over;
            this.bmpDown = down;
            this.bmpDisable = disable;
            this.bmpSelected = selected;
            this.bmpMask = mask;
        }
    }
}
