  /*
   * Stores application-wide settings in one mutable object: application and product identity,
   * connection strings, branch, stock, POS and operator codes, display formats, data-grant
   * switches and references to two database helpers. ServerConnStr, BranchNo, StockNo, PosId,
   * OperId and AppDir normalize what they are given. Their backing fields start as an empty
   * string, and their setters turn null into empty and trim any other value, so their getters
   * never return null or surrounding whitespace. The remaining members store values exactly as
   * assigned, and nothing in the class reads or checks them.
   */
  using System;
  using System.Windows.Forms;
  using System.Security.Cryptography;
  using System.Data.SQLite;




  namespace PubConsole.Reco
  {

      /// <summary>
      /// The class has no constructor, so every member not given an initializer here starts as
      /// null, zero or false until a caller assigns it.
      /// </summary>
      class GRecoParm
      {
          #region 公共变量
          /// <summary>
          /// AppId, ProductId and ProductName have no normalization, so they can hold null or
          /// untrimmed text, unlike the properties that follow them.
          /// </summary>
          private string _appId;
          internal string AppId
          {
              get { return _appId; }
              set { _appId = value; }
          }

          private string _productId;
          internal string ProductId
          {
              get { return _productId; }
              set { _productId = value; }
          }

          private string _productName;
          internal string ProductName
          {
              get { return _productName; }
              set { _productName = value; }
          }
          private string _serverConnStr = string.Empty;
          internal string ServerConnStr
          {
              get { return _serverConnStr; }
              // For example, "  Data Source=x  " is stored as "Data Source=x", and null is stored
              // as "". Because the field also starts as "", this getter never yields null.
              set { _serverConnStr = ((value == null)) ? string.Empty : value.Trim(); }
          }

          private string _branchNo = string.Empty;
          internal string BranchNo
          {
              get { return _branchNo; }
              set { _branchNo = ((value == null)) ? string.Empty : value.Trim(); }
          }

          private string _stockNo = string.Empty;
          internal string StockNo
          {
              get { return _stockNo; }
              set { _stockNo = ((value == null)) ? string.Empty : value.Trim(); }
          }


          private string _posId = string.Empty;
          internal string PosId
          {
              get { return _posId; }
              set { _posId = ((value == null)) ? string.Empty : value.Trim(); }
          }

          private string _operId = string.Empty;
          internal string OperId
          {
              get { return _operId; }
              set { _operId = ((value == null)) ? string.Empty : value.Trim(); }
          }

          private string _appDir = string.Empty;
          internal string AppDir
          {
              get { return _appDir; }
              set { _appDir = ((value == null)) ? string.Empty : value.Trim(); }
          }


          /// <summary>
          /// This is false until set.
          /// </summary>
          internal bool EnterToNextCell { get; set; }

          /// <summary> 总部所属机构编码
          internal string zbBranchNo { get; set; }
          /// <summary> 全局数据权限控制方式：1-经销商机构及以上权限(默认)，2-门店(柜组)权限
          internal string DataGrantType { get; set; }
          /// <summary> 品牌数据权限控制：1-全局控制，2-品牌控制
          internal string ItemBrandDataGrant { get; set; }
          /// <summary> 品类数据权限控制：1-全局控制，2-品类控制
          internal string ItemClsDataGrant { get; set; }
          /// <summary>日期显示格式</summary>
          internal string DateFormat { get; set; }
          /// <summary>日期时间显示格式</summary>
          internal string DateTimeFormat { get; set; }
          /// <summary>数量显示格式</summary>
          internal string NumberFormat { get; set; }
          /// <summary>单价显示格式</summary>
          internal string PriceFormat { get; set; }
          /// <summary>金额显示格式</summary>
          internal string AmountFormat { get; set; }
          /// <summary>比率(折扣)显示格式</summary>
          internal string RateFormat { get; set; }

          /// <summary>进销存单据单价中心配置项</summary>
          internal string PriceRight { get; set; }
          /// <summary>控制商品查询或其他数据查询状态（如：'1','2')</summary>
          internal string ItemStatusSQL { get; set; }

          /// <summary>进销存单据明细输入提示框位置</summary>
          internal int yPos { get; set; }
          /// <summary>服务程序配置连接方式</summary>
          internal string enabled_wcf { get; set; }
          /// <summary>是否跨机构操作数据</summary>
          internal string Oper_GrantBranch { get; set; }
          #endregion

          #region new增加
          /// <summary> 应用数据库连接字符串
          internal string AppDbConnectionString { get; set; }
          /// <summary> 所属数据库服务器
          public string DataBase { get; set; }
          /// <summary>
          /// SGConn is a plain pass-through to this field, which stays null until a caller assigns
          /// it.
          /// </summary>
          private GConn _sGConn;
          internal GConn SGConn
          {
              get { return _sGConn; }
              set { _sGConn = value; }
          }

          /// <summary>
          /// dbHelper and hqDbHelper are public fields rather than properties, and they stay null
          /// until a caller assigns them.
          /// </summary>
          public DBHelper dbHelper;
          public DBHelper hqDbHelper;

          #endregion
      }


  }
