/*
 * Drives one scale through the native ScalesSDK functions declared below, opened on the fixed port
 * com1. Every instance method maps the native result so that 1 becomes 0 and any other value
 * becomes 1, and stores that in the inherited _resultCode. Readings come from OPO_GetResult as
 * comma-separated text, which ParseWeightInfo and GetTare split by position into state, net weight
 * and tare. GetScale hands out one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace BizScaleLib.Scales
{
    internal class OnePlus1Scale : Scale
    {
        /// <summary>
        /// 打开串口，打开成功返回1，打开失败返回0
        /// </summary>
        /// <param name="port">串口号:"com1" . . . "com32"</param>
        /// <returns></returns>
        [DllImport("ScalesSDK.dll")]
        public static extern int OPO_Open(string port);

        /// <summary>
        /// 关闭串口，关闭成功返回1，关闭失败返回0  
        /// </summary>
        /// <returns></returns>
        [DllImport("ScalesSDK.dll")]
        public static extern int OPO_Close();

        /// <summary>
        /// 取得称重、皮重等信息
        /// </summary>
        /// <param name="weightInfo">字符串，字段之间以","分开，字段的内容依次为：
        /// 设备信息(用1个字符表示)：S表示允许称重状态;F表示过量程状态;U表示欠量程;T表示校秤状态;O表示超时状态;I表示过热状态;D表示下血故障;E表示电池电量不足;N表示没有连接电子秤. 
        /// 稳定信息(用1个字母表示)：S表示稳定状态, U表示动态状态.
        /// 零点信息(2个字符表示)：->  表示当前为零点；如果为空格则表示为非零点.
        /// 方向信息(1个字符表示)：-有负号表示后方没有电子秤； 空格无负号则表示前方有电子秤.
        /// 净重信息(份量+单位): 净量值加上称重单位，比如"003.315 kg", 当设备信息为'U'时候，这个值为0:000 kg.
        /// 皮重信息(份量+单位)： 当重量值为0，则显示当前的皮重; 非0则表示该值无效.
        /// 价格信息(价格+货币单位)： 此值表示该包裹的总价，比如"000115 元".
        /// 单价信息(价格+货币单位)： 此值表示该称重量每公斤(千克)价格，比如"034.85 元/KG".</param>
        /// <returns>成功返回1，失败返回0</returns>
        [DllImport("ScalesSDK.dll")]
        public static extern int OPO_GetResult(StringBuilder weightInfo);

        /// <summary>
        /// 称重去皮
        /// </summary>
        /// <returns>成功返回1，失败返回0</returns>
        [DllImport("ScalesSDK.dll")]
        public static extern int OPO_Tare();

        /// <summary>
        /// 预定皮
        /// </summary>
        /// <returns>成功返回1，失败返回0</returns>
        [DllImport("ScalesSDK.dll")]
        public static extern int OPO_PreTare();

        /// <summary>
        /// 清零
        /// </summary>
        /// <returns>成功返回1，失败返回0</returns>
        [DllImport("ScalesSDK.dll")]
        public static extern int OPO_Zero();  

        /// <summary>
        /// 设置为自动模式
        /// </summary>
        /// <returns>成功返回1，失败返回0</returns>
        [DllImport("ScalesSDK.dll")]
        public static extern int OPO_SetAutoMode();

        #region static methods

        public static List<string> GetAllScales()
        {
            List<string> lst = new List<string>();
            lst.Add("Scale1");
            return lst;
        }

        private static OnePlus1Scale _scale1;

        /// <summary>
        /// scaleNo is ignored; every caller shares one lazily created instance.
        /// </summary>
        public static OnePlus1Scale GetScale(int scaleNo)
        {
            if (_scale1 == null)
            {
                _scale1 = new OnePlus1Scale();
            }
            return _scale1;
        }
        #endregion

        #region instance methods

        private OnePlus1Scale()
        {
        }

        public override int Initialize()
        {
            // The port is hard-coded, so this class offers no way to use another port.
            _resultCode = OPO_Open("com1");
            return _resultCode = 1 == _resultCode ? 0 : 1;
        }
        public override int Close()
        {
            _resultCode = OPO_Close();
            return _resultCode = 1 == _resultCode ? 0 : 1;
        }

        public override int GetStateWeightTare(out int state, out double netWeight, out decimal tare)
        {
            // A buffer with capacity 256 for the native call to fill.
            StringBuilder wtInfo = new StringBuilder(256);
            _resultCode = OPO_GetResult(wtInfo);
            // Parsing runs even when the native call failed, so the out values come from whatever
            // text the buffer holds.
            state = ParseWeightInfo(wtInfo, out netWeight, out tare);
            return _resultCode = 1 == _resultCode ? 0 : 1;
        }
        private int ParseWeightInfo(StringBuilder weightInfo, out double netWeight, out decimal tare)
        {
            int state = 0;
            netWeight = 0d;
            tare = 0;
            string weigthInfoStr = weightInfo.ToString();
            string[] arr = weigthInfoStr.Split(',');
            // With fewer than six fields, state, weight and tare all stay 0.
            if (arr.Length >= 6)
            {
                // Net weight is the number before the first space in field 4; for example "
                // 003.315 kg" gives 3.315. Non-numeric text makes double.Parse throw.
                netWeight = double.Parse(arr[4].Trim().Split(' ')[0]);
                // The first match wins. The zero marker gives 3. "F" in field 0 gives UNDERLOAD
                // for a negative weight and OVERLOAD otherwise. Then "S" in field 1 gives 0 and
                // "U" gives 4; anything else keeps 0.
                if (arr[2] == "->0<-")
                {
                    state = 3;
                }
                else if ("F" == arr[0])
                {
                    state = netWeight < 0 ? UNDERLOAD : OVERLOAD;
                }
                else if ("S" == arr[1])
                {
                    state = 0;
                }
                else if ("U" == arr[1])
                {
                    state = 4;
                }
                // Tare is taken as an absolute value, so a reading of -0.120 becomes 0.120.
                tare = Math.Abs(decimal.Parse(arr[5].Trim().Split(' ')[0]));
            }
            
            return state;
        }
        public override int Zero()
        {
            _resultCode = OPO_Zero();
            return _resultCode = 1 == _resultCode ? 0 : 1;
        }

        public override int Tare()
        {
            _resultCode = OPO_Tare();
            return _resultCode = 1 == _resultCode ? 0 : 1;
        }
        public override int GetTare(out decimal tare)
        {
            StringBuilder wtInfo = new StringBuilder(256);
            _resultCode = OPO_GetResult(wtInfo);
            string weigthInfoStr = wtInfo.ToString();
            string[] arr = weigthInfoStr.Split(',');
            // Same position rule as ParseWeightInfo but without Math.Abs, so a negative tare stays
            // negative here.
            tare = arr.Length >= 6 ? decimal.Parse(arr[5].Trim().Split(' ')[0]) : 0;
            return _resultCode = 1 == _resultCode ? 0 : 1;
        }
        #endregion instance methods
    }


}
