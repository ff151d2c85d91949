namespace BizScaleLib.NORMELOR
{
    /// <summary>
    /// A field of the BLD label layout: field ID, content and font size.
    /// Fixed IDs in use: 21 unit price unit, 36 time, 73 article text; the 3 date fields follow from
    /// MIN_DATE_FILED_ID (33..35) and the 10 text fields from MIN_TEXT_FILED_ID (74..83).
    /// </summary>
    public class BLDField
    {
        public const int MIN_DATE_FILED_ID = 33;
        public const int MIN_TEXT_FILED_ID = 74;

        private int _id;
        private string _content = string.Empty;
        private int _fontSize;

        public int ID
        {
            set { _id = value; }
            get { return _id; }
        }

        public string Content
        {
            set { _content = value; }
            get { return _content; }
        }

        public int FontSize
        {
            set { _fontSize = value; }
            get { return _fontSize; }
        }

        public BLDField()
        {
        }

        public BLDField(string content)
        {
            _content = content;
        }

        public string ToPrintStr()
        {
            return _content;
        }
    }
}
