/*
 * Holds one gift line for a plan as a plain record of item identity, price and quantities. Every
 * string starts empty and every number at zero, so a new gift never returns null text. There is no
 * logic: the class keeps whatever values a caller assigns.
 */
using System;

namespace PubConsole
{
    /// <summary>
    /// Serializable, and every field is a string, decimal or int, so it holds no reference to other
    /// model types.
    /// </summary>
    [Serializable]
    public class PromoteGift
    {
        private string _plan_no = string.Empty;
        private string _item_no = string.Empty;
        private string _item_name = string.Empty;
        private string _item_rem = string.Empty;
        private string _item_Subno = string.Empty;
        private string _unit_no = string.Empty;

        private string _item_barcode = string.Empty;
        private string _color_code = string.Empty;
        private string _size_code = string.Empty;
        /// <summary>
        /// tmpFlag starts empty and has no meaning within this class.
        /// </summary>
        private string _tmpFlag = string.Empty;
        private decimal _sale_price = 0.00m;
        private decimal _gift_qty = 0.00m;
        /// <summary>
        /// Base_Gift_Qty is a separate field from Gift_Qty. Changing one leaves the other as it
        /// was.
        /// </summary>
        private decimal _base_gift_qty = decimal.Zero;
        /// <summary>
        /// Row_Id starts at 0, unlike the plan master's row id, which starts at -1.
        /// </summary>
        private int _row_id = 0;

        public string Plan_No
        {
            get { return _plan_no; }
            set { _plan_no = value; }
        }

        public string Item_No
        {
            get { return _item_no; }
            set { _item_no = value; }
        }
        public string Item_Name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }
        public string Item_Rem
        {
            get { return _item_rem; }
            set { _item_rem = value; }
        }
        public string Item_Subno
        {
            get { return _item_Subno; }
            set { _item_Subno = value; }
        }
        public string Unit_No
        {
            get { return _unit_no; }
            set { _unit_no = value; }
        }
        public decimal Sale_Price
        {
            get { return _sale_price; }
            set { _sale_price = value; }
        }
        public decimal Gift_Qty
        {
            get { return _gift_qty; }
            set { _gift_qty = value; }
        }
        public decimal Base_Gift_Qty
        {
            get { return _base_gift_qty; }
            set { _base_gift_qty = value; }
        }
        public int Row_Id
        {
            get { return _row_id; }
            set { _row_id = value; }
        }
        public string Item_barcode
        {
            get { return _item_barcode; }
            set { _item_barcode = value; }
        }
        public string Color_code
        {
            get { return _color_code; }
            set { _color_code = value; }
        }
        public string Size_code
        {
            get { return _size_code; }
            set { _size_code = value; }
        }
        public string tmpFlag
        {
            get { return _tmpFlag; }
            set { _tmpFlag = value; }
        }
    }
}
