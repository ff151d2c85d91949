using System;

namespace BizScaleLib.NORMELOR
{
    /// <summary>
    /// Product with number, article text, barcodes, weight, price unit price, unit price unit, BLD text and date fields
    /// Please remind if the ArticleText, TxtFields or DateFields are null, there are no any additional information 
    /// will be sent to Type 6 printer.
    /// Here some description for some fields:
    /// Weighing result M(kg) N(Kg) T(kg) also G(kg) mainly come back from scale
    /// Unit price UP(RMB/Kg) 
    /// Unit UPU is a multiple of UP(RMB/Kg)
    /// Piece PCS
    /// Total price TP(RMB)
    /// </summary>
    public class Product
    {
        /// <summary>
        /// Product field. Product number, PLU.
        /// </summary>
        string _pluNum = string.Empty;
        
        /// <summary>
        /// Product article text.
        /// </summary>
        BLDField _articleText = new BLDField("");
        /// <summary>
        /// Barcode 1.
        /// </summary>
        string _barcode1 = string.Empty;
        /// <summary>
        /// Barcode 2.
        /// </summary>
        string _barcode2 = string.Empty;
        /// <summary>
        /// Mass from scale, in KG.
        /// </summary>
        double _mass = NO_SHOWN_VALUE;
        /// <summary>
        /// Net weight from scale. in KG.
        /// </summary>
        double _netWeight = NO_SHOWN_VALUE;
        /// <summary>
        /// Tare from scale.in KG.
        /// </summary>
        double _tare = NO_SHOWN_VALUE;
        /// <summary>
        /// Weight. For normal weighing this field equal to Net weight(_netWeight). In pieces weighing mode, this field equal to total weight(G).
        /// </summary>
        double _weight = NO_SHOWN_VALUE;
        /// <summary>
        /// Total price of this product.
        /// </summary>
        double _price = NO_SHOWN_VALUE;
        /// <summary>
        /// Unit price of product. This should equal to price divided by Mass or net weight.
        /// </summary>
        double _unitPrice = NO_SHOWN_VALUE;
        /// <summary>
        /// Units of unit price. For example if UPU = UP/1000 then price unit will show RMB/100g.
        /// </summary>
        UnitPriceUnit _unitPriceUnit = new UnitPriceUnit();
        /// <summary>
        /// In piece weighing mode, Piece will show on printed ticket if there are values greater than zero.
        /// </summary>
        int _piece = -10;

        BLDField[] _txtFields = new BLDField[10];
        BLDField[] _dateFields = new BLDField[3];
        BLDField _timeField = new BLDField();

        /// <summary>
        /// To create this product instance, some parameters are needed.
        /// All values are come from PC or measuring tools.
        /// </summary>
        /// <param name="pluNumber">Product number, PLU.</param>
        /// <param name="articleTxt">Product text. in Chinese.</param>
        /// <param name="barcode1">Barcode 1.</param>
        /// <param name="barcode2">Barcode 2.</param>
        /// <param name="mass">Mass of product. If the scale does not work or unusual situation the mass value will be equals to NO_SHOWN_VALUE.</param>
        /// <param name="netWeight">Net weight of product without baseline correction compare with Weight field.</param>
        /// <param name="tare">Tare weight of whole packaging of product.</param>
        /// <param name="weight">Weight value,it is normally netminus value of tare.</param>
        /// <param name="price">Total price, if it is not greater than zero the price is calculated from unit price.</param>
        /// <param name="unitPrice">Unit price.</param>
        /// <param name="unitPriceUnit">Unit price unit.</param>
        public Product(string pluNumber,string articleTxt, string barcode1, string barcode2, double mass, double netWeight, double tare, double weight,double price, double unitPrice, UnitPriceUnit unitPriceUnit)
        {
            _pluNum = pluNumber;
            _articleText = new BLDField(articleTxt);
            _barcode1 = barcode1;
            _barcode2 = barcode2;
            _mass = mass;
            _netWeight = netWeight;
            _tare = tare;
            _weight = weight;
            _price = price;
            _unitPrice = unitPrice;
            _unitPriceUnit = unitPriceUnit;
            InitBLDFields();
        }

        private void InitBLDFields()
        {
            _articleText.ID = 73;
            for (int i = 0; i < _txtFields.Length; i++)
            {
                _txtFields[i] = new BLDField();
                _txtFields[i].ID = BLDField.MIN_TEXT_FILED_ID + i;
            }
            for (int i = 0; i < _dateFields.Length; i++)
            {
                _dateFields[i] = new BLDField();
                _dateFields[i].ID = BLDField.MIN_DATE_FILED_ID + i;
                _dateFields[i].FontSize = 0;
            }
            _timeField.Content = string.Empty;
            _timeField.ID = 36;
        }
        /// <summary>
        /// specialized constructor.
        /// </summary>
        public Product()
        {           
            InitBLDFields();
        }

        /// <summary>
        /// Get or set 10 sizable text filed on BLD file.
        /// </summary>
        public BLDField[] TxtFields
        {
            set { _txtFields = value; }
            get { return _txtFields; }
        }
        /// <summary>
        /// Get or set article test string filed on BLD file. This is chinese words of product.
        /// </summary>
        public BLDField ArticleText
        {
            set
            {                
                _articleText.Content = value.Content;
                _articleText.FontSize = value.FontSize;
            }
            get { return _articleText; }
        }
        /// <summary>
        /// Get or set 3 sizable date fileds.
        /// </summary>
        public BLDField[] DateFields
        { 
            set { _dateFields = value; }
            get { return _dateFields;}
        }
        /// <summary>
        /// Get or set time filed.
        /// </summary>
        public BLDField TimeField
        {
            set 
            { 
                _timeField.Content = value.Content; _timeField.FontSize = value.FontSize;  
            }
            get { return _timeField; }
        }
        /// <summary>
        /// A unique number(string) for a product in system.
        /// </summary>
        public string PluNum
        {
            set { _pluNum = value; }
            get { return _pluNum; }
        }
        /// <summary>
        /// First barcode of product.
        /// </summary>
        public string Barcode1
        {
            set { _barcode1 = value; }
            get { return _barcode1; }
        }
        /// <summary>
        /// Scond barcode of product.
        /// </summary>
        public string Barcode2
        {
            set { _barcode2 = value; }
            get { return _barcode2; }
        }
        /// <summary>
        /// Mass of product, it is normally equal to net weight of product plus package tare. 
        /// </summary>
        public double Mass
        {
            set { _mass = value; }
            get { return _mass; }
        }
        /// <summary>
        /// Net weight of product.
        /// </summary>
        public double NetWeight
        {
            set { _netWeight = value; }
            get { return _netWeight; }
        }
        /// <summary>
        /// Package tare.
        /// </summary>
        public double Tare
        {
            set { _tare = value; }
            get { return _tare; }
        }

        /// <summary>
        /// Product weight, it is the result of machine weighing, often equals to net weight.
        /// </summary>
        public double Weight
        {
            set { _weight = value; }
            get { return _weight; }
        }
        /// <summary>
        /// Total price of product.
        /// </summary>
        public double Price
        {
            set { _price = value; }
            get
            {
                if (_price > 0)
                    return _price;
                else if (_unitPrice > 0 && _weight >= 0)
                    return Math.Round(_unitPrice * _weight, 2);
                else if(_unitPriceUnit.UnitPrice > 0 && _weight >= 0)
                    return Math.Round(_unitPriceUnit.UnitPrice / _unitPriceUnit.Unit * 1000 * _weight, 2);
                else
                    return 0.0;
            
            }
        }
        /// <summary>
        /// Unit price.
        /// </summary>
        public double UnitPrice
        {
            set { _unitPrice = value; }
            get { return _unitPrice; }
        }
        ///<summary>
        /// Unit price unit.
        ///</summary>
        public UnitPriceUnit UnitPriceUnit
        {
            set { _unitPriceUnit = value; }
            get { return _unitPriceUnit; }
        }
        /// <summary>
        /// Pieces of product.
        /// </summary>
        public int Piece
        {
            set { _piece = value; }
            get { return _piece; }
        }
        /// <summary>
        /// Value of a field which means do not show.
        /// </summary>
        public const double NO_SHOWN_VALUE = -10d;
    }
}
